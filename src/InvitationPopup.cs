/*
 * Slides a small popup in from the left to offer either an incoming challenge or the result of a
 * won match, then slides it away. Init chooses the mode and the other player's avatar and name,
 * and enabling the object starts AnimateIn. AnimateOut, which deactivates the object, is started
 * by the play button, the result button, or any screen change to a screen other than the play
 * room. Accepting is announced through OnAcceptChallenge, which GuiController listens to. The
 * result button loads the match level, opens the replay screen and raises OnStartReplay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using I2.Loc;

public class InvitationPopup : MonoBehaviour
{
    public delegate void OnAcceptChallengeHandler(MultiplayerMatch match, bool isFromNotificationScreen);
    /// <summary>
    /// Raised only by ActionOnPlayClick, always with isFromNotificationScreen set to false.
    /// </summary>
    public static event OnAcceptChallengeHandler OnAcceptChallenge;

    public delegate void OnStartReplayHandler(MultiplayerMatch match);
    public static event OnStartReplayHandler OnStartReplay;

    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Image otherPlayerImage;
    [SerializeField]
    private Text otherPlayerNameText;
    [SerializeField]
    private GameObject playButton;
    [SerializeField]
    private GameObject resultButton;

    private RectTransform rectTransform;
    /// <summary>
    /// Guards that keep AnimateIn and AnimateOut from running twice; OnEnable clears both.
    /// </summary>
    private bool isAnimateIn;
    private bool isAnimateOut;
    /// <summary>
    /// Set by Init: true selects the challenge mode with the play button, false the result mode
    /// with the result button.
    /// </summary>
    private bool goToChallenge;
    /// <summary>
    /// Slide duration in seconds used by AnimateIn.
    /// </summary>
    private float animationTime = 0.4f;
    private float waitingTime = 3.0f;

    private MultiplayerMatch currentMultiplayerMatch;

    public void ActionOnPlayClick()
    {
        AnalyticsController.Instance.LogEvent("MainMenuAction", "Action", "InvitationPopupPlay", true);

        // Without enough energy the game breaker opens and the popup stays up, because the
        // animate-out and the event are both skipped.
        if (!EnergyController.Instance.HasEnoughEnergy())
        {
            GuiController.Instance.OpenGameBreakerScreen();
            return;
        }

        this.CancelInvoke("StartAnimateOut");
        this.StartAnimateOut();

        if (OnAcceptChallenge != null)
        {
            // Passing false tells GuiController the challenge did not come from the notifications
            // screen, which clears its return-to-notifications flag.
            OnAcceptChallenge(this.currentMultiplayerMatch, false);
        }
    }

    public void ActionOnResultClick()
    {
        // Unlike the play button, this action has no energy check.
        AnalyticsController.Instance.LogEvent("MainMenuAction", "Action", "InvitationPopupResult", true);

        this.CancelInvoke("StartAnimateOut");
        this.StartAnimateOut();

        // Loads the match's level, variance and difficulty before the replay screen opens and
        // OnStartReplay tells listeners; the result is marked as seen last.
        LevelController.Instance.LoadLevel(this.currentMultiplayerMatch.Level, this.currentMultiplayerMatch.Variance, this.currentMultiplayerMatch.CurrentDifficultLevel);
        GuiController.Instance.OpenReplayScreen();

        if (OnStartReplay != null)
        {
            OnStartReplay(this.currentMultiplayerMatch);
        }

        FriendsController.Instance.MarkMatchResultAsSeen(this.currentMultiplayerMatch);
    }

    public void ActionOnNativeInviteClick()
    {
        AnalyticsController.Instance.LogEvent("MainMenuAction", "Action", "InvitationPopupNativeShare", true);

        // Does nothing without a player. Otherwise a tracking link carrying the player info JSON
        // as its label goes to LinkShorter, tagged as a share from the main menu.
        if (GameState.Instance.Player != null)
        {
            string adjustLink = "https://app.adjust.com/TRACKER_TOKEN?label=" + AdjustIoController.Instance.GetPlayerInfoJsonString() + "&html_redirect=1";
            LinkShorter.Instance.RequestShortUrl(adjustLink, ShareController.ShareTypeFromScreen.NativeShareMainMenu);
        }
    }

    /// <summary>
    /// The match's MatchData must carry PlayerCreated in challenge mode or PlayerJoined in result
    /// mode, since that player is read here. AnimateIn reads goToChallenge only after its first
    /// waits, so Init may run just after the object is enabled.
    /// </summary>
    public void Init(MultiplayerMatch multiplayerMatch, bool isChallenge)
    {
        this.currentMultiplayerMatch = multiplayerMatch;
        this.goToChallenge = isChallenge;
        
        if (isChallenge)
        {
            this.titleText.text = ScriptLocalization.Get("Match.AcceptChallenge", false);
            this.playButton.SetActive(true);
            this.resultButton.SetActive(false);

            // In challenge mode the other player is the one who created the match; in result mode
            // it is the one who joined.
            this.StartCoroutine(Helpers.LoadImage(this.otherPlayerImage, this.currentMultiplayerMatch.MatchData.PlayerCreated.PlayerAvatarUrl));
            this.otherPlayerNameText.text = this.currentMultiplayerMatch.MatchData.PlayerCreated.PlayerName;
        }
        else
        {
            this.titleText.text = ScriptLocalization.Get("InvitationPopup.Won", false);
            this.playButton.SetActive(false);
            this.resultButton.SetActive(true);

            this.StartCoroutine(Helpers.LoadImage(this.otherPlayerImage, this.currentMultiplayerMatch.MatchData.PlayerJoined.PlayerAvatarUrl));
            this.otherPlayerNameText.text = this.currentMultiplayerMatch.MatchData.PlayerJoined.PlayerName;
        }
    }

    private void Awake()
    {
        this.rectTransform = this.GetComponent<RectTransform>();
    }

    private void OnEnable() 
    {
        // Without a player the popup switches itself off at once, before subscribing or animating.
        if (GameState.Instance.Player == null)
        {
            this.gameObject.SetActive(false);
            return;
        }

        // Clears coroutines, pending calls and tweens from a previous showing, so a re-enabled
        // popup starts a fresh slide-in.
        this.StopAllCoroutines();
        this.CancelInvoke("StartAnimateOut");
        iTween.Stop(this.gameObject);

        this.isAnimateIn = false;
        this.isAnimateOut = false;

        GameState.OnGameScreenChanged += this.HandleOnGameScreenChanged;
        // Started by name so that StopCoroutine("AnimateIn") in StartAnimateOut and AnimateOut can
        // stop it, since Unity stops coroutines by name only when they were started by name.
        this.StartCoroutine("AnimateIn");
    }

    private void OnDisable()
    {
        GameState.OnGameScreenChanged -= this.HandleOnGameScreenChanged;
    }

    private void HandleOnFacebookInitCompleted()
    {
        this.StartAnimateOut();
    }

    private void HandleOnGameScreenChanged(GameState.GameScreen gameScreen)
    {
        // Any screen change except one to PlayRoom dismisses the popup.
        if (gameScreen != GameState.GameScreen.PlayRoom)
        {
            this.StartAnimateOut();
        }
    }

    /// <summary>
    /// Timeline: 0.5 s wait, jump off-screen to x = -300, 0.4 s wait, 0.4 s slide to x = -10, 0.1 s
    /// wait, snap to x = -20, then a 0.5 s punch of the active button, about 1.9 s in all.
    /// isAnimateIn is not cleared at the end, so a further AnimateIn is ignored until OnEnable or
    /// AnimateOut resets it.
    /// </summary>
    private IEnumerator AnimateIn()
    {
        if (this.isAnimateIn)
        {
            yield break;
        }

        this.isAnimateIn = true;
        this.isAnimateOut = false;

        iTween.Stop(this.gameObject);
        iTween.Stop(this.playButton.gameObject);
        iTween.Stop(this.resultButton.gameObject);

        yield return new WaitForSeconds(0.5f);

        this.HidePanel();

        yield return new WaitForSeconds(0.4f);
       
        iTween.ValueTo(
            this.gameObject,  
            iTween.Hash(
                "from", this.rectTransform.anchoredPosition.x,
                "to", -10f,
                "time", this.animationTime,
                "onupdate", "SetPosition",
                "onupdatetarget", this.gameObject
            ));

        yield return new WaitForSeconds(this.animationTime);

        iTween.Stop(this.gameObject);

        yield return new WaitForSeconds(0.1f);
        this.SetPosition(-20.0f);

        if (this.goToChallenge)
        {
            iTween.PunchScale(this.playButton, iTween.Hash("amount", Vector3.one * 0.5f, "time", 0.50f));
        }
        else
        {
            iTween.PunchScale(this.resultButton, iTween.Hash("amount", Vector3.one * 0.5f, "time", 0.50f));
        }

        yield return new WaitForSeconds(0.5f);
        iTween.Stop(this.playButton.gameObject);
        iTween.Stop(this.resultButton.gameObject);
    }

    private void StartAnimateOut()
    {
        // Stops the slide-in first. AnimateOut is started from its enumerator, so it cannot be
        // stopped by name.
        this.StopCoroutine("AnimateIn");
        this.StartCoroutine(this.AnimateOut());
    }

    private IEnumerator AnimateOut()
    {
        // A call while an AnimateOut is already running exits here.
        if (this.isAnimateOut)
        {
            yield break;
        }

        this.isAnimateIn = false;
        this.isAnimateOut = true;
        this.StopCoroutine("AnimateIn");
        iTween.Stop(this.gameObject);

        // After one short wait the panel moves off-screen and the object is deactivated, which
        // runs OnDisable and removes the screen-change handler.
        yield return new WaitForSeconds(0.01f);
       
        this.isAnimateOut = false;
        this.HidePanel();
        this.gameObject.SetActive(false);
    }

    private void SetPosition(float xPos)
    {
        // Changes only the anchored x position and keeps y.
        Vector2 pos = this.rectTransform.anchoredPosition;
        pos.x = xPos;
        this.rectTransform.anchoredPosition = pos;
    }

    private void HidePanel()
    {
        this.SetPosition(-300);
    }
}
