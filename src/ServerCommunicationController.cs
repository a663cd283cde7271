/*
 * Sends the game's HTTP requests to its backend and turns each reply into game-state changes and
 * static events. Every request method fills a WWWForm and starts the PostRequest coroutine against
 * ServerUrl plus a path. PostRequest waits up to 30 seconds, parses the body with
 * ServerResponsePaser and passes the result to DoResponseActions, a large switch that updates
 * login state and other controllers and sometimes chains further requests. Searching for an
 * opponent yields either a server match or, on MatchNotFound, a locally generated bot match; both
 * reach listeners through SendNextMatchFound and OpenNextMatch. The finished-match list is fetched
 * page by page into a shared list guarded by matchListLocked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using I2.Loc;

/// <summary>
/// MonoBehaviour reached through the static Instance; response handlers call back into it, so one
/// live copy is expected.
/// </summary>
public class ServerCommunicationController : MonoBehaviour
{
    /// <summary>
    /// Signatures for the static events below; every event is null-checked before it is raised, so
    /// having no subscriber is allowed.
    /// </summary>
    public delegate void OnMatchListReceivedHandler(List<MultiplayerMatch> matches);

    public delegate void OnOpenMatchFoundHandler(MultiplayerMatch match);

    /// <summary>
    /// Receives the avatar URL of the next opponent, raised before the match itself is opened.
    /// </summary>
    public delegate void OnOpenMatchNextPlayerFoundHandler(string nextPlayerUrl);

    public delegate void OnPlayerNotFoundHandler();

    public delegate void OnPlayerRegisteredFailedHandler();

    public delegate void OnPlayerRegisteredHandler(string playerId);

    /// <summary>
    /// Set in Awake; a second copy of this component would overwrite it with itself.
    /// </summary>
    public static ServerCommunicationController Instance;
    /// <summary>
    /// When false, StartMatch, FinishMatch and ActivatePush add an isDev query flag to their paths.
    /// </summary>
    public bool IsLive;
    /// <summary>
    /// Set true by UserRegisterGuest, UserLoggedIn, TokenValid and UserChanged; set false by
    /// UserLoginFailed and TokenInvalid; other replies leave it unchanged.
    /// </summary>
    public bool IsLoggedIn;
    /// <summary>
    /// Created in Start and filled by Reward.ParseJSON on login; the Valnenex getters below
    /// dereference it, so they need Start to have run.
    /// </summary>
    public Reward Reward;
    /// <summary>
    /// Paths are appended straight onto this prefix with no separator added, so it has to end with
    /// a slash.
    /// </summary>
    public string ServerUrl;

    private string deviceID;
    private string formFactor = string.Empty;
    /// <summary>
    /// Copied from the searched level by SearchOpenMatch; the bot generators use it for skill range
    /// and number of tries.
    /// </summary>
    private LevelController.LevelDifficulty lastDifficulty;
    /// <summary>
    /// Whole seconds captured when the first page of a match-list fetch is requested, stored into
    /// GameState after the last page, then reset to 0 so the next fetch captures a fresh value.
    /// </summary>
    private long lastTimeFetched;

    /// <summary>
    /// Defaults of 1 are used by a MatchNotFound bot match if SearchOpenMatch never got past its
    /// rank gate.
    /// </summary>
    private int lastLevelPosition = 1;
    private int lastVariance = 1;
    /// <summary>
    /// Collects matches across pages of one list fetch; the same list object is handed to
    /// OnMatchListReceived, and the next fetch replaces it with a new list rather than clearing it.
    /// </summary>
    private List<MultiplayerMatch> matches = new List<MultiplayerMatch>();
    /// <summary>
    /// True while a paged list fetch runs, so GetFinishedMatches() ignores new calls; cleared after
    /// the last page is delivered to OnMatchListReceived, on a list reply without data, or on
    /// MatchListFailed.
    /// </summary>
    private bool matchListLocked;
    /// <summary>
    /// Holds the match between SendNextMatchFound and the delayed OpenNextMatch call.
    /// </summary>
    private MultiplayerMatch nextMultiplayerMatch;
    /// <summary>
    /// Loaded from PlayerPrefs key LoginToken in Start and replaced, and saved again, by a
    /// UserRegisterGuest reply.
    /// </summary>
    private string loginToken = string.Empty;
    /// <summary>
    /// Keeps HandleOnImageLoaded from opening a match for images loaded while no match is pending.
    /// </summary>
    private bool waitingForLoadedImage;

    public static event OnMatchListReceivedHandler OnMatchListReceived;
    public static event OnOpenMatchNextPlayerFoundHandler OnOpenMatchNextPlayerFound;
    public static event OnOpenMatchFoundHandler OnOpenMatchFound;
    public static event OnPlayerRegisteredHandler OnPlayerRegistered;
    public static event OnPlayerRegisteredFailedHandler OnPlayerRegisteredFailed;
    public static event OnPlayerNotFoundHandler OnPlayerNotFound;

    /// <summary>
    /// Builds an opponent match locally with no server request and delivers it through
    /// SendNextMatchFound. The bot id fills the player ids, is cast to BotData.BotPlayers for the
    /// name, and is prefixed for the Facebook-style id.
    /// </summary>
    public void LoadBotGame(Level botLevel, int botId, bool isFirstMatchAfterTutorial)
    {
        PlayerPackage botPlayer = new PlayerPackage(botId.ToString(), botId.ToString(), ((BotData.BotPlayers) botId).ToString(), "facebook_" + botId, false, 2, 620);

        List<TryPackage> botsTries = new List<TryPackage>();

        // Try times are cumulative: each try gets the running total, then a further 3.5 to 15.75
        // seconds is added. With draws 5.0 and 8.0 the tries are stamped 5.0 and 13.0, and the
        // total passed on is 13.0 plus one more draw.
        float duration = UnityEngine.Random.Range(3.5f, 15.75f);
        // The upper bound is redrawn on every pass, because Random.Range sits in the loop
        // condition; the loop ends the first time i reaches a fresh draw. Integer Range excludes
        // its maximum, so with lastDifficulty casting to 0 each draw is 1 to 24.
        for (int i = 0; i < UnityEngine.Random.Range(1, 25 * ((int) lastDifficulty + 1)); i++)
        {
            // Every generated try has both vectors set to (-1,-1,-1); only the time differs
            // between tries.
            botsTries.Add(new TryPackage(new Vector3(-1, -1, -1), new Vector3(-1, -1, -1), duration));

            duration += UnityEngine.Random.Range(3.5f, 15.75f);
        }

        MatchDataPackage dummyMatchData = new MatchDataPackage(botPlayer, botsTries, duration);

        int pos = 1;
        int variance = 1;
        // The first match after the tutorial ignores botLevel and uses position 1, variance 1; the
        // difficulty passed below is always Easy, unlike the MatchNotFound path, which uses
        // lastDifficulty.
        if (!isFirstMatchAfterTutorial)
        {
            pos = botLevel.LevelPosition;
            variance = botLevel.CurrentVariance;
        }
        // The id is "bot_" plus a random non-negative int below Int32.MaxValue, since integer
        // Range excludes its maximum.
        MultiplayerMatch dummyMatch = new MultiplayerMatch("bot_" + (UnityEngine.Random.Range(0, Int32.MaxValue)), MultiplayerMatch.MatchStatus.Open, dummyMatchData, pos, variance, LevelController.LevelDifficulty.Easy);
        SendNextMatchFound(dummyMatch);
    }

    public string GetServerURL()
    {
        return ServerUrl;
    }

    #region Unity methods

    /// <summary>
    /// DontDestroyOnLoad keeps this object, and the coroutines it runs, alive across scene changes.
    /// </summary>
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        Instance = this;

        // Overwrites any value set in the Inspector every time the object wakes.
        ServerUrl = "https://game-server.example/";
    }

    private void OnEnable()
    {
        // Helpers.OnImageLoaded is static, so the handler has to be removed again in OnDisable, or
        // a disabled or destroyed object would keep receiving it.
        Helpers.OnImageLoaded += HandleOnImageLoaded;
    }

    private void OnDisable()
    {
        Helpers.OnImageLoaded -= HandleOnImageLoaded;
    }

    /// <summary>
    /// A stored login token starts a token login at launch; an empty token skips it.
    /// </summary>
    private void Start()
    {
        loginToken = PlayerPrefs.GetString("LoginToken", string.Empty);
        if (!string.IsNullOrEmpty(loginToken))
            LoginWithToken();

        // Must exist before a UserLoggedIn reply reaches DoResponseActions, which calls
        // Reward.ParseJSON on it.
        Reward = new Reward();
    }

    #endregion Unity

    /// <summary>
    /// Opens the pending match one second after the opponent image has loaded. CancelInvoke drops a
    /// timer SendNextMatchFound may already have set, so only one OpenNextMatch is ever pending.
    /// </summary>
    private void HandleOnImageLoaded()
    {
        if (!waitingForLoadedImage)
            return;

        waitingForLoadedImage = false;

        CancelInvoke("OpenNextMatch");
        Invoke("OpenNextMatch", 1.0f);
    }

    #region Event Invokes Helper

    /// <summary>
    /// Stores the match, marks it as waiting for its avatar image and announces the avatar URL. For
    /// a player whose rank is below 3, the match is also scheduled to open after one second without
    /// waiting for the image; otherwise opening depends on Helpers.OnImageLoaded.
    /// </summary>
    private void SendNextMatchFound(MultiplayerMatch nextMatch)
    {
        nextMultiplayerMatch = nextMatch;
        waitingForLoadedImage = true;

        if (OnOpenMatchNextPlayerFound != null)
            OnOpenMatchNextPlayerFound(nextMatch.MatchData.PlayerCreated.PlayerAvatarUrl);

        if (GameState.Instance.GetRankForScore(GameState.Instance.Player.PlayerScore) < 3)
        {
            CancelInvoke("OpenNextMatch");
            Invoke("OpenNextMatch", 1.0f);
        }
    }

    /// <summary>
    /// Called by name through Invoke, so renaming it breaks both timers silently. Clearing the flag
    /// first stops a late image load from opening the same match a second time.
    /// </summary>
    private void OpenNextMatch()
    {
        waitingForLoadedImage = false;
        if (OnOpenMatchFound != null)
            OnOpenMatchFound(nextMultiplayerMatch);
    }

    #endregion

    #region SERVER REQUESTS

    #region USER MANAGEMENT

    /// <summary>
    /// Called only from Start, and only when a token is stored; a TokenValid or TokenInvalid reply
    /// sets IsLoggedIn.
    /// </summary>
    private void LoginWithToken()
    {
        string urlpart = "user/login/token";

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("token", loginToken);

        // WrongMethod as the error status means a failed request sends nothing to
        // DoResponseActions.
        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.WrongMethod));
    }

    /// <summary>
    /// Sends the identity fields the player has. A Facebook id that is empty or "-1" is left out,
    /// and so is an empty Valnenex token from PlayerPrefs.
    /// </summary>
    public void Login()
    {
        string urlpart = "user/login";

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);

        if (!string.IsNullOrEmpty(GameState.Instance.Player.FacebookUserId) && !GameState.Instance.Player.FacebookUserId.Equals("-1"))
            wwwForm.AddField("facebook_id", GameState.Instance.Player.FacebookUserId);

        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("ValnenexToken", string.Empty)))
            wwwForm.AddField("valnenex_token", PlayerPrefs.GetString("ValnenexToken"));

        // Until LevelController reports its first perfect-level sync as done, the ids of all
        // perfect levels go along as one JSON array string; an empty list adds no field.
        if (!LevelController.Instance.FirstTimePerfectLevelSyncDone)
        {
            List<int> perfectLevels = LevelController.Instance.GetPerfectLevelIds();
            if (perfectLevels.Count > 0)
            {
                JSONObject perfectLevelArray = new JSONObject();
                foreach(int levelId in perfectLevels)
                {
                    perfectLevelArray.Add(new JSONObject(levelId));
                }
                wwwForm.AddField("perfect_level", perfectLevelArray.ToString());
            }
        }

        // The username is always sent, even when it is empty.
        wwwForm.AddField("username", GameState.Instance.Player.PlayerName);

        // On failure UserLoginFailed is passed, but PostRequest does not report it, so a network
        // failure here leaves IsLoggedIn as it was.
        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.UserLoginFailed));
    }

    /// <summary>
    /// Also called automatically when a reply reports UserNotFound. Because UserRegisterFailed is
    /// one of the statuses PostRequest forwards on error, a network failure here still raises
    /// OnPlayerRegisteredFailed.
    /// </summary>
    public void Register()
    {
        string urlpart = "user/register";

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("device_type", Application.platform.ToString());
        wwwForm.AddField("device_id", GameState.Instance.DeviceId);
        wwwForm.AddField("os", SystemInfo.operatingSystem);
        wwwForm.AddField("language", LocalizationManager.CurrentLanguage);

        if (!string.IsNullOrEmpty(GameState.Instance.Player.PlayerName))
            wwwForm.AddField("username", GameState.Instance.Player.PlayerName);

        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.UserRegisterFailed));
    }

    /// <summary>
    /// Whether the server reports the invite as accepted or failed, DoResponseActions follows up
    /// with UpdateUser.
    /// </summary>
    public void AcceptInvite(string playerId)
    {
        DebugController.Log("playerId: " + playerId);
        WWWForm wwwForm = new WWWForm();

        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);
        wwwForm.AddField("invite_player_id", playerId);

        StartCoroutine(PostRequest("invite/accept", wwwForm.data, ServerResponseStatus.UserInviteAcceptFailed));
    }

    /// <summary>
    /// Called after login when the reward data reports new app invites, right after the invite
    /// energy reward is granted.
    /// </summary>
    public void ResetInvite()
    {
        DebugController.Log("reset invite");
        WWWForm wwwForm = new WWWForm();

        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);

        StartCoroutine(PostRequest("invite/reset", wwwForm.data, ServerResponseStatus.UserInviteCountUpdateFailed));
    }

    /// <summary>
    /// Sends no form body; whatever reply comes back is handled by status in DoResponseActions.
    /// </summary>
    public void GetTimestampOfLastSave()
    {
        string urlpart = "savegame/time";

        StartCoroutine(PostRequest(urlpart, null, ServerResponseStatus.WrongMethod));
    }

    #endregion

    #region WWW Standard

    /// <summary>
    /// Unlike PostRequest, the GET path sends no custom headers and has no timeout; an error is
    /// only logged.
    /// </summary>
    private void GetRequestFull(string urlFull)
    {
        StartCoroutine(StartGetRequest(urlFull));
    }

    private void GetRequest(string urlpart)
    {
        string url = ServerUrl + urlpart;

        StartCoroutine(StartGetRequest(url));
    }

    #endregion

    #region MATCH MANAGEMENT

    /// <summary>
    /// Creates the match on the server from the creator's side. levelNumber is looked up from the
    /// match's level position and difficulty, and tries is the creator's try count.
    /// </summary>
    public void StartMatch(MultiplayerMatch match)
    {
        string urlpart;
        if (!IsLive)
            urlpart = "game/create?isDev";
        else
            urlpart = "game/create";

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("player_id", match.MatchData.PlayerCreated.PlayerId);
        wwwForm.AddField("level", match.Level);
        wwwForm.AddField("levelNumber", LevelController.Instance.GetLevelAtPos(match.Level, match.CurrentDifficultLevel).LevelNumber);
        wwwForm.AddField("difficulty", (int) match.CurrentDifficultLevel);
        wwwForm.AddField("variance", match.Variance);
        wwwForm.AddField("data", match.MatchData.ToString());
        wwwForm.AddField("tries", match.MatchData.PlayerCreatedTries.Count);

        // The invited opponent is identified by the joined player's Facebook id, which is left out
        // when it is empty or "-1".
        if (!string.IsNullOrEmpty(match.MatchData.PlayerJoined.FacebookUserId) && !match.MatchData.PlayerJoined.FacebookUserId.Equals("-1"))
            wwwForm.AddField("invite_player_id", match.MatchData.PlayerJoined.FacebookUserId);

        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.WrongMethod));
    }

    /// <summary>
    /// Query flags are chained with ? and &amp;. Canceled in dev gives
    /// game/finish?is_canceled&amp;isDev, not canceled in dev gives game/finish?isDev, and live and
    /// not canceled gives plain game/finish.
    /// </summary>
    public void FinishMatch(MultiplayerMatch match, bool isCanceled = false)
    {
        string urlpart = "game/finish";

        if (isCanceled)
        {
            urlpart += "?is_canceled";
            if (!IsLive)
                urlpart += "&isDev";
        }
        else
        {
            if (!IsLive)
                urlpart += "?isDev";
        }

        WWWForm wwwForm = new WWWForm();

        wwwForm.AddField("match_id", match.MatchId);
        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);
        wwwForm.AddField("data", match.MatchData.ToString());
        wwwForm.AddField("levelNumber", LevelController.Instance.GetLevelAtPos(match.Level, match.CurrentDifficultLevel).LevelNumber);
        // is_random is "1" when the joined player was not invited, and "0" when they were.
        wwwForm.AddField("is_random", !match.MatchData.PlayerJoined.IsInvited ? "1" : "0");
        wwwForm.AddField("tries", match.MatchData.PlayerJoinedTries.Count);

        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.WrongMethod));
    }

    public void CancelMatch(MultiplayerMatch match)
    {
        string urlpart = "game/cancel";

        WWWForm wwwForm = new WWWForm();

        wwwForm.AddField("match_id", match.MatchId);
        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);

        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.WrongMethod));
    }

    /// <summary>
    /// Returns without a request when GameState or its Player is missing. Optional fields are sent
    /// only when set, and channel only when the CurrentNetworkGroup key exists. A
    /// UserUpdateSuccessful reply leads to SendFriends and GetBalancingData.
    /// </summary>
    public void UpdateUser()
    {
        string urlpart = "user/update";

        if (GameState.Instance == null || GameState.Instance.Player == null)
            return;

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);
        wwwForm.AddField("language", LocalizationManager.CurrentLanguage);

        if (!string.IsNullOrEmpty(GameState.Instance.Player.FacebookUserId) && !GameState.Instance.Player.FacebookUserId.Equals("-1"))
            wwwForm.AddField("facebook_id", GameState.Instance.Player.FacebookUserId);

        if (!string.IsNullOrEmpty(GameState.Instance.Player.Gender))
            wwwForm.AddField("gender", GameState.Instance.Player.Gender);

        if (!string.IsNullOrEmpty(GameState.Instance.Player.Age))
            wwwForm.AddField("age", GameState.Instance.Player.Age);

        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("ValnenexToken", string.Empty)))
            wwwForm.AddField("valnenex_token", PlayerPrefs.GetString("ValnenexToken"));

        if (PlayerPrefs.HasKey("CurrentNetworkGroup"))
            wwwForm.AddField("channel", PlayerPrefs.GetString("CurrentNetworkGroup"));

        wwwForm.AddField("username", GameState.Instance.Player.PlayerName);

        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.WrongMethod));
    }

    /// <summary>
    /// Called by SendFriends with a JSON array of friend ids.
    /// </summary>
    public void SendFacebookFriendsForPush(JSONObject facebookFriends)
    {
        string urlpart = "push/facebook_connect";

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);
        wwwForm.AddField("friends", facebookFriends.ToString());

        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.WrongMethod));
    }

    /// <summary>
    /// A player without the pro version and with rank below 3 only gets the wait screen, with the
    /// second argument true. No request is sent and the last* fields stay unchanged.
    /// </summary>
    public void SearchOpenMatch(Level level, bool fromTutorial = false)
    {
        if (!IAPController.Instance.PlayerHasProVersion && GameState.Instance.GetRankForScore(GameState.Instance.Player.PlayerScore) < 3)
        {
            GuiController.Instance.OpenWaitForNextMatchScreen(level, true);
            return;
        }

        // These must be stored before the request goes out: the MatchNotFound reply, including the
        // one PostRequest makes up on network failure or timeout, builds its bot match from them.
        lastLevelPosition = level.LevelPosition;
        lastVariance = level.CurrentVariance;
        lastDifficulty = level.CurrentDifficultLevel;

        string urlpart = "game/open";

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);

        // The range is a single bracketed position, so level position 12 is sent as "[12]".
        string range = "[" + level.LevelPosition + "]";

        wwwForm.AddField("level_range", range);
        wwwForm.AddField("difficulty", (int) level.CurrentDifficultLevel);
        wwwForm.AddField("variance", level.CurrentVariance);

        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.MatchNotFound));

        // The wait screen opens right after the request starts; tutorial searches skip it.
        if (!fromTutorial)
            GuiController.Instance.OpenWaitForNextMatchScreen(level);
    }

    /// <summary>
    /// The user list comes from FriendsController, and a UserPerfectShots reply is parsed back into
    /// FriendsController.
    /// </summary>
    public void LoadPerfectShotsForUser()
    {
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("user_list", FriendsController.Instance.GetUserJson().ToString());

        StartCoroutine(PostRequest("user/perfect_shot/list", wwwForm.data, ServerResponseStatus.WrongMethod));
    }

    #endregion

    #region PUSH MANAGEMENT

    /// <summary>
    /// The push registration id goes as push_token, along with the same identity fields Login uses.
    /// </summary>
    public void ActivatePush(string registrationId)
    {
        string urlpart;
        if (!IsLive)
            urlpart = "user/activate_push?isDev";
        else
            urlpart = "user/activate_push";

        WWWForm wwwForm = new WWWForm();

        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);

        if (!string.IsNullOrEmpty(GameState.Instance.Player.FacebookUserId) && !GameState.Instance.Player.FacebookUserId.Equals("-1"))
            wwwForm.AddField("facebook_id", GameState.Instance.Player.FacebookUserId);

        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("ValnenexToken", string.Empty)))
            wwwForm.AddField("valnenex_token", PlayerPrefs.GetString("ValnenexToken"));

        wwwForm.AddField("push_token", registrationId);
        wwwForm.AddField("device_id", GameState.Instance.DeviceId);

        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.WrongMethod));
    }

    public void DeactivatePush()
    {
        string urlpart = "user/deactivate_push";

        WWWForm wwwForm = new WWWForm();

        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);

        if (!string.IsNullOrEmpty(GameState.Instance.Player.FacebookUserId) && !GameState.Instance.Player.FacebookUserId.Equals("-1"))
            wwwForm.AddField("facebook_id", GameState.Instance.Player.FacebookUserId);

        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("ValnenexToken", string.Empty)))
            wwwForm.AddField("valnenex_token", PlayerPrefs.GetString("ValnenexToken"));

        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.WrongMethod));
    }

    #endregion

    /// <summary>
    /// event_key is the point count with "pts" appended, so 50 points gives "50pts". Success or
    /// failure replies call AdjustIoController.GetValnenexReward with true or false.
    /// </summary>
    public void ValnenexRewardCredits(int points)
    {
        string urlpart = "valnenex/reward";

        WWWForm wwwForm = new WWWForm();

        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);
        wwwForm.AddField("event_key", points + "pts");

        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.WrongMethod));
    }

    /// <summary>
    /// Uses the same event_key format as ValnenexRewardCredits; its success and failure replies
    /// share those handlers.
    /// </summary>
    public void ValnenexRewardTriggered(int points)
    {
        string urlpart = "valnenex/reward/triggered";

        WWWForm wwwForm = new WWWForm();

        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);
        wwwForm.AddField("event_key", points + "pts");

        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.WrongMethod));
    }

    /// <summary>
    /// Replies to this request are only logged.
    /// </summary>
    public void GoldfeverRewardTriggered(int points)
    {
        string urlpart = "goldfever/reward/triggered";

        WWWForm wwwForm = new WWWForm();

        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);
        wwwForm.AddField("event_key", points + "pts");

        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.WrongMethod));
    }

    #endregion

    #region Dummy Response

    /// <summary>
    /// After two seconds, feeds DoResponseActions a MatchFound reply made locally: one open match
    /// at position 2, variance 1, Easy, created by the local player, serialized with GetJSON into a
    /// JSON array. The local matches list hides the field of the same name, so the paged list is
    /// not touched.
    /// </summary>
    private IEnumerator GetSearchOpenMatchDummyResponse()
    {
        yield return new WaitForSeconds(2.0f);
        List<MultiplayerMatch> matches = new List<MultiplayerMatch>();

        List<TryPackage> playerTries = new List<TryPackage>();
        playerTries.Add(new TryPackage(new Vector3(1, 1, 1), new Vector3(2, 2, 2), 7.0f));

        List<TryPackage> dummyTries = new List<TryPackage>();
        dummyTries.Add(new TryPackage(new Vector3(1, 1, 1), new Vector3(2, 2, 2), 5.0f));
        MatchDataPackage dummyMatchData = new MatchDataPackage(GameState.Instance.Player, playerTries, 10.0f);
        matches.Add(new MultiplayerMatch("1", MultiplayerMatch.MatchStatus.Open, dummyMatchData, 2, 1, LevelController.LevelDifficulty.Easy));

        JSONObject jsonMatches = new JSONObject(JSONObject.Type.ARRAY);

        foreach (MultiplayerMatch match in matches)
        {
            jsonMatches.Add(match.GetJSON());
        }

        ServerResponseData dummyResponse = new ServerResponseData();
        dummyResponse.Status = ServerResponseStatus.MatchFound;
        dummyResponse.JsonData = jsonMatches;

        DoResponseActions(dummyResponse);
    }

    #endregion

    /// <summary>
    /// Starts a full paged fetch. A call made while one is already running returns without doing
    /// anything, and a new list is created so a list already delivered to listeners is not
    /// modified.
    /// </summary>
    public void GetFinishedMatches()
    {
        if (matchListLocked)
            return;

        matches = new List<MultiplayerMatch>();

        matchListLocked = true;
        GetFinishedMatches(string.Empty, false);
    }

    /// <summary>
    /// Requests one page; the first page carries no split_id, and each later page carries the
    /// split_id from the previous reply.
    /// </summary>
    public void GetFinishedMatches(string splitId, bool isLastMatch)
    {
        string urlpart = "game/list?split";

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);
        if (!string.IsNullOrEmpty(splitId))
            wwwForm.AddField("split_id", splitId);

        // lastTimeFetched is 0 only before the first page of a fetch, so the fetch start time is
        // captured once per fetch and kept for all its pages.
        if (0.1f > lastTimeFetched)
        {
            // Subtracting the tick counts and dividing by TicksPerSecond (10,000,000) gives whole
            // seconds since the Unix epoch, so a difference of 25,000,000 ticks becomes 2.
            lastTimeFetched = DateTime.UtcNow.Ticks - DateTime.Parse("01/01/1970 00:00:00").Ticks;
            lastTimeFetched /= TimeSpan.TicksPerSecond;
        }

        // The timestamp of the previous completed fetch is sent only when it is positive;
        // UserRegistered and UserChanged reset it to 0, so the next fetch after them sends none.
        if (0 < GameState.Instance.LastTimeMatchFetchedTimestampInTicks)
            wwwForm.AddField("timestamp", (GameState.Instance.LastTimeMatchFetchedTimestampInTicks).ToString());

        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.MatchListFailed));
    }

    /// <summary>
    /// True when the current reward entry has a non-null key; Reward has to exist, so this needs
    /// Start to have run.
    /// </summary>
    public bool HasOpenValnenexReward()
    {
        return Reward.GetCurrentReward().GetKey() != null;
    }

    public int GetValnenexRewardRequirements()
    {
        // A missing or empty requirement list counts as zero; otherwise only the first entry's
        // amount is used. GetValnenexRewardCredits follows the same rule.
        if (Reward.GetCurrentReward().GetRequirementList() == null || Reward.GetCurrentReward().GetRequirementList().Count == 0)
            return 0;

        return Reward.GetCurrentReward().GetRequirementList()[0].amount;
    }

    public int GetValnenexRewardCredits()
    {
        if (Reward.GetCurrentReward().GetRewardList() == null || Reward.GetCurrentReward().GetRewardList().Count == 0)
            return 0;

        return Reward.GetCurrentReward().GetRewardList()[0].amount;
    }

    /// <summary>
    /// A BalancingValues reply is parsed by BalancingController. It is requested after login, after
    /// a successful user update and after UserChanged.
    /// </summary>
    public void GetBalancingData()
    {
        string urlpart = "config";

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("player_id", GameState.Instance.Player.PlayerId);

        StartCoroutine(PostRequest(urlpart, wwwForm.data, ServerResponseStatus.WrongMethod));
    }

    #region NET

    /// <summary>
    /// Used only by the GET helpers; it waits without a timeout and passes a successful body
    /// through the same parser and dispatcher as PostRequest.
    /// </summary>
    private IEnumerator StartGetRequest(string url)
    {
        using WWW www = new WWW(url);
        yield return www;
        if (www.error != null)
        {
            Debug.LogError(www.error);
            yield break;
        }

        DebugController.Log(www.text);
        ServerResponseData responseData = ServerResponsePaser.ParseServerResponse(www.text);
        DoResponseActions(responseData);
    }

    /// <summary>
    /// Every POST carries device type, device id and app version headers. On failure only
    /// MatchNotFound, UserRegisterFailed and MatchListFailed get a status sent to
    /// DoResponseActions; every other failure is only logged.
    /// </summary>
    private IEnumerator PostRequest(string urlpart, byte[] data, ServerResponseStatus responseOnError)
    {
        // These headers accompany every POST.
        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add("skillshot-device-type", Application.platform.ToString());
        header.Add("skillshot-device-id", GameState.Instance.DeviceId);
        header.Add("skillshot-app-version", Helpers.GetBundleVersion());
        header.Add("Content-Type", "application/x-www-form-urlencoded");

        string url = ServerUrl + urlpart;

        // Disposed when the request ends, which also aborts a request that timed out.
        using WWW www = new WWW(url, data, header);

        // The budget is counted down once per pass in fixed-step units, each pass waiting for one
        // fixed update; with a fixedDeltaTime of 0.02 that is about 1,500 passes. The loop also
        // ends as soon as the request is done.
        float timeOut = 30;
        bool timeOutError = false;

        while (!www.isDone && timeOut > 0)
        {
            timeOut -= Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        if (timeOut < 0)
        {
            Debug.Log("timeOut");
            timeOutError = true;
        }

        // An HTTP error and a timeout share this path; for an HTTP error the body is logged too,
        // since it may carry the server's message.
        if (www.error != null || timeOutError)
        {
            if (www.error != null)
            {
                DebugController.LogWarning(www.error);
                DebugController.Log(www.text);
            }

            // The response made here has only Status set and JsonData left null, so every handler
            // reached this way has to cope without data.
            if (responseOnError == ServerResponseStatus.MatchNotFound)
            {
                ServerResponseData errorResponse = new ServerResponseData();
                errorResponse.Status = responseOnError;
                DoResponseActions(errorResponse);
            }
            else if (responseOnError == ServerResponseStatus.UserRegisterFailed || responseOnError == ServerResponseStatus.MatchListFailed)
            {
                ServerResponseData errorResponse = new ServerResponseData();
                errorResponse.Status = responseOnError;
                DoResponseActions(errorResponse);
            }
        }
        else
        {
            // On success the status comes from the parsed body, not from responseOnError, so any
            // case in DoResponseActions can be reached.
            DebugController.Log(www.text);
            ServerResponseData responseData = ServerResponsePaser.ParseServerResponse(www.text);

            DoResponseActions(responseData);
        }
    }

    /// <summary>
    /// Central dispatcher for every parsed reply. Several cases start further requests (Register,
    /// GetBalancingData, UpdateUser, ResetInvite, further list pages), so one reply can set off a
    /// chain. Statuses with no case only reach the default log line.
    /// </summary>
    private void DoResponseActions(ServerResponseData responseData)
    {
        switch (responseData.Status)
        {
            case ServerResponseStatus.Failure:
                DebugController.Log("Internal Error");
                break;

            case ServerResponseStatus.UserRegistered:
                // player_id falls back to "-1" when missing. FriendsController swaps the
                // placeholder id "-1" for the new one, and the fetch timestamp is cleared so the
                // next list fetch sends none. The id itself is only handed to OnPlayerRegistered
                // subscribers here.
                string playerId = string.Empty;

                if (responseData.JsonData != null)
                {
                    responseData.JsonData.GetField(ref playerId, "player_id", "-1");
                    GameState.Instance.LastTimeMatchFetchedTimestampInTicks = 0;
                    FriendsController.Instance.UpdatePlayerId("-1", playerId);

                    if (OnPlayerRegistered != null)
                        OnPlayerRegistered(playerId);
                }
                else
                {
                    if (OnPlayerRegisteredFailed != null)
                        OnPlayerRegisteredFailed();
                }

                DebugController.Log("User registered on Server");
                break;
            case ServerResponseStatus.UserRegisterFailed:
                DebugController.Log("User registration failed");
                if (OnPlayerRegisteredFailed != null)
                {
                    OnPlayerRegisteredFailed();
                }
                break;
            case ServerResponseStatus.UserRegisterGuest:
                DebugController.Log("registration success");
                // The guest token is saved to PlayerPrefs, so Start logs in with it on the next
                // launch.
                loginToken = responseData.Token;
                IsLoggedIn = true;
                PlayerPrefs.SetString("LoginToken", loginToken);
                break;

            case ServerResponseStatus.UserRegisterGuestFailed:
                DebugController.Log("User registration as guest failed");
                break;

            case ServerResponseStatus.UserExistEmail:
                DebugController.Log("Email exist");
                break;

            case ServerResponseStatus.UserExistUsername:
                DebugController.Log("Username exist");
                break;

            case ServerResponseStatus.UserExistPlatform:
                DebugController.Log("Platform exist");
                break;

            case ServerResponseStatus.UserLoggedIn:
                // IsLoggedIn and the balancing request do not depend on the reply carrying data;
                // the reward, Valnenex and perfect-level updates below do.
                IsLoggedIn = true;

                GetBalancingData();

                if (responseData.JsonData != null)
                {
                    Reward.ParseJSON(responseData.JsonData);

                    int isValnenexUser = 0;
                    bool rewarded = false;
                    responseData.JsonData.GetField(ref isValnenexUser, "valnenex_user", 0);
                    responseData.JsonData.GetField(ref rewarded, "rewarded", false);

                    // A Valnenex user flag of 1 marks the player in AdjustIoController; otherwise
                    // a stored Valnenex token is sent to the server through UpdateUser.
                    if (isValnenexUser == 1)
                    {
                        AdjustIoController.Instance.SetAsValnenexUser();
                    }
                    else if (!string.IsNullOrEmpty(PlayerPrefs.GetString("ValnenexToken", string.Empty)))
                    {
                        ServerCommunicationController.Instance.UpdateUser();
                    }

                    // New app invites grant the invite energy reward, and ResetInvite then tells
                    // the server they were counted.
                    if (Reward.GetNewAppInvitesCount() > 0)
                    {
                        EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.SuccessfulInvite, true);
                        ResetInvite();
                    }

                    // When the reply carries perfect levels, LevelController parses them and the
                    // golden shot count is recomputed from its result.
                    JSONObject perfectLevelJson = responseData.JsonData.GetField("perfectLevel");
                    if (perfectLevelJson != null)
                    {
                        LevelController.Instance.ParsePerfectLevelJson(perfectLevelJson);
                        GameState.Instance.Player.GoldenShotsCount = LevelController.Instance.GetPerfects();
                    }
                }

                Reward.RewardsAvailable currentReward = Reward.GetCurrentReward();

                DebugController.Log("Login success");
                break;

            case ServerResponseStatus.UserLoginFailed:
                IsLoggedIn = false;
                DebugController.Log("Login failed");
                break;

            case ServerResponseStatus.UserLoginPassword:
                DebugController.Log("Login password failure");
                break;

            case ServerResponseStatus.UserLoginEmail:
                DebugController.Log("Login email failure");
                break;

            case ServerResponseStatus.UserLoginUsername:
                DebugController.Log("Login username failure");
                break;

            case ServerResponseStatus.UserNotFound:
                DebugController.Log("User not found, register on server");
                // Subscribers are told first, then registration starts at once, so this reply
                // leads straight to a Register request.
                if (OnPlayerNotFound != null)
                    OnPlayerNotFound();

                Register();
                break;

            case ServerResponseStatus.UserInviteCountUpdated:
                DebugController.Log("UserInviteCountUpdated");
                break;

            case ServerResponseStatus.UserInviteCountUpdateFailed:
                DebugController.Log("UserInviteCountUpdateFailed");
                break;

            case ServerResponseStatus.UserInviteAccepted:
                // Accepted and failed invites both send the current profile again.
                ServerCommunicationController.Instance.UpdateUser();
                DebugController.Log("UserInviteAccepted");
                break;

            case ServerResponseStatus.UserInviteAcceptFailed:
                ServerCommunicationController.Instance.UpdateUser();
                DebugController.Log("UserInviteAcceptFailed");
                break;

            case ServerResponseStatus.UserPushActivated:
                DebugController.Log("UserPushActivated");
                break;

            case ServerResponseStatus.UserPushNotActivated:
                DebugController.Log("UserPushNotActivated");
                break;

            case ServerResponseStatus.UserPushDeactivated:
                DebugController.Log("UserPushDeactivated");
                break;

            case ServerResponseStatus.UserPushNotDeactivated:
                DebugController.Log("UserPushNotDeactivated");
                break;

            case ServerResponseStatus.UserProfileUpdated:
                DebugController.Log("User profile updated");
                break;

            case ServerResponseStatus.UserProfileNotUpdated:
                DebugController.Log("User profile not updated");
                break;

            case ServerResponseStatus.UserPerfectShots:
                DebugController.Log("Perfect shots loaded!");
                if (responseData.JsonData != null)
                {
                    DebugController.Log("JsonData: " + responseData.JsonData);
                    FriendsController.Instance.ParseUserJson(responseData.JsonData);
                }
                break;

            case ServerResponseStatus.UserPerfectShotsFailed:
                DebugController.Log("Perfect shots not loaded!");
                break;

            case ServerResponseStatus.TokenValid:
                IsLoggedIn = true;
                DebugController.Log("Token is valid");
                break;

            case ServerResponseStatus.TokenInvalid:
                IsLoggedIn = false;
                DebugController.Log("Token is invalid");
                break;

            case ServerResponseStatus.WrongMethod:
                DebugController.Log("Wrong Method");
                break;

            case ServerResponseStatus.ErrorOccurred:
                DebugController.Log("Server Error occurred");
                break;

            case ServerResponseStatus.MatchCreatedFailed:
                DebugController.Log("Match Created Failed");
                break;

            case ServerResponseStatus.MatchCreated:
                DebugController.Log("Match created");
                break;

            // Paging: each reply's matches are appended to the shared list. When a reply has
            // last_page true, all pages go out in one OnMatchListReceived call; otherwise the next
            // page is requested with the reply's split_id. A three-page list therefore takes three
            // requests and raises one event.
            case ServerResponseStatus.MatchListSuccessful:
                DebugController.Log("Match list");

                if (responseData.JsonData != null)
                {
                    List<JSONObject> jsonMatches = responseData.JsonData.GetField("matches").list;

                    foreach (JSONObject jsonMatch in jsonMatches)
                    {
                        MultiplayerMatch responseMatch = new MultiplayerMatch();
                        responseMatch.ParseJSON(jsonMatch);

                        matches.Add(responseMatch);
                    }

                    bool lastPage = false;
                    responseData.JsonData.GetField(ref lastPage, "last_page");
                    if (lastPage)
                    {
                        if (OnMatchListReceived != null)
                        {
                            // The fetch start time becomes the stored timestamp for the next
                            // fetch, and the field is reset so the next fetch captures its own
                            // start time.
                            GameState.Instance.LastTimeMatchFetchedTimestampInTicks = lastTimeFetched;
                            lastTimeFetched = 0;

                            OnMatchListReceived(matches);

                            matchListLocked = false;
                            DebugController.Log("finished");
                        }
                    }
                    else
                    {
                        string splitId = string.Empty;
                        responseData.JsonData.GetField(ref splitId, "split_id", string.Empty);
                        GetFinishedMatches(splitId, lastPage);

                        DebugController.Log("continue");
                    }
                }
                else
                {
                    // A list reply without data unlocks the fetch without raising any event.
                    matchListLocked = false;
                }
                break;

            case ServerResponseStatus.MatchListFailed:
                DebugController.Log("Match list failed");
                if (responseData.JsonData != null)
                    DebugController.Log(responseData.JsonData.ToString());
                // Also reached when PostRequest forwards a network failure or timeout, which is
                // what unlocks the list for a retry.
                matchListLocked = false;
                break;

            case ServerResponseStatus.MatchFinished:
                DebugController.Log("Match finished");
                break;

            case ServerResponseStatus.MatchFinishedFailed:
                DebugController.Log("Match finished failed");
                break;

            case ServerResponseStatus.MatchUpdated:
                DebugController.Log("Match updated");
                break;

            case ServerResponseStatus.MatchUpdateFailed:
                DebugController.Log("Match update failed");
                break;

            case ServerResponseStatus.MatchFound:
                DebugController.Log("Match found");

                if (responseData.JsonData != null)
                {
                    // Here the reply data is parsed as one match object, and the match goes
                    // through the same delivery path as bot matches.
                    MultiplayerMatch nextMatch = new MultiplayerMatch();
                    nextMatch.ParseJSON(responseData.JsonData);

                    SendNextMatchFound(nextMatch);
                }
                break;

            case ServerResponseStatus.MatchNotFound:

                DebugController.Log("Match not found");

                // Integer Range excludes its maximum, so botIndex runs from 0 to 100; indexes
                // above 97 get an empty first id field.
                int botIndex = UnityEngine.Random.Range(0, 101);

                float skillLevel = 0;

                // Skill range by difficulty: Easy 0 to 19, Medium 20 to 49, Hard 50 to 79; any
                // other value leaves it at 0.
                switch (lastDifficulty)
                {
                    case LevelController.LevelDifficulty.Easy:
                        skillLevel = UnityEngine.Random.Range(0, 20);
                        break;

                    case LevelController.LevelDifficulty.Medium:
                        skillLevel = UnityEngine.Random.Range(20, 50);
                        break;

                    case LevelController.LevelDifficulty.Hard:
                        skillLevel = UnityEngine.Random.Range(50, 80);
                        break;
                    default:
                        break;
                }

                // The last argument is skill times 250 plus 120, so a skill of 30 gives 7,620.
                PlayerPackage botPlayer = new PlayerPackage(botIndex <= 97 ? botIndex.ToString() : string.Empty, botIndex.ToString(), ((BotData.BotPlayers)botIndex).ToString(), "facebook_" + botIndex, false, (int)skillLevel, (int)skillLevel * 250 + 120);

                List<TryPackage> dummyTries = new List<TryPackage>();
                float duration = UnityEngine.Random.Range(3.5f, 15.75f);
                // Same try generation as LoadBotGame: cumulative random times and a loop bound
                // redrawn on every pass.
                for (int i = 0; i < UnityEngine.Random.Range(1, 25 * ((int)lastDifficulty + 1)); i++)
                {
                    dummyTries.Add(new TryPackage(new Vector3(-1, -1, -1), new Vector3(-1, -1, -1), duration));

                    duration += UnityEngine.Random.Range(3.5f, 15.75f);
                }

                MatchDataPackage dummyMatchData = new MatchDataPackage(botPlayer, dummyTries, duration);
                // Level position, variance and difficulty come from the last SearchOpenMatch call,
                // so the bot plays the level that was searched.
                MultiplayerMatch dummyMatch = new MultiplayerMatch("bot_" + (UnityEngine.Random.Range(0, Int32.MaxValue)), MultiplayerMatch.MatchStatus.Open, dummyMatchData, lastLevelPosition, lastVariance, lastDifficulty);
                SendNextMatchFound(dummyMatch);

                // Logs an analytics exception when a bot match was used while the device still
                // reports internet access.
                if (Application.internetReachability != NetworkReachability.NotReachable)
                    AnalyticsController.Instance.LogException("BotGameWithInternet");

                break;

            case ServerResponseStatus.DeviceRegistered:
                DebugController.Log("ServerResponseStatus.DeviceRegistered");
                break;

            case ServerResponseStatus.DeviceRegisterFailed:
                DebugController.Log("ServerResponseStatus.DeviceRegisterFailed");
                break;

            case ServerResponseStatus.DeviceUpdated:
                DebugController.Log("ServerResponseStatus.DeviceUpdated");
                break;

            case ServerResponseStatus.DeviceUpdateFailed:
                DebugController.Log("ServerResponseStatus.DeviceUpdateFailed");
                break;

            case ServerResponseStatus.DeviceUnregistered:
                DebugController.Log("ServerResponseStatus.DeviceUnregistered");
                break;

            case ServerResponseStatus.DeviceUnregisterFailed:
                DebugController.Log("ServerResponseStatus.DeviceUnregisterFailed");
                break;

            case ServerResponseStatus.PushSent:
                DebugController.Log("ServerResponseStatus.PushSent");
                break;

            case ServerResponseStatus.PushFailed:
                DebugController.Log("ServerResponseStatus.PushFailed");
                break;

            case ServerResponseStatus.PushFacebookSent:
                DebugController.Log("ServerResponseStatus.PushFacebookSent");
                break;

            case ServerResponseStatus.PushFacebookFailed:
                DebugController.Log("ServerResponseStatus.PushFacebookFailed");
                break;

            // Both Valnenex success statuses share this handling, and both failure statuses share
            // the next one.
            case ServerResponseStatus.ValnenexCreditsRequestSuccess:
            case ServerResponseStatus.ValnenexTriggerRequestSuccess:
                AdjustIoController.Instance.GetValnenexReward(true);
                DebugController.Log("ServerResponseStatus.ValnenexCreditsRequestSuccess");
                break;

            case ServerResponseStatus.ValnenexCreditsRequestFailed:
            case ServerResponseStatus.ValnenexTriggerRequestFailed:
                AdjustIoController.Instance.GetValnenexReward(false);
                DebugController.Log("ServerResponseStatus.ValnenexCreditsRequestFailed");
                break;

            case ServerResponseStatus.GoldfeverTriggerRequestSuccess:
                DebugController.Log("ServerResponseStatus.GoldfeverTriggerRequestSuccess");
                break;

            case ServerResponseStatus.GoldfeverTriggerRequestFailed:
                DebugController.Log("ServerResponseStatus.GoldfeverTriggerRequestFailed");
                break;

            case ServerResponseStatus.UserUpdateSuccessful:
                SendFriends();
                GetBalancingData();
                DebugController.Log("UserUpdateSuccessful");
                break;

            // Marks the player logged in, sends friends and requests balancing data whether or not
            // the reply has data. With data, player_id is read as an int, so a reply of 42 sets
            // PlayerId to "42". FriendsController is renamed from the old id, and a full
            // match-list fetch starts without a timestamp.
            case ServerResponseStatus.UserChanged:
                DebugController.Log("UserChanged");

                IsLoggedIn = true;
                SendFriends();
                GetBalancingData();

                if (responseData.JsonData != null)
                {
                    int updatedPlayerId = 0;
                    responseData.JsonData.GetField(ref updatedPlayerId, "player_id", 0);
                    GameState.Instance.LastTimeMatchFetchedTimestampInTicks = 0;

                    DebugController.Log("updatedPlayerId: " + updatedPlayerId);
                    if (!string.IsNullOrEmpty(updatedPlayerId.ToString()))
                    {
                        string oldPlayerId = GameState.Instance.Player.PlayerId;
                        GameState.Instance.Player.PlayerId = updatedPlayerId.ToString();
                        FriendsController.Instance.UpdatePlayerId(oldPlayerId, updatedPlayerId.ToString());

                        // This call is ignored if a paged fetch is already running.
                        ServerCommunicationController.Instance.GetFinishedMatches();
                    }
                }
                break;

            case ServerResponseStatus.UserUpdateFailed:
                DebugController.Log("UserUpdateFailed");
                break;

            case ServerResponseStatus.BalancingValues:
                if (responseData.JsonData != null)
                {
                    BalancingController.Instance.ParseJSON(responseData.JsonData);
                }
                break;

            // Statuses with no case of their own are only logged here.
            default:
                DebugController.Log("ArgumentOutOfRangeException " + responseData.Status);
                break;
        }
    }

    #endregion

    /// <summary>
    /// Collects the ids of the Facebook friends list, skipping null entries and the user's own id,
    /// and sends them only when at least one id remains. Nothing is sent when the SDK instance or
    /// its friends list is missing or empty.
    /// </summary>
    void SendFriends()
    {
        JSONObject fbFriends = new JSONObject();

        JSONObject fbIds = new JSONObject(JSONObject.Type.ARRAY);
        if (SPFacebook.instance != null &&
            SPFacebook.instance.friendsList != null &&
            SPFacebook.instance.friendsList.Count > 0)
        {
            foreach (var friend in SPFacebook.instance.friendsList)
            {
                if (friend != null &&
                    SPFacebook.instance.userInfo.Id != friend.Id)
                {
                    fbIds.Add(friend.Id);
                }
            }

            if (fbIds != null && fbIds.Count > 0)
                ServerCommunicationController.Instance.SendFacebookFriendsForPush(fbIds);
        }
    }
}
