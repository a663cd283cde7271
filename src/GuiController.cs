/*
 * Switches the app between its full-screen UI panels and keeps
 * GameState.Instance.CurrentGameScreen in step with the panel shown. Each Open method sets the
 * screen state, hides every panel through CloseAllMenus, and then activates one panel, often
 * initialising it too. A few fields carry context across screen changes: whether a result was
 * reached from the notifications list, which screen came before the game breaker, and whether the
 * pro-user feedback popup has been shown. The class also fades a full-screen overlay with iTween,
 * tracks a round target that decides when an interstitial may show, and exposes a static Instance
 * set in Awake.
 */
using UnityEngine;

public class GuiController : MonoBehaviour
{
    public delegate void OnBackButtonClickedHandler();
    /// <summary>
    /// Raised by OnBackToMainMenu before any screen change, so listeners run while the old screen
    /// is still current.
    /// </summary>
    public static event OnBackButtonClickedHandler OnBackButtonClicked;

    private enum FadeState
    {
        Idle,
        FadeingIn,
        FadingOut,
    }

    /// <summary>
    /// Set in Awake, so the last GuiController to wake replaces any earlier one; InvitationPopup
    /// and InAppPurchaseFeedbackScreen reach the controller through it.
    /// </summary>
    public static GuiController Instance;
    [SerializeField]
    private GameObject mainMenuScreen;
    [SerializeField]
    private GameObject levelMenuScreen;
    [SerializeField]
    private GameObject levelOverViewScreen;
    [SerializeField]
    private GameObject playRoomScreen;
    [SerializeField]
    private GameObject resultScreen;
    [SerializeField]
    private GameObject settingsScreen;
    [SerializeField]
    private GameObject notificationScreen;
    [SerializeField]
    private GameObject loadingScreen;
    [SerializeField]
    private GameObject allowNotificationScreen;
    [SerializeField]
    private GameObject nameScreen;
    [SerializeField]
    private GameObject facebookConnectScreen;
    [SerializeField]
    private GameObject facebookInviteScreen;
    [SerializeField]
    private GameObject appRatingScreen;
    [SerializeField]
    private GameObject tutorialScreen;
    [SerializeField]
    private GameObject replayScreen;
    [SerializeField]
    private GameObject categoryUnlockScreen;
    [SerializeField]
    private GameObject gameBreakerScreen;
    [SerializeField]
    private WaitForNextMatchScreen waitForNextMatchScreen;
    [SerializeField]
    private UnityEngine.UI.Image screenOverlay;
    [SerializeField]
    private GameObject tutorialEndPanel;
    [SerializeField]
    private GameObject valnenexRewardPanel;
    [SerializeField]
    private GameObject waitingSpinner;
    [SerializeField]
    private ReBounceProTeaserScreen reBounceProTeaserScreen;
    [SerializeField]
    private GameObject inAppPurchaseFeedbackScreen;

    /// <summary>
    /// Set when a result or invite screen is entered from Notifications, or when a challenge is
    /// accepted from there. HandleOnResultBackButton reads it to return to Notifications instead of
    /// the main menu, and both that method and OpenNotificationsScreen clear it.
    /// </summary>
    private bool cameFromNotificationScreen = false;
    /// <summary>
    /// Screen that was current when the game breaker opened; CloseGameBreakerScreen uses it to
    /// choose where to go back.
    /// </summary>
    private GameState.GameScreen lastGameScreen;
    /// <summary>
    /// Filled once by SetEnergySlotPositions and null until then.
    /// </summary>
    private Vector3[] energySlotPositions;
    private bool hasSetEnergySlotPositions = false;
    /// <summary>
    /// Mirrors the PlayerPrefs key hasPlayerSeenInAppPurchaseFeedback (1 means seen) and is loaded
    /// in Awake, so the seen state carries over to later launches.
    /// </summary>
    private bool playerHasSeenInAppPurchaseFeedbackPopup = false;

    /// <summary>
    /// Direction of the overlay fade in progress; SetOverlay checks it so a running fade in the
    /// same direction is not restarted.
    /// </summary>
    private FadeState currentFadeState;
    private float targetAlpha;
    private float fadeSpeed;
    /// <summary>
    /// Round count at which CanShowInterstitial returns true. It starts at 3, and each teaser,
    /// connect or invite screen doubles it, so one such screen moves it to 6 and two move it to 12.
    /// </summary>
    private int currentTargetCounter = TARGET_COUNTER_FOR_APPRATING_POPUP;
    private const int TARGET_COUNTER_FOR_APPRATING_POPUP = 3;
    /// <summary>
    /// These three values are durations in seconds handed to iTween as time, not speeds: a 0.25 s
    /// fade in, a 2.0 s fade out, and a 0.25 s hold at full alpha before fading back.
    /// </summary>
    private float fadeInSpeed = 0.25f;
    private float fadeOffSpeed = 2.0f;
    private float fadeBackDelay = 0.25f;

    /// <summary>
    /// Compared with currentTargetCounter in CanShowInterstitial; Awake sets it to 0.
    /// </summary>
    public int LastPlayedRoundCounter { get; set; }

    public bool IsAppRatingDialogWasSeenInThisSession { get; set; }

    #region Screens: BackButton, Tutorial, Menu, LevelOverview, LevelMenu

    public void HandleOnResultBackButton()
    {
        // Goes back to Notifications only on the Result screen with the flag set. Every other case
        // goes to the main menu, including the invite flow, which reuses the result panel under
        // the InviteLevelMenu state.
        if (GameState.Instance.CurrentGameScreen == GameState.GameScreen.Result && this.cameFromNotificationScreen)
        {
            this.OpenNotificationsScreen();
            this.cameFromNotificationScreen = false;
        }
        else
        {
            this.OpenMainMenuScreen();
        }
    }

    public void OnBackToMainMenu()
    {
        // The event is raised first. While the play room is current, only the event is raised and
        // the screen is left as it is.
        if (OnBackButtonClicked != null)
        {
            OnBackButtonClicked();
        }

        if (GameState.Instance.CurrentGameScreen != GameState.GameScreen.PlayRoom)
        {
            this.OpenMainMenuScreen();
        }
    }

    /// <summary>
    /// The tutorial runs in the play room panel under the Tutorial state; the separate
    /// tutorialScreen object is toggled only by SetTutorialSkipButton.
    /// </summary>
    public void OpenTutorialScreen()
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.Tutorial;
        this.CloseAllMenus();
        this.playRoomScreen.SetActive(true);
    }

    public void SetTutorialSkipButton(bool isActive)
    {
        this.tutorialScreen.SetActive(isActive);        
    }

    public void OpenMainMenuScreen()
    {
        // Show feedback popup for ProUsers
        if (IAPController.Instance.PlayerHasProVersion && !this.playerHasSeenInAppPurchaseFeedbackPopup)
        {
            Instance.OpenInAppPurchaseFeedbackScreen();

            this.playerHasSeenInAppPurchaseFeedbackPopup = true;
            PlayerPrefs.SetInt("hasPlayerSeenInAppPurchaseFeedback", 1);
            PlayerPrefs.Save();
        }
        else
        {
            GameState.Instance.CurrentGameScreen = GameState.GameScreen.MainMenu;
            this.CloseAllMenus();
            this.mainMenuScreen.SetActive(true);
        }
    }

    public void OpenLevelOverViewScreen()
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.OverView;
        this.CloseAllMenus();
        this.levelOverViewScreen.SetActive(true);
    }

    /// <summary>
    /// Returns null if the overview panel has no LevelOverviewScreen component.
    /// </summary>
    public LevelOverviewScreen GetLevelOverviewScreen()
    {
        return this.levelOverViewScreen.GetComponent<LevelOverviewScreen>();
    }

    public void OpenLevelMenuScreen()
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.LevelMenu;
        this.CloseAllMenus();
        this.levelMenuScreen.SetActive(true);
    }

    public void OpenSelectLevelInviteScreen(PlayerPackage invitedPlayer)
    {
        // Without enough energy the game breaker opens instead, and no flag or state is changed
        // here.
        if (!EnergyController.Instance.HasEnoughEnergy())
        {
            this.OpenGameBreakerScreen();
            return;
        }

        // Recorded before the state is overwritten, since the previous screen can no longer be
        // read afterwards.
        this.cameFromNotificationScreen = GameState.Instance.CurrentGameScreen == GameState.GameScreen.Notifications;
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.InviteLevelMenu;

        this.CloseAllMenus();

        this.resultScreen.SetActive(true);
        this.resultScreen.GetComponent<ResultScreen>().SetChallengePlayer(invitedPlayer);

    }

    public void OpenLevelMenuScreenMultiplayer(string playerId)
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.LevelMenu;

        this.CloseAllMenus();
        this.levelMenuScreen.SetActive(true);
    }

    public void OpenPlayRoomScreen()
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.PlayRoom;
        this.CloseAllMenus();
        this.playRoomScreen.SetActive(true);
    }

    public void OpenReplayScreen()
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.Replay;
        this.CloseAllMenus();
        this.replayScreen.SetActive(true);
    }

    public void OpenResultScreen(MultiplayerMatch match)
    {
        // Only sets the flag while it is false, so a true value set earlier by
        // HandleOnAcceptChallenge or by the invite screen survives.
        if (!this.cameFromNotificationScreen)
        {
            this.cameFromNotificationScreen = GameState.Instance.CurrentGameScreen == GameState.GameScreen.Notifications;
        }
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.Result;
        this.CloseAllMenus();
        this.resultScreen.SetActive(true);
        this.resultScreen.GetComponent<ResultScreen>().SetMatchResults(match);
    }

    public void OpenSettingsScreen()
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.Settings;
        this.CloseAllMenus();
        this.settingsScreen.SetActive(true);
    }

    public void OpenNotificationsScreen()
    {
        // Arriving at Notifications ends any return-to-notifications context.
        this.cameFromNotificationScreen = false;
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.Notifications;
        this.CloseAllMenus();
        this.notificationScreen.SetActive(true);

        this.notificationScreen.GetComponent<NotificationScreen>().InitScreen();
    }

    public void OpenAllowNotificationScreen(bool showMainMenu)
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.AllowNotification;
        this.CloseAllMenus();
        this.allowNotificationScreen.SetActive(true);

        this.allowNotificationScreen.GetComponent<AllowNotificationScreen>().InitScreen(showMainMenu);
    }

    public void OpenNameScreen(bool showMainMenu)
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.Name;
        this.CloseAllMenus();
        this.nameScreen.SetActive(true);

        this.nameScreen.GetComponent<NameOrConnectScreen>().InitScreen(showMainMenu);
    }

    public void OpenFacebookConnectScreen(bool showMainMenu)
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.FacebookConnect;
        this.CloseAllMenus();

        // set counter to double value to prevent that interstitial appear in next round
        this.currentTargetCounter = this.currentTargetCounter * 2;

        this.facebookConnectScreen.SetActive(true);

        this.facebookConnectScreen.GetComponent<FacebookConnectScreen>().InitScreen(showMainMenu);
    }

    public void OpenInterstitialInviteScreen(bool showMainMenu)
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.FacebookInvite;
        this.CloseAllMenus();

        // set counter to double value to prevent that interstitial appear in next round
        this.currentTargetCounter = this.currentTargetCounter * 2;

        this.facebookInviteScreen.SetActive(true);

        this.facebookInviteScreen.GetComponent<FacebookInviteScreen>().InitScreen(showMainMenu);
    }

    public void OpenReBounceProTeaserScreen(bool showMainMenu)
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.ReBounceProTeaser;
        this.CloseAllMenus();

        // set counter to double value to prevent that interstitial appear in next round
        this.currentTargetCounter = this.currentTargetCounter * 2;

        this.reBounceProTeaserScreen.gameObject.SetActive(true);

        this.reBounceProTeaserScreen.GetComponent<ReBounceProTeaserScreen>().InitScreen(showMainMenu);
    }

    public void OpenInAppPurchaseFeedbackScreen()
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.InAppPurchaseFeedback;
        this.CloseAllMenus();

        this.inAppPurchaseFeedbackScreen.SetActive(true);
    }

    /// <summary>
    /// playBotGame and isFirstMatchAfterTutorial pass straight to the wait screen's Init. With
    /// playBotGame false, the tutorial end panel is left as it is.
    /// </summary>
    public void OpenWaitForNextMatchScreen(Level botLevel, bool playBotGame = false, bool isFirstMatchAfterTutorial = false)
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.WaitForNextMatch;
        this.CloseAllMenus();

        // SetTutorialEndPanel needs to be closed before this.waitForNextMatchScreen.Init() because of double call of StartRandomMatch()
        if (playBotGame)
        {
            this.SetTutorialEndPanel(false);
        }

        this.waitForNextMatchScreen.gameObject.SetActive(true);
        this.waitForNextMatchScreen.Init(botLevel, playBotGame, isFirstMatchAfterTutorial);
    }

    /// <summary>
    /// Only hides the panel; CurrentGameScreen keeps the WaitForNextMatch value until another Open
    /// method runs.
    /// </summary>
    public void CloseWaitForNextMatchScreen()
    {
        this.waitForNextMatchScreen.gameObject.SetActive(false);
    }

    public void OpenAppRatingScreen(bool showMainMenu)
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.AppRating;
        this.CloseAllMenus();

        this.appRatingScreen.SetActive(true);
        this.appRatingScreen.GetComponent<AppRatingScreen>().InitScreen(showMainMenu);
    }

    public void OpenCategoryUnlockScreen(LevelController.LevelCategory categoryToUnlock, bool showMainMenu)
    {
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.CategoryUnlock;
        this.CloseAllMenus();

        this.categoryUnlockScreen.SetActive(true);
        this.categoryUnlockScreen.GetComponent<CategoryUnlockScreen>().InitScreen(categoryToUnlock, showMainMenu);
    }

    public void OpenGameBreakerScreen()
    {
        // Saved before the state changes so CloseGameBreakerScreen can return to it.
        this.lastGameScreen = GameState.Instance.CurrentGameScreen;
        GameState.Instance.CurrentGameScreen = GameState.GameScreen.GameBreaker;
        this.CloseAllMenus();

        this.gameBreakerScreen.SetActive(true);
    }

    public void CloseGameBreakerScreen()
    {
        // Result and MainMenu both lead to the main menu. For any other stored screen no case
        // matches: nothing opens and the game breaker panel stays active.
        switch (this.lastGameScreen)
        {
            case GameState.GameScreen.Result:
            case GameState.GameScreen.MainMenu:
                this.OpenMainMenuScreen();
                break;

            case GameState.GameScreen.Notifications:
                this.OpenNotificationsScreen();
                break;

            case GameState.GameScreen.OverView:
                this.OpenLevelOverViewScreen();
                break;
        }
    }

    public void ActionOnPlayButtonSound()
    {
        // Plays the UI click sound, passing Vector3.zero as the position.
        SoundController.Instance.PlaySound(SoundController.SoundType.UIButtonClick, Vector3.zero);
    }

    public void SetTutorialEndPanel(bool isVisible)
    {
        // Unity's object truth check is false for an unassigned or destroyed panel, so the call is
        // skipped then.
        if (this.tutorialEndPanel)
        {
            this.tutorialEndPanel.SetActive(isVisible);
        }
    }

    public void OpenValnenexRewardScreen()
    {
        // Must run before CurrentGameScreen is overwritten, because it reads that value, and
        // before CloseAllMenus hides the result panel.
        if (GameState.Instance.CurrentGameScreen == GameState.GameScreen.Result && this.resultScreen.GetComponent<ResultScreen>() != null)
        {
            // When tutorial end play button is clicked before resultscreen animation finished -> break animation and add reward
            this.resultScreen.GetComponent<ResultScreen>().StopAnimationAndAddGameScoresInstantly();
        }

        GameState.Instance.CurrentGameScreen = GameState.GameScreen.ValnenexReward;
        this.CloseAllMenus();

        this.valnenexRewardPanel.SetActive(true);
    }
    #endregion

    #region Preview
    /// <summary>
    /// Only starts the fade in; the fade out follows from OverlayAlphaBlendCompleted after the hold
    /// delay.
    /// </summary>
    public void FadeOverlayInOut()
    {
        this.FadeOverlayIn();
    }

    private void FadeOverlayIn()
    {
        // Drops a delayed fade out still pending from an earlier fade in, so it cannot cut the new
        // fade in short.
        this.CancelInvoke("FadeOverlayOut");
        this.SetOverlay(true);
    }

    private void FadeOverlayOut()
    {
        this.CancelInvoke("FadeOverlayIn");
        this.SetOverlay(false);
    }

    private void SetOverlay(bool visible)
    {
        if (visible)
        {
            // Target and duration are set before the early return, so OverlayAlphaBlendCompleted
            // reads the newest direction even when the running tween is not restarted.
            this.fadeSpeed = this.fadeInSpeed;
            this.targetAlpha = 1f;
            if (this.currentFadeState == FadeState.FadeingIn)
            {
                return;
            }

            this.currentFadeState = FadeState.FadeingIn;
        }
        else
        {
            this.fadeSpeed = this.fadeOffSpeed;
            this.targetAlpha = 0f;
            if (this.currentFadeState == FadeState.FadingOut)
            {
                return;
            }

            this.currentFadeState = FadeState.FadingOut;
        }

        // With no overlay assigned, the fade state has already changed, but nothing animates.
        if (this.screenOverlay == null)
        {
            Debug.LogWarning("Unable to fade overlay, reference to gameObject not set!");
            return;
        }

        // Activated for both directions; only a completed fade out deactivates it.
        this.screenOverlay.gameObject.SetActive(true);

        // Stopping the named tween keeps a single fade running. The new tween starts from the
        // current alpha, so a fade out begun at alpha 0.6 goes from 0.6 to 0 over 2 s.
        iTween.StopByName(this.gameObject, "fadeOverlay");

        iTween.ValueTo(this.gameObject, iTween.Hash(
            "name", "fadeOverlay", 
            "from", this.screenOverlay.color.a,
            "to", this.targetAlpha,
            "easetype", iTween.EaseType.easeInOutSine, 
            "onupdate", "SetOverlayAlpha", 
            "oncomplete", "OverlayAlphaBlendCompleted", 
            "time", this.fadeSpeed));
    }

    /// <summary>
    /// Called by iTween on each update through the onupdate name; keeps the colour's RGB and
    /// changes only alpha.
    /// </summary>
    public void SetOverlayAlpha(float alpha)
    {
        Color color = this.screenOverlay.color;
        color.a = alpha;
        this.screenOverlay.color = color;
    }

    /// <summary>
    /// A fade in waits fadeBackDelay (0.25 s) and then fades out; a completed fade in or out
    /// returns to Idle, so a fade in asked for during the wait starts again, and a completed fade
    /// out hides the overlay.
    /// </summary>
    public void OverlayAlphaBlendCompleted()
    {
        if (this.targetAlpha >= 1)
        {
            this.currentFadeState = FadeState.Idle;
            this.Invoke("FadeOverlayOut", this.fadeBackDelay);
        }
        else
        {
            this.screenOverlay.gameObject.SetActive(false);
            this.currentFadeState = FadeState.Idle;
        }
    }

    /// <summary>
    /// Counts the overlay as visible only when its object is active and alpha is above 0.05, so a
    /// fade out near its end already counts as hidden.
    /// </summary>
    private bool IsOverlayVisible()
    {
        if (!this.screenOverlay.gameObject.activeSelf)
        {
            return false;
        }

        return this.screenOverlay.color.a > 0.05f;
    }
    #endregion

    #region CounterHandling

    public bool CanShowInterstitial()
    {
        // True only on an exact match, not once the count has passed the target. With target 3,
        // round 3 gives true, while rounds 2 and 4 give false.
        if (this.LastPlayedRoundCounter != this.currentTargetCounter)
        {
            return false;
        }

        return true;
    }
    #endregion CounterHandling

    #region WaitingSpinner

    public void ShowWaitingSpinner()
    {
        this.waitingSpinner.SetActive(true);
    }

    public void HideWaitingSpinner()
    {
        this.waitingSpinner.SetActive(false);
    }

    #endregion WaitingSpinner

    public void SetEnergySlotPositions(Vector3[] positions)
    {
        // Only the first call is stored; later calls are ignored, even with different positions.
        if (this.hasSetEnergySlotPositions)
        {
            return;
        }

        this.hasSetEnergySlotPositions = true;
        this.energySlotPositions = positions;
    }

    public Vector3 GetEnergySlotPosition(int index)
    {
        // Indexes the stored array directly. Before SetEnergySlotPositions the array is null and
        // this throws, and an index outside the array throws as well.
        return this.energySlotPositions[index];
    }

    public bool IsInternetReachable()
    {
        // Besides answering, shows the no-connection popup each time it returns false.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            PopupController.Instance.ShowNoInternetConnectionPopup();
            return false;
        }

        return true;
    }

    #region Init

    private void Awake()
    {
        // Resets the interstitial target to 3 and the round count to 0, and reads the feedback
        // flag stored by OpenMainMenuScreen.
        Instance = this;
        this.currentTargetCounter = TARGET_COUNTER_FOR_APPRATING_POPUP;
        this.LastPlayedRoundCounter = 0;
        this.playerHasSeenInAppPurchaseFeedbackPopup = (PlayerPrefs.GetInt("hasPlayerSeenInAppPurchaseFeedback", 0) == 1);
    }

    #endregion
    private void OnEnable()
    {
        // Subscribes to static events; OnDisable removes them again, so a disabled controller
        // stops reacting to level loads and accepted challenges.
        LevelController.OnLoadingLevelStarted += this.OnLoadingLevelStarted;
        NotificationItemData.OnAcceptChallenge += this.HandleOnAcceptChallenge;
        InvitationPopup.OnAcceptChallenge += this.HandleOnAcceptChallenge;
    }

    private void OnDisable()
    {
        LevelController.OnLoadingLevelStarted -= this.OnLoadingLevelStarted;
        NotificationItemData.OnAcceptChallenge -= this.HandleOnAcceptChallenge;
        InvitationPopup.OnAcceptChallenge -= this.HandleOnAcceptChallenge;
    }

    private void HandleOnAcceptChallenge(MultiplayerMatch match, bool isFromNotificationScreen)
    {
        // Both the notification list and InvitationPopup report where the challenge came from;
        // InvitationPopup always passes false.
        this.cameFromNotificationScreen = isFromNotificationScreen;
    }

    private void CloseAllMenus()
    {
        // Hides the full-screen panels only. tutorialScreen, tutorialEndPanel, waitingSpinner and
        // the overlay are not touched, so they keep their state across screen changes.
        this.mainMenuScreen.SetActive(false);
        this.levelMenuScreen.SetActive(false);
        this.levelOverViewScreen.SetActive(false);
        this.playRoomScreen.SetActive(false);
        this.resultScreen.SetActive(false);
        this.settingsScreen.SetActive(false);
        this.notificationScreen.SetActive(false);
        this.loadingScreen.SetActive(false);
        this.allowNotificationScreen.SetActive(false);
        this.nameScreen.SetActive(false);
        this.replayScreen.SetActive(false);
        this.valnenexRewardPanel.SetActive(false);
        this.facebookConnectScreen.SetActive(false);
        this.facebookInviteScreen.SetActive(false);
        this.appRatingScreen.SetActive(false);
        this.categoryUnlockScreen.SetActive(false);
        this.gameBreakerScreen.SetActive(false);
        this.reBounceProTeaserScreen.gameObject.SetActive(false);
        this.waitForNextMatchScreen.gameObject.SetActive(false);
        this.inAppPurchaseFeedbackScreen.SetActive(false);
    }

    private void OnLoadingLevelStarted()
    {
        // Starts the overlay fade in as soon as a level begins loading.
        this.SetOverlay(true);
    }

    private void OnStartedLevel()
    {
        this.SetOverlay(false);
    }

    private void OnGameScreenChanged(GameState.GameScreen gamescreen)
    {
        if (gamescreen == GameState.GameScreen.PlayRoom)
        {
            if (this.IsOverlayVisible())
            {
                this.SetOverlay(false);
            }
        }
    }
}
