/*
 * Runs a two-level tutorial. Each level scene is loaded additively, started, and shown with a
 * popup and a looping finger hint; the hint stops once the player starts a drag. tutorialStep
 * starts at 1 and doubles as the scene number: finishing or skipping a level increments it, so the
 * end of level 1 unloads that scene and loads level 2, and the end of level 2 shows the end panel.
 * Finishing either level marks the tutorial as shown in PlayerPrefs.
 */
using UnityEngine;
using System.Collections;

public class TutorialController : MonoBehaviour
{
    public static TutorialController Instance;

    public delegate void OnTutorialLevelSpawnHandler();
    public static event OnTutorialLevelSpawnHandler OnTutorialLevelSpawn;

    [SerializeField] private GameObject fingerSprite;
    [SerializeField] private GameObject fingerSpriteFx;
    [SerializeField] private Sprite fingerDownSprite;
    [SerializeField] private Sprite fingerUpSprite;

    [SerializeField] private Vector3[] fingerStartPositions;
    [SerializeField] private Vector3[] fingerEndPositions;

    /// <summary>
    /// Compared against TutorialStep cast to int: 1 during level 1, 2 during level 2 and 3 once
    /// both are done. It also indexes the finger position arrays as tutorialStep - 1.
    /// </summary>
    private int tutorialStep = 1;

    private int tutorialTextCount;

    private int currentTries = 1;

    private bool playFingerAnimation;

    public void StartTutorial()
    {
        GuiController.Instance.OpenTutorialScreen();
        StartCoroutine(LoadTutorialRoom(TutorialStep.StartLevel1));
    }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Stops every coroutine on this component first, so the finger loop and any pending load end
    /// before the transition starts. Passing true logs the skip event instead and drops the
    /// half-second wait.
    /// </summary>
    public void FinishCurrentTutorialLevel(bool noDelayAndPopup = false)
    {
        // Written when either level ends, so leaving during level 2 still counts as shown.
        PlayerPrefs.SetInt("IsTutorialWasShown", 1);
        PlayerPrefs.Save();

        StopAllCoroutines();

        if (noDelayAndPopup)
            AnalyticsController.Instance.LogEvent("TutorialSkipped", "TutorialStep", tutorialStep.ToString());
        else
            AnalyticsController.Instance.LogEvent("TutorialFinished", "TutorialStep", tutorialStep.ToString());

        PopupController.Instance.HideTutorialPopUp();
        GuiController.Instance.SetTutorialSkipButton(false);
        StartCoroutine(AnimatePopusAndHandleLevel(noDelayAndPopup));
    }

    public bool IsTutorialWasShown()
    {
        return PlayerPrefs.GetInt("IsTutorialWasShown", 0) == 1;
    }

    #region events

    private void OnEnable()
    {
        InputController.OnDragStart += HandleOnDragStart;
        WinBoxTrigger.OnBallHitBoxTrigger += HandleOnBallHitBoxTrigger;
    }

    private void OnDisable()
    {
        InputController.OnDragStart -= HandleOnDragStart;
        WinBoxTrigger.OnBallHitBoxTrigger -= HandleOnBallHitBoxTrigger;
    }

    void HandleOnBallHitBoxTrigger(GameObject ball)
    {
        GuiController.Instance.SetTutorialSkipButton(false);
    }

    void HandleOnDragStart(Vector2 startPosition)
    {
        StopFingerAnimation();
    }

    #endregion

    public void ActionSkipTutorialStep()
    {
        // After level 2 is finished tutorialStep is 3, so skipping does nothing.
        if (tutorialStep >= (int)TutorialStep.FinishLevel2) return;
        StopFingerAnimation();
        FinishCurrentTutorialLevel(true);
    }

    // The end panel's play button: the first match after the tutorial, against a bot.
    public void ActionPlayFirstMatch()
    {
        GuiController.Instance.OpenWaitForNextMatchScreen(LevelController.Instance.GetLevelAtPos(1, LevelController.LevelDifficulty.Easy), true, true);
    }

    #region private methods

    private IEnumerator AnimatePopusAndHandleLevel(bool noDelayAndPopup = false)
    {
        if (!noDelayAndPopup)
            yield return new WaitForSeconds(0.5f);

        // Increments first: 1 becomes 2, which equals StartLevel2, so level 1 is unloaded and
        // level 2 loaded; 2 becomes 3 and takes the end branch, unloading level 2.
        if (++tutorialStep == (int)TutorialStep.StartLevel2)
        {
            DestroyCurrentTutorialLevel(tutorialStep - 1);

            yield return new WaitForEndOfFrame();

            StartCoroutine(LoadTutorialRoom(TutorialStep.StartLevel2));
        }
        else
        {
            DestroyCurrentTutorialLevel(tutorialStep - 1);

            GuiController.Instance.SetTutorialSkipButton(false);

            yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(2f);

            GuiController.Instance.SetTutorialEndPanel(true);
            GameState.Instance.Player.AddGameScorePoints(GameController.GameScoreType.FinishTutorial);

            // The interstitial needs both the stored network group to match and no pro version.
            if (PlayerPrefs.GetString("CurrentNetworkGroup", "organic").Equals("goldfever")
                && !IAPController.Instance.PlayerHasProVersion)
                AdsController.Instance.ShowInterstitialAd();
        }
    }

    private void DestroyCurrentTutorialLevel(int level)
    {
        GuiController.Instance.FadeOverlayInOut();
        // Unloads by the same name pattern used for loading, such as Level_Tutorial_01.
        Application.UnloadLevel("Level_Tutorial_0" + level);
        Resources.UnloadUnusedAssets();
    }

    private IEnumerator LoadTutorialRoom(TutorialStep step)
    {
        yield return new WaitForSeconds(1f);

        // The scene name comes from the tutorialStep field, so Level_Tutorial_02 loads when it is
        // 2; the step argument only picks the popup and whether OnTutorialLevelSpawn fires.
        Application.LoadLevelAdditive("Level_Tutorial_0" + tutorialStep);
        yield return new WaitForSeconds(0.5f);

        LevelController.Instance.StartLevel();

        if (step == TutorialStep.StartLevel1)
        {
            PopupController.Instance.ShowTutorialPopup(step, timeTillHideAutomatically: 4f);
        }
        else
        {
            if (OnTutorialLevelSpawn != null)
                OnTutorialLevelSpawn();

            PopupController.Instance.ShowTutorialPopup(step, timeTillHideAutomatically: 2f);
        }

        playFingerAnimation = true;
        StartFingerAnimation(delay: 2f);
    }

    private void StartFingerAnimation(float delay)
    {
        // StopAllCoroutines also ends the calling coroutine, which has reached its last step in
        // both callers; starting by name lets StopFingerAnimation stop the loop with
        // StopCoroutine.
        StopAllCoroutines();
        StartCoroutine("PlayFingerAnimation", delay);
    }

    // Only the finger loop stops; a pending level load or end panel goes on.
    private void StopFingerAnimation()
    {
        playFingerAnimation = false;
        StopCoroutine("PlayFingerAnimation");
        iTween.Stop(fingerSprite);
        fingerSprite.SetActive(false);
        fingerSpriteFx.SetActive(false);
    }

    private IEnumerator PlayFingerAnimation(float delay)
    {
        yield return new WaitForSeconds(delay);

        GuiController.Instance.SetTutorialSkipButton(true);

        fingerSprite.SetActive(true);
        // Both position arrays need one entry per level: index 0 for level 1 and index 1 for level
        // 2.
        fingerSprite.transform.position = fingerStartPositions[tutorialStep - 1];
        fingerSprite.GetComponent<SpriteRenderer>().sprite = fingerUpSprite;

        yield return new WaitForSeconds(0.5f);

        fingerSprite.GetComponent<SpriteRenderer>().sprite = fingerDownSprite;
        fingerSpriteFx.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        iTween.MoveTo(fingerSprite,
            iTween.Hash(
                "position", fingerEndPositions[tutorialStep - 1],
                "time", 2f));

        yield return new WaitForSeconds(2f);

        iTween.Stop(fingerSprite);
        fingerSprite.GetComponent<SpriteRenderer>().sprite = fingerUpSprite;
        fingerSpriteFx.SetActive(false);

        yield return new WaitForSeconds(0.5f);

        fingerSprite.SetActive(false);

        yield return new WaitForSeconds(1f);

        // Repeats with no initial delay until a drag or skip clears the flag; each cycle takes 4.5
        // seconds after its delay.
        if (playFingerAnimation)
            StartFingerAnimation(delay: 0f);
    }

    #endregion

    #region public enums

    public enum TutorialStep
    {
        StartLevel1,
        FinishLevel1,
        StartLevel2,
        FinishLevel2
    }


    #endregion
}
