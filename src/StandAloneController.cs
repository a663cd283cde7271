/*
 * Replays the current level from the play room. Kept across scene loads, it destroys the level
 * object, loads the play-room scene, opens its screen, reloads the scene index saved at the start,
 * sets the background and starts the level one second later.
 */
using UnityEngine;
using System.Collections;

public class StandAloneController : MonoBehaviour
{
    private int levelToLoad;
    private string levelname;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void StartLevelStandAlone(GameObject level, string currentLevelName)
    {
        levelname = currentLevelName;
        levelToLoad = Application.loadedLevel;
        StartCoroutine(LevelStandAloneSequence(level));
    }

    IEnumerator LevelStandAloneSequence(GameObject level)
    {
        Destroy(level);

        Application.LoadLevel("PlayRoom_scene");
        yield return new WaitForSeconds(1.0f);

        GuiController.Instance.OpenPlayRoomScreen();

        Application.LoadLevel(levelToLoad);

        SetBackgroundForStandAlone();

        Invoke("StartLevel", 1.0f);
    }

    private void StartLevel()
    {
        LevelController.Instance.StartLevel();
    }

    private void SetBackgroundForStandAlone()
    {
        // Splits the name on '_' and parses the second part, so "Level_7" passes 7 to
        // GetLevelCategory.
        string[] splitString = levelname.Split("_"[0]);
        LevelController.LevelCategory category = LevelController.Instance.GetLevelCategory(int.Parse(splitString[1]));
        LevelMenuScreen.ThrowOnChangeLevelCategory(category);
    }
}
