/*
 * Holds session-wide game state as a Unity singleton: the current screen, the player package, the
 * device id, the last match-fetch time and a ladder of rank score thresholds. Awake publishes the
 * instance and fills the threshold ladder from a JSON text asset, falling back to 50 built-in
 * values. The rank queries walk that list on the assumption that it is in ascending order.
 * Assigning CurrentGameScreen or Player raises a static event, and this component listens to its
 * own screen event to log analytics and request finished matches. GetJSON and ParseJSON round-trip
 * the player, the device id and the fetch time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameState : MonoBehaviour 
{
	public enum EarnPointsType
	{
		Ads,
		FacebookLogin,
		FacebookInvite,		
		NativeShare,
		WhatsApp
	}

	public enum GameScreen
	{
		MainMenu,
		LevelMenu,
		InviteLevelMenu,
		PlayRoom,
		Result,
		Settings,
        Notifications,
		Tutorial,
        AllowNotification,
        Name,
        Replay,
        ValnenexReward,
        FacebookConnect,
        FacebookInvite,
        AppRating,
        OverView,
        CategoryUnlock,
		GameBreaker,
		ReBounceProTeaser,
        WaitForNextMatch,
		InAppPurchaseFeedback
	}

	public enum GameLevelSelectionMode
	{
		KeepDifficultyLevel,
		ChangeDifficultyLevel
	}

	// Selection mode from Level panel
	public GameLevelSelectionMode CurrentGameLevelSelectionMode;

	/// <summary>
	/// Stored in JSON as a string; ParseJSON leaves it at 0 when the field is missing or not a
	/// valid long.
	/// </summary>
	public long LastTimeMatchFetchedTimestampInTicks;
	public string DeviceId;

	// Delegates and Actions
	public delegate void GameStateChangedAction();

	// Events
	public static event GameStateChangedAction OnGameStateChanged;

	public delegate void OnDeviceIdFetchedHandler(string deviceId);
	public static event OnDeviceIdFetchedHandler OnDeviceIdFetched;

	public delegate void OnGameScreenChangedHandler(GameScreen gameScreen);
	public static event OnGameScreenChangedHandler OnGameScreenChanged;

	// Instance
	public static GameState Instance;

	// Debug
	public static bool IsDebuggingEnabled = true;
    
	// Private members
	[SerializeField]
	private PlayerPackage player;
	[SerializeField]
    private TextAsset levelTextAsset;

    // List of scores for player rank
    private List<long> gameScoreRankList = new List<long>();

    /// <summary>
    /// Assign through CurrentGameScreen so that listeners are notified.
    /// </summary>
    private GameScreen currentGameScreen;

	#region PROPERTIES

    /// <summary>
    /// The setter raises OnGameScreenChanged on every assignment, even when the value does not
    /// change.
    /// </summary>
    public GameScreen CurrentGameScreen
	{
		get
		{
			return currentGameScreen;
		}
		set
		{
			currentGameScreen = value;

			if(OnGameScreenChanged != null)
			{
				OnGameScreenChanged(currentGameScreen);
			}
		}
	}

	/// <summary>
	/// Replacing the player raises OnGameStateChanged; changes made inside the existing
	/// PlayerPackage do not.
	/// </summary>
	public PlayerPackage Player
	{
		get
		{
			return player;
		}
		set
		{
			player = value;

			if(OnGameStateChanged != null)
			{
				OnGameStateChanged();
			}
		}
	}
	#endregion

	#region PUBLIC_METHODS

    /// <summary>
    /// Gets the target score for current player rank.
    /// </summary>
    /// <returns>The target score for current player rank.</returns>
    /// <param name="currentScore">Current score.</param>
    public long GetTargetScoreForCurrentPlayerRank(long currentScore)
    {
        // Returns the highest threshold at or below currentScore, or 0 when currentScore is below
        // the first one; with the default ladder, 250 gives 200 and 50 gives 0.
        long result = 0;

        foreach (long gameScore in gameScoreRankList)
        {
            if (gameScore <= currentScore)
            {
                result = gameScore;
            }
            else
            {
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Gets the target score for next player rank.
    /// </summary>
    /// <returns>The target score for next player rank.</returns>
    /// <param name="currentScore">Current score.</param>
    public long GetTargetScoreForNextPlayerRank(long currentScore)
    {
        // Returns the first threshold above currentScore; with the default ladder, 250 gives 300,
        // and 5000 or more gives 0 because nothing is higher.
        long result = 0;

        foreach (long gameScore in gameScoreRankList)
        {
            if (gameScore > currentScore)
            {
                result =  gameScore;
                break;
            }
        }

        return result;
    }

    #region JSON

    /// <summary>
    /// Gets the json.
    /// </summary>
    /// <returns>The json.</returns>
    public JSONObject GetJSON()
	{
		var json = new JSONObject();
		// Requires a non-null player, for example one created by ParseJSON.
		json.AddField("player", this.player.GetJSON());
        json.AddField("device_id", this.DeviceId);
        // Written as a string so that ParseJSON can read it back with long.TryParse.
        json.AddField("last_time_match_fetched_timestamp", this.LastTimeMatchFetchedTimestampInTicks.ToString());
		return json;
	}

	/// <summary>
	/// First installs a random guest player, which raises OnGameStateChanged, and then overlays any
	/// saved player data. The avatar suffix is 1 to 5, because the integer Random.Range excludes
	/// its maximum. The name is 0 to 149 cast to the enum, which prints the number when that value
	/// is not defined. LevelController.Instance must already exist.
	/// </summary>
	public void ParseJSON(JSONObject jsonData)
	{
        // Create player for untracked player
        Player = new PlayerPackage("GuestAvatar_0" + UnityEngine.Random.Range(1,6),
                                 "-1",
                                 ((GuestData.GuestPlayers)UnityEngine.Random.Range(0, 150)).ToString(),
                                 "-1",
                                 false,
                                 LevelController.Instance.GetPerfects(),
                                 0);

		var playerJSON = jsonData.GetField("player");
		if(playerJSON != null)
		{
			this.player.ParseJSON(playerJSON);
		}

        // DeviceId keeps its current value when the save has no device_id.
        if (jsonData.GetField("device_id") != null)
        {
            jsonData.GetField(ref DeviceId, "device_id");
        }

        // If the field is absent, the string stays empty and TryParse stores 0.
        string lastTimeMatchFetchedTimestampStr = string.Empty;
        jsonData.GetField(ref lastTimeMatchFetchedTimestampStr, "last_time_match_fetched_timestamp");       
        long.TryParse(lastTimeMatchFetchedTimestampStr, out LastTimeMatchFetchedTimestampInTicks);
    }
	#endregion
	#endregion

	#region UNITY_METHODS
	
	void Awake()
	{
		// If several instances exist, the one that wakes last becomes Instance.
		GameState.Instance = this;

        // Read txt file for user 
        ReadLevelTextAsset();
    }

	void OnEnable()
	{
		// Subscribes to its own static event; OnDisable removes both handlers so a disabled
		// component stops reacting.
		GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
		SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;
        
    }

	void OnDisable()
	{
		GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
		SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
    }
    
	/// <summary>
	/// Set once the save has loaded, so finished matches are not requested against an unloaded
	/// save.
	/// </summary>
	private bool isSaveGameLoaded = false;

	private void HandleOnSaveGameLoaded()
	{
		this.isSaveGameLoaded = true;
	}

	private void HandleOnDeviceIdFetched(string deviceId)
	{
        this.DeviceId = deviceId;
    }

    private void HandleOnGameScreenChanged (GameScreen currentScreen)
    {
		if (AnalyticsController.Instance != null) {
			AnalyticsController.Instance.LogScreen ("Screen" + currentScreen);
		}

        // The short-circuit means ServerCommunicationController.Instance is only read after the
        // save has loaded while on the main menu.
        if (currentScreen == GameScreen.MainMenu && isSaveGameLoaded && ServerCommunicationController.Instance.IsLoggedIn)
        {
            ServerCommunicationController.Instance.GetFinishedMatches();
        }
    }

    void Update () 
    {
		// Escape is the key the Android back button produces; the app quits only from the main
		// menu.
		if (CurrentGameScreen == GameScreen.MainMenu) {
		
			//Check for Android device back button to exit app from main menu
			if (Input.GetKeyDown (KeyCode.Escape))
				Application.Quit ();
		}
    }


    public void LoadDeviceID()
    {
        SA_Singleton<GooglePlayUtils>.instance.GetAdvertisingId();
        // The handler is attached before the second request, so that request's result reaches
        // HandleActionAdvertisingIdLoaded.
        GooglePlayUtils.ActionAdvertisingIdLoaded += HandleActionAdvertisingIdLoaded;
        SA_Singleton<GooglePlayUtils>.instance.GetAdvertisingId();
    }

    void HandleActionAdvertisingIdLoaded (GP_AdvertisingIdLoadResult res)
    {
        DeviceId = res.id;

        if (string.IsNullOrEmpty(DeviceId))
        {
            // In case the device id is can't get it, use some random alfanumeric values instead
            DeviceId = DateTime.Now.ToString() + "_" + UnityEngine.Random.Range(0, Int32.MaxValue).ToString();
        }

        if (OnDeviceIdFetched != null)
        {
            OnDeviceIdFetched(DeviceId);
        }

        // The handler detaches after its first result, so a later refresh needs another
        // LoadDeviceID call.
        GooglePlayUtils.ActionAdvertisingIdLoaded -= HandleActionAdvertisingIdLoaded;
    }

    void HandleOnAdvertisingIdentifierLoadedAction (string identifier)
    {
    }

    #endregion
    #region PRIVATE_METHODS

    /// <summary>
    /// Gets the rank for score.
    /// </summary>
    /// <returns>The rank for score.</returns>
    public int GetRankForScore(long score)
    {
        // Counts the thresholds at or below score; with the default ladder, 250 gives rank 2, 99
        // gives 0, and the maximum is 50.
        int rank = 0;

        foreach (long gameScore in gameScoreRankList)
        {
            if (gameScore <= score)
            {
                rank++;
            }
            else
            {
                break;
            }
        }

        return rank;

    }

    #region LEVEL_MENU_FILE_READ

    /// <summary>
    /// Reads the level text asset.
    /// </summary>
    private void ReadLevelTextAsset()
    {
        // Cleared first so a repeated read replaces the ladder instead of appending to it.
        gameScoreRankList.Clear();

        if (levelTextAsset == null)
        {
            CreateDefaultGameScoreRanks();
            return;
        }

        string levelTextAssetContent = levelTextAsset.text;
        if (string.IsNullOrEmpty(levelTextAssetContent))
        {
            CreateDefaultGameScoreRanks();
            return;
        }

        // Parse JSON
        JSONObject levelJSONObject = new JSONObject(levelTextAssetContent, false);
        JSONObject gameScoreRankJSONObject = levelJSONObject.GetField("GameScore");
        // A GameScore array with fewer than 50 entries is rejected in favour of the defaults;
        // longer arrays are taken whole.
        if (gameScoreRankJSONObject == null || gameScoreRankJSONObject.list.Count < 50)
        {
            // Set to default value
            CreateDefaultGameScoreRanks();
            return;
        }

        // Retreive the scores
        foreach (JSONObject gameScore in gameScoreRankJSONObject.list)
        {
            // Entries keep the asset's order, which the rank methods assume is ascending; a
            // non-numeric str throws FormatException and leaves the list partly filled.
            gameScoreRankList.Add(Int64.Parse(gameScore.str));
        }
    }

    private void CreateDefaultGameScoreRanks()
    {
        // Produces 100, 200, up to 5000 (i = 49 gives 100 * 49 + 100).
        for (int i = 0; i < 50; i++)
        {
            gameScoreRankList.Add(100 * i + 100);
        }
    }
    #endregion
    #endregion
}
