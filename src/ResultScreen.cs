/// <summary>
/// ResultScreen controls the result of two players at the end of a match.
/// </summary>
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Shows the end-of-match comparison between the local player on the left and an opponent on the
/// right, then routes the player onward. SetMatchResults or SetChallengePlayer fills the panels;
/// SetMatchResults also decides the winner from tries and then time, queues a won-level score when
/// the local player wins, and starts a coroutine that credits the round's score types one by one.
/// The OK, next-match and rematch actions first call StopAnimationAndAddGameScoresInstantly so that
/// the animated and the instant crediting share one record of credited types, then may hand control
/// to GoToInterstitial. When an ad closes, the two ad handlers resume the next-match or rematch
/// action with afterInterstitialAd true. Ad subscriptions and coroutines last only while the object
/// is enabled.
/// </summary>
public class ResultScreen : MonoBehaviour {

    /// <summary>
    /// The invited player matchmaking
    /// </summary>
    private PlayerPackage invitedPlayer;

    /// <summary>
    /// Optional: every trigger call checks it for null, so the screen still works without an
    /// animator.
    /// </summary>
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private GameObject leftPlayerWinState;

    [SerializeField]
    private Image leftPlayerWinStateImage;

    [SerializeField]
    private GameObject leftPlayerWinStateImageOutline;

    [SerializeField]
    private Image leftPlayerAvatarOverlay;

    [SerializeField]
    private Text leftPlayerTriesText;

    [SerializeField]
    private Text leftPlayerTimeText;

    [SerializeField]
    private Image rightPlayerAvatarOverlay;

    [SerializeField]
    private Text rightPlayerNameText;

    [SerializeField]
    private Text rightPlayerLevelText;

    [SerializeField]
    private Text rightPlayerGoldenShotsText;

    [SerializeField]
    private Image rightPlayerImage;

    [SerializeField]
    private GameObject rightPlayerWinState;

    [SerializeField]
    private Image rightPlayerWinStateImage;

    [SerializeField]
    private GameObject rightPlayerWinStateImageOutline;

    [SerializeField]
    private Text rightPlayerTriesText;

    [SerializeField]
    private Text rightPlayerTimeText;

    [SerializeField]
    private GameObject Bar;

    [SerializeField]
    private GameObject BarResult;

    [SerializeField]
    private GameObject BarChooseDifficulty;

    [SerializeField]
    private GameObject ChallengeSend;

    /// <summary>
    /// Indexed by position: ResetBars and SetMatchJoinedResult use indices 0, 1 and 5, so the list
    /// needs at least six entries; the loops elsewhere enable or disable all entries together.
    /// </summary>
    [SerializeField]
    private List<Button> buttons;

    /// <summary>
    /// Entries may be null; ResetBars skips those.
    /// </summary>
    [SerializeField]
    private GameObject[] ParticleEffects;

    [SerializeField]
    private GameObject DifficultyChallengeButtonsGrid;

    [SerializeField]
    private Color avatarColorNormal;

    [SerializeField]
    private Color avatarColorWin;

    [SerializeField]
    RectTransform playerRectTransform;

    [SerializeField]
    RectTransform otherPlayerRectTransform;

    [SerializeField]
    GameScoreAnimation gameScoreAnimation;

    [SerializeField]
    Image leftPlayerAdd;

    [SerializeField]
    GameObject leftPlayerWinningEnergy;

    [SerializeField]
    GameObject rightPlayerWinningEnergy;

    /// <summary>
    /// Opaque background for a tries badge that is not a one-try result; a side with exactly one
    /// try gets the ball controller's gold color instead.
    /// </summary>
    Color32 triesNormalBackgroundColor = new Color32(213,218,220,255);

    /// <summary>
    /// Anchored positions captured in Awake so that ResetBars can move both player panels back each
    /// time the screen is enabled.
    /// </summary>
    Vector3 startPositionLeft;
    Vector3 startPositionRight;

    /// <summary>
    /// Match being shown. It is null after SetChallengePlayer, which makes ActionRematch start a
    /// fresh Easy round instead of a challenge.
    /// </summary>
    MultiplayerMatch currentMatch;

    /// <summary>
    /// Score types already credited to the player this round; they are passed to
    /// GameController.RemoveScoreTypesFromList when the animation finishes or is interrupted.
    /// </summary>
    List<GameController.GameScoreType> toRemoveGameScoreTypes;

    /// <summary>
    /// Handle of the running AddGameScoresByAnimation, kept so that this one coroutine can be
    /// stopped on its own.
    /// </summary>
    Coroutine addGameScoresCoroutine;

    /// <summary>
    /// Set by SetMatchResults; a pending match shortens the wait before scores animate from 5.8 to
    /// 3.0 seconds.
    /// </summary>
    bool matchIsPending;

    /// <summary>
    /// Tells the ad-close handlers whether to resume with ActionNextMatch or with ActionRematch.
    /// </summary>
    bool isInterstitialFromNextMatch;

    // Used to check if the close button in the interstitial was used
    // Should be routed back home directly
    bool isResultScreenClosed;

    /// <summary>
    /// OK button action.
    /// </summary>
    public void ActionOnOkClick() {
        AnalyticsController.Instance.LogEvent("ResultScreenAction", "Action", "BackToMainMenu", true);
        // Credits any scores still waiting before leaving, so the player gets them even when the
        // animation is skipped.
        StopAnimationAndAddGameScoresInstantly();

        LevelController.Instance.PreLoadLevel();

        // A true result means another screen (notification prompt, category unlock or an
        // interstitial) has opened with goToMainMenu true, so this method stops here.
        if (GoToInterstitial(true, true) == true) {
            return;
        }

        // For this network group and players without the pro version an ad is shown. The flag
        // makes whichever ad-close handler fires ignore it instead of starting a next match or
        // rematch, and navigation back goes on at once.
        if (PlayerPrefs.GetString("CurrentNetworkGroup", "organic").Equals("goldfever") && !IAPController.Instance.PlayerHasProVersion) {
            isResultScreenClosed = true;
            AdsController.Instance.ShowInterstitialAd();
        }

        GuiController.Instance.HandleOnResultBackButton();
    }

    /// <summary>
    /// Nexts the match.
    /// </summary>
    public void ActionNextMatch() {
        AnalyticsController.Instance.LogEvent("ResultScreenAction", "Action", "NextMatch", true);
        // Button entry point; false selects the full path with score crediting, level preload,
        // energy check and interstitial check.
        ActionNextMatch(false);
    }

    public void ActionNextMatch(bool afterInterstitialAd) {
        // In this class the true branch comes from the ad-close handlers. Crediting, preload,
        // energy and the interstitial check ran on the first pass, so it goes straight to
        // matchmaking.
        if (!afterInterstitialAd) {
            StopAnimationAndAddGameScoresInstantly();
            Level currentLoadedLevel = LevelController.Instance.GetCurrentLoadedLevel();
            // The preload keeps the current level's category when a level is loaded; with none
            // loaded, the default preload is used.
            if (currentLoadedLevel == null) {
                LevelController.Instance.PreLoadLevel();
            }
            else {
                LevelController.Instance.PreLoadLevel(currentLoadedLevel.CurrentLevelCategory);
            }

            // Without enough energy, the game-breaker screen opens in place of matchmaking.
            if (!EnergyController.Instance.HasEnoughEnergy()) {
                GuiController.Instance.OpenGameBreakerScreen();
                return;
            }
            
            // Set before GoToInterstitial so that, if an ad is shown, its close handler resumes
            // with ActionNextMatch(true).
            isInterstitialFromNextMatch = true;
            if (GoToInterstitial(false, afterInterstitialAd) == true) {
                return;
            }

            Level level = LevelController.Instance.GetCurrentLoadedLevel();
            // Falls back to a random level when no level is loaded.
            if (level == null) {
                level = LevelController.Instance.GetRandomLevel();
            }

            // Disable buttons
            for (int i = 0; i < buttons.Count; i++) {
                // The buttons stay disabled until SetMatchResults enables them again.
                buttons[i].interactable = false;
            }

            MultiplayerMatchController.Instance.SearchOpenMatch(level, true);
        }
        else {
            Level level = LevelController.Instance.GetCurrentLoadedLevel();
            if (level == null) {
                level = LevelController.Instance.GetRandomLevel();
            }
            MultiplayerMatchController.Instance.SearchOpenMatch(level, true);
        }
    }

    /// <summary>
    /// Stops the animation and add game scores instantly.
    /// </summary>
    public void StopAnimationAndAddGameScoresInstantly() {
        // Stopping first keeps the coroutine from crediting more types after the instant pass
        // below.
        if (addGameScoresCoroutine != null) {
            StopCoroutine(addGameScoresCoroutine);
            addGameScoresCoroutine = null;
        }
        gameScoreAnimation.StopScoreAnimation();
        gameScoreAnimation.gameObject.SetActive(false);
        // Types the coroutine already credited are passed for removal before
        // AddGameScoresInstantly reads the round's list again. With three achieved types of which
        // two were animated, those two are in toRemoveGameScoreTypes at this point.
        GameController.Instance.RemoveScoreTypesFromList(toRemoveGameScoreTypes);
        AddGameScoresInstantly();
    }

    /// <summary>
    /// Rematchs an opponent.
    /// </summary>
    public void ActionRematch() {
        AnalyticsController.Instance.LogEvent("ResultScreenAction", "Action", "Rematch", true);
        // Button entry point; false lets the rematch path go through the interstitial check.
        ActionRematch(false);
    }

    public void ActionRematch(bool afterInterstitialAd) {
        AnalyticsController.Instance.LogEvent("ResultScreenAction", "Action", "Rematch", true);
        StopAnimationAndAddGameScoresInstantly();

        // Disable buttons
        for (int i = 0; i < buttons.Count; i++) {
            // Disabled before the energy check, so they stay off when the game-breaker screen
            // opens; SetMatchResults turns them on again.
            buttons[i].interactable = false;
        }

        if (!EnergyController.Instance.HasEnoughEnergy()) {
            GuiController.Instance.OpenGameBreakerScreen();
            return;
        }

        // Only this network group without the pro version goes through GoToInterstitial here. The
        // flag routes the ad's close back to ActionRematch(true), which runs this whole method
        // again.
        if (PlayerPrefs.GetString("CurrentNetworkGroup", "organic").Equals("goldfever") && !IAPController.Instance.PlayerHasProVersion) {
            isInterstitialFromNextMatch = false;
            if (GoToInterstitial(false, afterInterstitialAd) == true) {
                return;
            }
        }

        if (currentMatch != null) {
            // The opponent is whichever side of the match is not the local player, compared by
            // player id.
            if (currentMatch.MatchData.PlayerCreated.PlayerId == GameState.Instance.Player.PlayerId) {
                invitedPlayer = currentMatch.MatchData.PlayerJoined;
            }
            else {
                invitedPlayer = currentMatch.MatchData.PlayerCreated;
            }

            MultiplayerMatchController.Instance.StartChallenge(invitedPlayer);
        }
        else {
            // There is no match to repeat (a challenge set through SetChallengePlayer), so an Easy
            // round is started against invitedPlayer.
            PlayDifficulty(LevelController.LevelDifficulty.Easy);
        }
    }

    /// <summary>
    /// Prepares the invite view. The player must be non-null because SetCreateMatch reads its name,
    /// avatar URL and score.
    /// </summary>
    public void SetChallengePlayer(PlayerPackage player) {
        invitedPlayer = player;
        // Clearing the match makes ActionRematch take the PlayDifficulty path.
        currentMatch = null;
        SetCreateMatch();

        if (animator != null) {
            animator.SetTrigger("StartInvite");
        }
    }

    /// <summary>
    /// Sets the match results.
    /// </summary>
    /// <param name="match">Match.</param>
    public void SetMatchResults(MultiplayerMatch match) {
        currentMatch = match;

        // Enable buttons
        for (int i = 0; i < buttons.Count; i++) {
            buttons[i].interactable = true;
        }

        // The local player is drawn on the left in both cases. The helper is chosen by whether the
        // local player created or joined the match, because the match data stores its sides by
        // role.
        if (GameState.Instance.Player.PlayerId == match.MatchData.PlayerCreated.PlayerId) {
            SetMatchCreatedResult(match);
        }
        else {
            SetMatchJoinedResult(match);
        }

        Bar.SetActive(true);
        BarResult.SetActive(true);

        if (match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Pending) {
            matchIsPending = true;
        }
        else {
            matchIsPending = false;
        }

        // Nothing of this round is awarded yet, so the list of awarded types starts empty.
        toRemoveGameScoreTypes = new List<GameController.GameScoreType>();

        // The coroutine waits before its first award, so AddGameScore calls made by the helpers
        // above happen before it reads the round's scores.
        addGameScoresCoroutine = StartCoroutine(AddGameScoresByAnimation());
    }

    private void Awake() {
        // Awake runs before the first OnEnable, so the start positions exist when ResetBars first
        // uses them.
        startPositionLeft = playerRectTransform.anchoredPosition;
        startPositionRight = otherPlayerRectTransform.anchoredPosition;
    }

    private void OnEnable() {
        // Restores the neutral look each time the screen is shown, since colors, outlines and bars
        // from the previous result stay on the objects otherwise.
        this.leftPlayerAvatarOverlay.color = avatarColorNormal;
        this.rightPlayerAvatarOverlay.color = avatarColorNormal;

        this.leftPlayerWinStateImageOutline.SetActive(false);
        this.rightPlayerWinStateImageOutline.SetActive(false);

        ResetBars();

        gameScoreAnimation.gameObject.SetActive(false);

        // Both ad-close sources are handled the same way. Subscribing here and unsubscribing in
        // OnDisable keeps the handlers from acting while the screen is hidden.
        AdsController.OnNonRewardUnityAdsClosed += HandleOnNonRewardUnityAdsClosed;
        AdsController.Instance.InterstitialAd.InterstitialAdDidClose += HandleInterstitialAdDidClose;
    }

    private void OnDisable() {
        AdsController.OnNonRewardUnityAdsClosed -= HandleOnNonRewardUnityAdsClosed;
        AdsController.Instance.InterstitialAd.InterstitialAdDidClose -= HandleInterstitialAdDidClose;

        this.invitedPlayer = null;
        // This also ends any score, tries, outline or energy coroutine still waiting, without the
        // instant crediting pass.
        StopAllCoroutines();
    }

    private void HandleInterstitialAdDidClose() {
        // An ad opened from ActionOnOkClick only clears the flag, because navigation home has
        // already started.
        if (isResultScreenClosed) {
            isResultScreenClosed = false;
            return;
        }

        // Otherwise the ad came from next match or rematch, and that action resumes with
        // afterInterstitialAd true.
        if (isInterstitialFromNextMatch) {
            ActionNextMatch(true);
        }
        else {
            ActionRematch(true);
        }

        // Reset, so a later ad resumes with rematch unless ActionNextMatch sets the flag again.
        isInterstitialFromNextMatch = false;
    }

    private void HandleOnNonRewardUnityAdsClosed() {
        // Same routing as HandleInterstitialAdDidClose, for the other ad source.
        if (isResultScreenClosed) {
            isResultScreenClosed = false;
            return;
        }

        if (isInterstitialFromNextMatch) {
            ActionNextMatch(true);
        }
        else {
            ActionRematch(true);
        }

        isInterstitialFromNextMatch = false;
    }

    /// <summary>
    /// Checks, in priority order, the screens that can interrupt navigation and opens the first
    /// that applies; true means one opened and the caller must stop. goToMainMenu is passed on so
    /// that screen knows where to continue.
    /// </summary>
    private bool GoToInterstitial(bool goToMainMenu, bool afterInterstitialAd) {
        DebugController.Log("GoToInterstitial");

        // Check if we want to ask the player to allow notification
        if (PlayerPrefs.GetInt("IsAllowNotificationWasShown", 0) == 0 && Application.internetReachability != NetworkReachability.NotReachable) {
            GuiController.Instance.OpenAllowNotificationScreen(goToMainMenu);
            return true;
        }

        // Check if we want to unlock a new category
        int categoryIndexToUnlock = LevelController.Instance.GetCategoryIndexToUnlock();
        // -1 means no category is due; any other value is cast to a LevelCategory.
        if (categoryIndexToUnlock != -1) {
            GuiController.Instance.OpenCategoryUnlockScreen((LevelController.LevelCategory)categoryIndexToUnlock, goToMainMenu);
            return true;
        }

        // Both interstitial calls report whether they showed something; the special one is tried
        // only when the regular one did not.
        if (InterstitialController.Instance.ShowInterstitial(goToMainMenu, afterInterstitialAd) == true) {
            return true;
        }

        if (InterstitialController.Instance.ShowSpecialInterstitial(goToMainMenu) == true) {
            return true;
        }

        return false;
    }

    private IEnumerator AddGameScoresByAnimation() {

        // Without an animation component the coroutine ends and credits nothing.
        if (this.gameScoreAnimation == null) {
            yield break;
        }

        // Pending match: 3.0 s; finished match: 3.0 + 1.8 + 1.0 = 5.8 s before the first score
        // appears.
        if (matchIsPending) {
            yield return new WaitForSeconds(3.0f);
        }
        else {
            yield return new WaitForSeconds(3.0f + 1.8f + 1.0f);
        }
            
        if (GameController.Instance.GetAchievedScoreForRound() == null) {
            yield break;
        }

        // Works on a copy, so the number of loop passes is fixed when the loop starts.
        List<GameController.GameScoreType> gameScoreTypes = new List<GameController.GameScoreType>();
        if (GameController.Instance.GetAchievedScoreForRound() == null) {
            yield break;
        }
        gameScoreTypes.AddRange(GameController.Instance.GetAchievedScoreForRound());

        // Reset so that it lists only the types credited by this run.
        toRemoveGameScoreTypes = new List<GameController.GameScoreType>();
        // Animate every point
        for (int i = 0; i < gameScoreTypes.Count; i++) {
            gameScoreAnimation.gameObject.SetActive(true);
            gameScoreAnimation.InitScoreAnimation(GameController.Instance.GetPointsForGameScoreType(gameScoreTypes[i]), gameScoreTypes[i].ToString());
            yield return new WaitForSeconds(1.6f);
            // Credited after the display and recorded at once, so an interruption from here on
            // passes this type for removal.
            GameState.Instance.Player.AddGameScorePoints(gameScoreTypes[i]);
            toRemoveGameScoreTypes.Add(gameScoreTypes[i]);
            yield return new WaitForSeconds(0.1f);
            gameScoreAnimation.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.1f);
        }

        gameScoreAnimation.gameObject.SetActive(false);
        // A finished run passes every type it credited to GameController for removal.
        GameController.Instance.RemoveScoreTypesFromList(toRemoveGameScoreTypes);
    }

    /// <summary>
    /// Same crediting as the coroutine without the delays; it returns with nothing credited when
    /// the round has no score list.
    /// </summary>
    private void AddGameScoresInstantly() {
        List<GameController.GameScoreType> gameScoreTypes = new List<GameController.GameScoreType>();
        if (GameController.Instance.GetAchievedScoreForRound() == null) {
            return;
        }
        gameScoreTypes.AddRange(GameController.Instance.GetAchievedScoreForRound());
        toRemoveGameScoreTypes = new List<GameController.GameScoreType>();
        for (int i = 0; i < gameScoreTypes.Count; i++) {
            GameState.Instance.Player.AddGameScorePoints(gameScoreTypes[i]);
            toRemoveGameScoreTypes.Add(gameScoreTypes[i]);
        }
        GameController.Instance.RemoveScoreTypesFromList(toRemoveGameScoreTypes);
    }

    private void ResetBars() {
        playerRectTransform.anchoredPosition = startPositionLeft;
        otherPlayerRectTransform.anchoredPosition = startPositionRight;

        DifficultyChallengeButtonsGrid.SetActive(false);
        ChallengeSend.SetActive(false);
        // Buttons 0 and 5 are hidden by default and shown only for a joined-match result; button 1
        // is made interactable here.
        buttons[0].gameObject.SetActive(false);
        buttons[5].gameObject.SetActive(false);
        buttons[1].interactable = true;
        Bar.SetActive(false);
        BarResult.SetActive(false);
        BarChooseDifficulty.SetActive(false);
        foreach (GameObject go in ParticleEffects) {
            if (go != null) {

                go.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Builds a local match against invitedPlayer for the given difficulty and starts it directly
    /// through GameController.
    /// </summary>
    private void PlayDifficulty(LevelController.LevelDifficulty difficulty) {
        // Stop Score Achievement animations
        StopAnimationAndAddGameScoresInstantly();

        // The chosen level's LevelPosition goes into the match, so a level must be returned for
        // the difficulty.
        Level level = LevelController.Instance.GetRandomLevelForDifficulty(difficulty); 
        // The integer Range excludes the upper bound, so variance is 1, 2 or 3.
        int variance = UnityEngine.Random.Range(1, 4);
        // Both try lists start empty, and the two numeric fields are -1; the match gets id "-1"
        // and Open status.
        MatchDataPackage matchDataPackage = new MatchDataPackage(
                GameState.Instance.Player,
                invitedPlayer,
                new List<TryPackage>(),
                new List<TryPackage>(),
                -1, -1);
        MultiplayerMatch match = new MultiplayerMatch(
                        "-1",
                        MultiplayerMatch.MatchStatus.Open,
                        matchDataPackage,
                        level.LevelPosition,
                        variance,
                        difficulty
            );          
            GameController.Instance.StartNewRound(match);
        }
    
    /// <summary>
    /// Sets the create match.
    /// </summary>

    private void SetCreateMatch() {
        // ResetBars runs first, so panels and bars left from a previous result are cleared before
        // the invite view is shown.
        ResetBars();
        
        rightPlayerNameText.text = invitedPlayer.PlayerName;
        // The default avatar shows at once; the coroutine replaces it once the image from the URL
        // has loaded.
        rightPlayerImage.sprite = Helpers.GetDefaultAvatar();
        StartCoroutine(Helpers.LoadImage(rightPlayerImage, invitedPlayer.PlayerAvatarUrl));
        // The level text is the rank derived from the opponent's score; the next text is the raw
        // score.
        rightPlayerLevelText.text = GameState.Instance.GetRankForScore(invitedPlayer.PlayerScore).ToString("D");
        rightPlayerGoldenShotsText.text = invitedPlayer.PlayerScore.ToString("D");

        // No round has been played, so tries and times are left blank.
        leftPlayerTriesText.text = string.Empty;
        rightPlayerTriesText.text = string.Empty;

        leftPlayerTimeText.text = string.Empty;
        rightPlayerTimeText.text = string.Empty;

        leftPlayerWinState.SetActive(false);
        rightPlayerWinState.SetActive(false);

        leftPlayerWinStateImageOutline.SetActive(false);
        rightPlayerWinStateImageOutline.SetActive(false);

        DifficultyChallengeButtonsGrid.SetActive(true);
        BarChooseDifficulty.SetActive(true);
    }

    /// <summary>
    /// Fills the view for the creator. Finished shows both results and a winner, Pending shows only
    /// the local result while the opponent has not played, and any other status changes nothing
    /// here.
    /// </summary>
    private void SetMatchCreatedResult(MultiplayerMatch match) {

        // This means, that both players are finished
        if (match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Finished) {
            
            rightPlayerNameText.text = match.MatchData.PlayerJoined.PlayerName;
            rightPlayerImage.sprite = Helpers.GetDefaultAvatar();
            StartCoroutine(Helpers.LoadImage(rightPlayerImage, match.MatchData.PlayerJoined.PlayerAvatarUrl));
            rightPlayerLevelText.text = GameState.Instance.GetRankForScore(match.MatchData.PlayerJoined.PlayerScore).ToString("D");
            rightPlayerGoldenShotsText.text = match.MatchData.PlayerJoined.PlayerScore.ToString("D");

            // Animate the text boxes (almost count)
            StartCoroutine(AnimateTriesValues(match.MatchData.PlayerCreatedTries.Count, match.MatchData.PlayerJoinedTries.Count));

            leftPlayerTimeText.text = match.MatchData.PlayerCreatedTime.ToString("F2") + "s";
            rightPlayerTimeText.text = match.MatchData.PlayerJoinedTime.ToString("F2") + "s";

            // Decided from the creator's view: a side with zero tries loses, otherwise fewer tries
            // wins. Equal tries, both zero included, fall back to time, where the lower time wins
            // and an exact tie counts as a loss. Example: 2 tries at 8.40 s against 2 tries at
            // 7.90 s is a Loss.
            PlayRoomScreen.WinLossState winState = PlayRoomScreen.WinLossState.Win;

            // First check tries
            if (match.MatchData.PlayerCreatedTries.Count == 0) { 
                winState = PlayRoomScreen.WinLossState.Loss;
            }
            else if (match.MatchData.PlayerJoinedTries.Count == 0) {
                winState = PlayRoomScreen.WinLossState.Win;
            }
            else { // both players have tries
                winState = match.MatchData.PlayerCreatedTries.Count < match.MatchData.PlayerJoinedTries.Count ? PlayRoomScreen.WinLossState.Win : PlayRoomScreen.WinLossState.Loss;
            }

            // Second check stime, if player has same tries
            if (match.MatchData.PlayerCreatedTries.Count == match.MatchData.PlayerJoinedTries.Count) {
                // The time check runs last, so it overrides the result from tries whenever the
                // counts match.
                winState = match.MatchData.PlayerCreatedTime < match.MatchData.PlayerJoinedTime ? PlayRoomScreen.WinLossState.Win : PlayRoomScreen.WinLossState.Loss;
            }

            if (winState == PlayRoomScreen.WinLossState.Win) {
                // Only a win queues the won-level score for the match's difficulty; the creator is
                // on the left here.
                SetWinStates(true, true, match.MatchData.PlayerCreatedTries.Count, match.MatchData.PlayerJoinedTries.Count);
                SetGameScores(match.CurrentDifficultLevel);
            }
            else {
                SetWinStates(false, true, match.MatchData.PlayerCreatedTries.Count, match.MatchData.PlayerJoinedTries.Count);
            } 
        }

        if (match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Pending) {
            // The opponent has not played yet, so only the local tries and time are real; the
            // opponent's fields show "?".
            leftPlayerTriesText.text = match.MatchData.PlayerCreatedTries.Count.ToString();
            leftPlayerTimeText.text = match.MatchData.PlayerCreatedTime.ToString("F2") + "s";

            rightPlayerNameText.text = match.MatchData.PlayerJoined.PlayerName;
            rightPlayerImage.sprite = Helpers.GetDefaultAvatar();
            StartCoroutine(Helpers.LoadImage(rightPlayerImage, match.MatchData.PlayerJoined.PlayerAvatarUrl));
            rightPlayerLevelText.text = GameState.Instance.GetRankForScore(match.MatchData.PlayerJoined.PlayerScore).ToString("D");
            rightPlayerGoldenShotsText.text = match.MatchData.PlayerJoined.PlayerScore.ToString("D");

            rightPlayerTriesText.text = "?";
            rightPlayerTimeText.text = "?";

            // Exactly one try gets the gold badge, the same rule SetWinStates uses.
            if (match.MatchData.PlayerCreatedTries.Count == 1) {
                this.leftPlayerWinStateImage.color = BallController.Instance.goldColor;
            }
            else {
                this.leftPlayerWinStateImage.color = this.triesNormalBackgroundColor;
            }

            this.rightPlayerWinStateImage.color = this.triesNormalBackgroundColor;

            leftPlayerWinState.SetActive(false);
            rightPlayerWinState.SetActive(false);
            leftPlayerWinStateImageOutline.SetActive(false);
            rightPlayerWinStateImageOutline.SetActive(false);

            this.leftPlayerWinningEnergy.SetActive(false);
            this.rightPlayerWinningEnergy.SetActive(false);

            ChallengeSend.SetActive(true);
            if (animator != null) {
                animator.SetTrigger("StartChallengeSend");
            }

            // Records the opponent as challenged after the challenge view is shown.
            FriendsController.Instance.MarkPlayerAsChallenged(match.MatchData.PlayerJoined.PlayerId);
        }
    }

    /// <summary>
    /// winState is computed from the creator's view exactly as in SetMatchCreatedResult, so Win
    /// here means the opponent on the right won and the local player lost.
    /// </summary>
    private void SetMatchJoinedResult(MultiplayerMatch match) {

        // First check tries
        PlayRoomScreen.WinLossState winState = PlayRoomScreen.WinLossState.Win;
        if (match.MatchData.PlayerCreatedTries.Count == 0) {
            winState = PlayRoomScreen.WinLossState.Loss;
        }
        else if (match.MatchData.PlayerJoinedTries.Count == 0) {
            winState = PlayRoomScreen.WinLossState.Win;
        }
        else { // both players have tries
            winState = match.MatchData.PlayerCreatedTries.Count < match.MatchData.PlayerJoinedTries.Count ? PlayRoomScreen.WinLossState.Win : PlayRoomScreen.WinLossState.Loss;
        }

        // Second check stime, if player has same tries
        if (match.MatchData.PlayerCreatedTries.Count == match.MatchData.PlayerJoinedTries.Count) {
            winState = match.MatchData.PlayerCreatedTime < match.MatchData.PlayerJoinedTime ? PlayRoomScreen.WinLossState.Win : PlayRoomScreen.WinLossState.Loss;
        }


        rightPlayerNameText.text = match.MatchData.PlayerCreated.PlayerName;
        // Animate Player 2 text boxes
        StartCoroutine(AnimateTriesValues(match.MatchData.PlayerJoinedTries.Count, match.MatchData.PlayerCreatedTries.Count));

        // The joining player is on the left, so the argument order is swapped compared with the
        // creator view.
        leftPlayerTimeText.text = match.MatchData.PlayerJoinedTime.ToString("F2") + "s";
        rightPlayerTimeText.text = match.MatchData.PlayerCreatedTime.ToString("F2") + "s";

        rightPlayerImage.sprite = Helpers.GetDefaultAvatar();
        StartCoroutine(Helpers.LoadImage(rightPlayerImage, match.MatchData.PlayerCreated.PlayerAvatarUrl));
        rightPlayerLevelText.text = GameState.Instance.GetRankForScore(match.MatchData.PlayerCreated.PlayerScore).ToString("D");
        rightPlayerGoldenShotsText.text = match.MatchData.PlayerCreated.PlayerScore.ToString("D");

        // Buttons 0 and 5 appear only on this joined-match result.
        buttons[0].gameObject.SetActive(true);
        buttons[5].gameObject.SetActive(true);

        if (winState == PlayRoomScreen.WinLossState.Win) {
            // The creator won, so the right side is marked and no won-level score is queued.
            SetWinStates(false, false, match.MatchData.PlayerJoinedTries.Count, match.MatchData.PlayerCreatedTries.Count);
        }
        else {
            SetWinStates(true, false, match.MatchData.PlayerJoinedTries.Count, match.MatchData.PlayerCreatedTries.Count);
            // The local player won, so the won-level score for the difficulty is queued.
            SetGameScores(match.CurrentDifficultLevel);
        }
    }

    /// <summary>
    /// Colors both tries badges, shows the winner's marker and fires one of four animator triggers
    /// chosen by winning side and fromNotificationScreen; SetMatchCreatedResult passes true and
    /// SetMatchJoinedResult passes false. The outline and the energy indicator appear later through
    /// delayed coroutines.
    /// </summary>
    private void SetWinStates(bool leftSideIsWinner, bool fromNotificationScreen, int leftTries, int rightTries) {

        // One try gets gold; any other count, zero included, gets the normal color.
        if (leftTries == 1) {
            this.leftPlayerWinStateImage.color = BallController.Instance.goldColor;
        }
        else {
            this.leftPlayerWinStateImage.color = this.triesNormalBackgroundColor;
        }

        if (rightTries == 1) {
            this.rightPlayerWinStateImage.color = BallController.Instance.goldColor;
        }
        else {
            this.rightPlayerWinStateImage.color = this.triesNormalBackgroundColor;
        }

        if (leftSideIsWinner) {
            this.leftPlayerWinState.SetActive(true);
            this.rightPlayerWinState.SetActive(false);

            if (animator != null) {
                if (fromNotificationScreen) {
                    animator.SetTrigger("StartViewResultLeft");
                }
                else {
                    animator.SetTrigger("StartViewResultAndPlayLeft");
                }
            }
        }
        else {
            this.leftPlayerWinState.SetActive(false);
            this.rightPlayerWinState.SetActive(true);

            if (animator != null) {
                if (fromNotificationScreen) {
                    animator.SetTrigger("StartViewResultRight");
                }
                else {
                    animator.SetTrigger("StartViewResultAndPlayRight");
                }
            }
        }

        // The winner's outline appears after the same 3.8 s delay the energy indicator uses.
        StartCoroutine(ShowWinOutlineAndGiveEnergyReward(leftSideIsWinner));

        // Both energy indicators are hidden first, so only the one PlayEnergyAnimation turns on is
        // visible.
        this.leftPlayerWinningEnergy.SetActive(false);
        this.rightPlayerWinningEnergy.SetActive(false);
        // Add energy here:
        if (!IAPController.Instance.PlayerHasProVersion && EnergyController.Instance.HasToRecoverEnergy()) {
            if (leftSideIsWinner) {
                StartCoroutine(PlayEnergyAnimation(true));
            }
            else {
                StartCoroutine(PlayEnergyAnimation(false));
            }
        } 
    }

    private IEnumerator ShowWinOutlineAndGiveEnergyReward(bool leftSideIsWinner) {
        // After 3.8 s the winner's outline is turned on and the other side's outline is turned
        // off.
        yield return new WaitForSeconds(3.8f);

        if (leftSideIsWinner) {
            this.leftPlayerWinStateImageOutline.SetActive(true);
            this.rightPlayerWinStateImageOutline.SetActive(false);
        }
        else {
            this.leftPlayerWinStateImageOutline.SetActive(false);
            this.rightPlayerWinStateImageOutline.SetActive(true);
        }
    }

    private IEnumerator PlayEnergyAnimation(bool leftPlayerIsWinner) {
        // Running tweens on both indicators are stopped before the delayed reveal.
        iTween.Stop(this.leftPlayerWinningEnergy);
        iTween.Stop(this.rightPlayerWinningEnergy);

        yield return new WaitForSeconds(3.8f);

        if (leftPlayerIsWinner) {
            this.leftPlayerWinningEnergy.SetActive(true);
        }
        else {
            this.rightPlayerWinningEnergy.SetActive(true);
        }
    }

    /// <summary>
    /// Maps the difficulty to its won-level score type; any other difficulty value adds nothing.
    /// </summary>
    private void SetGameScores(LevelController.LevelDifficulty levelDifficulty) {
        switch (levelDifficulty) {
            case LevelController.LevelDifficulty.Easy:
                GameController.Instance.AddGameScore(GameController.GameScoreType.WonLevelEasy);
                break;
            case LevelController.LevelDifficulty.Medium:
                GameController.Instance.AddGameScore(GameController.GameScoreType.WonLevelMiddle);
                break;
            case LevelController.LevelDifficulty.Hard:
                GameController.Instance.AddGameScore(GameController.GameScoreType.WonLevelHard);
                break;
        }
    }
    private void AnimateTriesValueLeftText(float value) {
        // iTween update callback: the tweened float is truncated to int, so 2.7 shows as 2.
        this.leftPlayerTriesText.text = ((int)value).ToString();
    }
    private void AnimateTriesValueRightText(float value) {
        this.rightPlayerTriesText.text = ((int)value).ToString();
    }

    /// <summary>
    /// Animates the tries by changing a number from 0 until the tries of the players.
    /// </summary>
    /// <returns>The tries values.</returns>
    /// <param name="leftTries">Left tries.</param>
    /// <param name="rightTries">Right tries.</param>
    private IEnumerator AnimateTriesValues(int leftTries, int rightTries) {
        // Stops earlier count tweens so that a new result does not run alongside an old one.
        iTween.Stop(this.leftPlayerTriesText.gameObject);
        iTween.Stop(this.rightPlayerTriesText.gameObject);

        // Waits briefly, at least until the next frame, before resetting both texts to "0".
        yield return new WaitForSeconds(0.001f);

        this.leftPlayerTriesText.text = "0";
        this.rightPlayerTriesText.text = "0";

        // Counts from 0 up to the tries over 0.5 s, starting after 1.4 s on the left and 2.55 s on
        // the right; iTween finds the callbacks by name on this object. Example: 3 tries on the
        // left rise through 1 and 2 to 3, ending about 1.9 s in. A side with zero tries shows "-"
        // instead.
        if (leftTries > 0) {
            iTween.ValueTo(this.leftPlayerTriesText.gameObject, iTween.Hash("delay", 1.4f, "from", 0, "to", leftTries, "easetype", iTween.EaseType.easeInOutSine, "time", 0.5f, "onupdate", "AnimateTriesValueLeftText", "onupdatetarget", this.gameObject));
        }
        else {
            this.leftPlayerTriesText.text = "-";
        }

        if (rightTries > 0) {
            iTween.ValueTo(this.rightPlayerTriesText.gameObject, iTween.Hash("delay", 2.55f, "from", 0, "to", rightTries, "easetype", iTween.EaseType.easeInOutSine, "time", 0.5f, "onupdate", "AnimateTriesValueRightText", "onupdatetarget", this.gameObject));
        }
        else {
            this.rightPlayerTriesText.text = "-";
        }
    }
}
