/*
 * Drives the level-selection screen. On enable it fills the progress and perfect counters and
 * rebuilds the scroll content: per category, a caption, that category's level buttons and a
 * spacer. It also sets up the Facebook login button. The difficulty tabs and the play button pick
 * a level and pass it to MultiplayerMatchController.SearchOpenMatch. currentButtons holds the
 * non-locked buttons of the current build. ClearLevelList empties it and destroys the content's
 * children; it runs on disable and before each rebuild.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelMenuScreen : MonoBehaviour
{
    public delegate void OnChangeLevelCategoryHandler(LevelController.LevelCategory levelCategory);

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private List<Button> buttons;

    [SerializeField]
    private GameObject levelPrefab;

    [SerializeField]
    private GameObject levelCaption;

    [SerializeField]
    private GameObject levelCaptionSpace;

    [SerializeField]
    private GameObject levelContent;

    [SerializeField]
    private Text starterButtonText;

    [SerializeField]
    private GameObject starterButtonLineImage;

    [SerializeField]
    private Image proButtonImage;

    [SerializeField]
    private Text proButtonText;

    [SerializeField]
    private GameObject proButtonLineImage;

    [SerializeField]
    private Image legendButtonImage;

    [SerializeField]
    private Text legendButtonText;

    [SerializeField]
    private GameObject legendButtonLineImage;

    [SerializeField]
    private Text levelProgressText;

    [SerializeField]
    private Text levelPerfectText;

    [SerializeField]
    private Button facebookLoginButton;

    private List<LevelButton> currentButtons;

    private LevelController.LevelDifficulty currentLevelDifficulty;

    private Color32 buttonActiveColor = Color.white;

    private Color32 buttonInActiveColor = new Color32(145, 145, 145, byte.MaxValue);

    public static event OnChangeLevelCategoryHandler OnChangeLevelCategory;

    public void ActionOnBackToLevelMenuOverView()
    {
        GuiController.Instance.OpenLevelOverViewScreen();
    }

    /// <summary>
    /// Static raiser for OnChangeLevelCategory. The null check avoids a NullReferenceException when
    /// nothing is subscribed.
    /// </summary>
    public static void ThrowOnChangeLevelCategory(LevelController.LevelCategory levelCategory)
    {
        if (LevelMenuScreen.OnChangeLevelCategory != null)
        {
            LevelMenuScreen.OnChangeLevelCategory(levelCategory);
        }
    }

    public void OnLevelTabStarterClicked()
    {
        // Each tab sets the selection mode to KeepDifficultyLevel before searching. The three tabs
        // differ only in the difficulty they pass.
        GameState.Instance.CurrentGameLevelSelectionMode = GameState.GameLevelSelectionMode.KeepDifficultyLevel;
        PlayDifficulty(LevelController.LevelDifficulty.Easy);
    }

    public void OnLevelTabProClicked()
    {
        GameState.Instance.CurrentGameLevelSelectionMode = GameState.GameLevelSelectionMode.KeepDifficultyLevel;
        PlayDifficulty(LevelController.LevelDifficulty.Medium);
    }

    public void OnLevelTabLegendClicked()
    {
        GameState.Instance.CurrentGameLevelSelectionMode = GameState.GameLevelSelectionMode.KeepDifficultyLevel;
        PlayDifficulty(LevelController.LevelDifficulty.Hard);
    }

    public void DoPlay()
    {
        SearchOpenMatch();
    }

    public void ActionOnFacebookLoginClicked()
    {
        FacebookController.Instance.Login();
        GuiController.Instance.OpenMainMenuScreen();
    }

    private void PlayDifficulty(LevelController.LevelDifficulty difficulty)
    {
        // Falls back to any random level when the difficulty has none.
        Level level = LevelController.Instance.GetRandomLevelForDifficulty(difficulty);
        if (level == null)
        {
            level = LevelController.Instance.GetRandomLevel();
        }
        // Disables every button in the buttons list, so further taps do nothing. OnEnable later
        // re-enables only buttons[1].
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].interactable = false;
        }
        MultiplayerMatchController.Instance.SearchOpenMatch(level, true);
    }

    private void SearchOpenMatch()
    {
        // Plays the level already loaded. If none is loaded, it logs a warning and uses a random
        // level.
        Level currentLoadedLevel = LevelController.Instance.GetCurrentLoadedLevel();
        if (currentLoadedLevel == null)
        {
            Debug.LogWarning("Current level not found, reload random level");
            currentLoadedLevel = LevelController.Instance.GetRandomLevel();
        }
        MultiplayerMatchController.Instance.SearchOpenMatch(currentLoadedLevel, true);
    }

    private void DeselectAllButtons()
    {
        for (int i = 0; i < currentButtons.Count; i++)
        {
            currentButtons[i].DeSelect();
        }
    }

    /// <summary>
    /// Returns -1 when the current difficulty has no level, otherwise that level's LevelPosition.
    /// </summary>
    private int GetRandomLevelId()
    {
        Level randomLevelForDifficulty = LevelController.Instance.GetRandomLevelForDifficulty(currentLevelDifficulty);
        if (randomLevelForDifficulty == null)
        {
            return -1;
        }
        return randomLevelForDifficulty.LevelPosition;
    }

    private void OnEnable()
    {
        // Must be created before LoadLevelList. LoadLevelList adds to it, and the ClearLevelList
        // call at its start also needs it to be non-null.
        currentButtons = new List<LevelButton>();
        string progressText = ScriptLocalization.Get("Level.Progress");
        // The localized strings carry a "[value]" placeholder, which is replaced with the
        // controller's formatted value.
        progressText = progressText.Replace("[value]", LevelController.Instance.GetLevelProgress());
        levelProgressText.text = progressText;
        string perfectText = ScriptLocalization.Get("Level.Perfect");
        perfectText = perfectText.Replace("[value]", LevelController.Instance.GetPerfectStats());
        levelPerfectText.text = perfectText;
        LoadLevelList();
        if (null != animator)
        {
            animator.SetTrigger("Start_Begin");
        }
        buttons[1].gameObject.SetActive(true);
        buttons[1].interactable = true;
        // Offline or already logged in, the login button is hidden. Otherwise it appears disabled
        // and becomes clickable after 0.5 s. CancelInvoke runs first so that re-enabling the
        // screen quickly does not queue a second activation.
        if (Application.internetReachability == NetworkReachability.NotReachable || FacebookController.Instance.IsLoggedInFacebook())
        {
            facebookLoginButton.gameObject.SetActive(false);
        }
        else
        {
            facebookLoginButton.interactable = false;
            CancelInvoke("ActivateFacebookLoginButton");
            Invoke("ActivateFacebookLoginButton", 0.5f);
        }
        // Unlocks the Facebook levels when logged in and the "IsPlayerUnlockedFacebookLevels"
        // preference is still 0; the preference is not written here.
        if (FacebookController.Instance.IsLoggedInFacebook() && PlayerPrefs.GetInt("IsPlayerUnlockedFacebookLevels", 0) == 0)
        {
            LevelController.Instance.UnlockFacebookLevel();
        }
    }

    private void OnDisable()
    {
        ClearLevelList();
    }

    private void LoadLevelList()
    {
        // Clears first so that re-enabling the screen does not append a second copy of the list.
        // Categories are added in this fixed order, which becomes their order in the content.
        ClearLevelList();
        SetLevelButtons(LevelController.LevelCategory.NewDawn);
        SetLevelButtons(LevelController.LevelCategory.EndlessPaths);
        SetLevelButtons(LevelController.LevelCategory.Sunset);
        SetLevelButtons(LevelController.LevelCategory.TheAncientCube);
        SetLevelButtons(LevelController.LevelCategory.DarkestNight);
    }

    private void ActivateFacebookLoginButton()
    {
        facebookLoginButton.interactable = true;
    }

    /// <summary>
    /// Children are appended under levelContent in sequence: the caption, the category's Easy,
    /// Medium and Hard levels, then a spacer. Each child is reparented, its z set to 0 and its
    /// scale reset to one. This is needed because SetParent without a worldPositionStays argument
    /// keeps world values.
    /// </summary>
    private void SetLevelButtons(LevelController.LevelCategory category)
    {
        GameObject caption = Object.Instantiate(levelCaption);
        caption.transform.SetParent(levelContent.transform);
        Vector3 captionPosition = caption.transform.localPosition;
        captionPosition.z = 0f;
        caption.transform.localPosition = captionPosition;
        caption.transform.localScale = Vector3.one;
        caption.GetComponent<LevelCaption>().Init(category);
        SetLevelButtons(LevelController.Instance.GetLevelListByDifficulty(LevelController.LevelDifficulty.Easy), category);
        SetLevelButtons(LevelController.Instance.GetLevelListByDifficulty(LevelController.LevelDifficulty.Medium), category);
        SetLevelButtons(LevelController.Instance.GetLevelListByDifficulty(LevelController.LevelDifficulty.Hard), category);
        GameObject captionSpace = Object.Instantiate(levelCaptionSpace);
        captionSpace.transform.SetParent(levelContent.transform);
        Vector3 captionSpacePosition = captionSpace.transform.localPosition;
        captionSpacePosition.z = 0f;
        captionSpace.transform.localPosition = captionSpacePosition;
        captionSpace.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Walks a whole difficulty list and skips levels from other categories. The index i passed to
    /// InitNew is the position in that difficulty list, so displayed numbers come from it, not from
    /// a count within the category.
    /// </summary>
    private void SetLevelButtons(List<Level> levels, LevelController.LevelCategory category)
    {
        for (int i = 0; i < levels.Count; i++)
        {
            if (category != levels[i].CurrentLevelCategory)
            {
                continue;
            }
            GameObject levelObject = Object.Instantiate(levelPrefab);
            LevelButton levelButton = levelObject.GetComponent<LevelButton>();
            levelButton.InitNew(levels[i], i);
            // Locked levels are left out of currentButtons, so DeselectAllButtons never touches those
            // cells.
            if (levels[i].CurrentLevelStatus != Level.LevelStatus.Locked)
            {
                currentButtons.Add(levelButton);
            }
            levelObject.transform.SetParent(levelContent.transform);
            Vector3 localPosition = levelObject.transform.localPosition;
            localPosition.z = 0f;
            levelObject.transform.localPosition = localPosition;
            levelObject.transform.localScale = Vector3.one;
        }
    }

    private void ClearLevelList()
    {
        currentButtons.Clear();
        // Captions and spacers are destroyed along with the buttons. Object.Destroy takes effect
        // at the end of the frame, so the old children are still under levelContent while
        // LoadLevelList adds new ones in the same frame.
        foreach (Transform item in levelContent.transform)
        {
            Object.Destroy(item.gameObject);
        }
    }
}
