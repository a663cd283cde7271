/*
 * Saves and restores game state through PlayerPrefs and drives the player registration and login
 * handshake at startup. Start loads each controller's values, then either continues with the
 * stored player id or asks GameState for a device id, whose arrival re-enters the same path.
 * Registration success and registration failure both load friends and raise OnSaveGameLoaded,
 * guarded by a flag that a player-not-found report resets. Full saves run on pause and on quit;
 * lighter saves run after Facebook login and when leaving the result screen. Nothing is saved
 * before loading finishes.
 */
using UnityEngine;


public class SaveController : MonoBehaviour
{
	/// <summary>
	/// Set after asking the server to register a new player, so the id that arrives later does not
	/// also trigger Login.
	/// </summary>
	private bool isRegistered;
	private bool isLoaded;
	private bool isPlayerRegisteredOrInOfflineMode;
	private GameState.GameScreen lastGameScreen;

	public static event OnSaveGameLoadedHandler OnSaveGameLoaded;

	void Awake ()
	{
		DontDestroyOnLoad (gameObject);
	}

	void Start ()
	{
		isLoaded = false;
		LoadValues ();
	}
	
	void OnEnable ()
	{
		ServerCommunicationController.OnPlayerRegistered += HandleOnPlayerRegistered;
		ServerCommunicationController.OnPlayerRegisteredFailed += HandleOnPlayerRegisteredFailed;
		ServerCommunicationController.OnPlayerNotFound += HandleOnPlayerNotFound;
		GameState.OnDeviceIdFetched += HandleOnDeviceIdFetched;
		GameState.OnGameScreenChanged += HandleOnGameScreenChanged;

		FacebookController.OnFacebookLoginCompleted += HandleOnFacebookLoginCompleted;
	}

	void OnDisable ()
	{
		ServerCommunicationController.OnPlayerRegistered -= HandleOnPlayerRegistered;
		ServerCommunicationController.OnPlayerRegisteredFailed -= HandleOnPlayerRegisteredFailed;
		ServerCommunicationController.OnPlayerNotFound -= HandleOnPlayerNotFound;
		GameState.OnDeviceIdFetched -= HandleOnDeviceIdFetched;
		GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;

		FacebookController.OnFacebookLoginCompleted -= HandleOnFacebookLoginCompleted;
	}
	
	void HandleOnFacebookLoginCompleted ()
	{
		SaveValuesFast ();
	}

	void HandleOnGameScreenChanged (GameState.GameScreen gameScreen)
	{
		// Saves when the previous screen was Result, that is, on leaving it.
		if (lastGameScreen == GameState.GameScreen.Result) {
			SaveValuesFast ();
		}
		lastGameScreen = gameScreen;
	}

	void HandleOnPlayerRegisteredFailed ()
	{
		// Once a load has completed, later registration events are ignored.
		if (isPlayerRegisteredOrInOfflineMode)
			return;
		
		Debug.Log ("HandleOnPlayerRegisteredFailed");

		// "-1" marks an offline player, and an empty name or "Guest" becomes plain "Guest".
		GameState.Instance.Player.PlayerId = "-1";
		if (string.IsNullOrEmpty(GameState.Instance.Player.PlayerName) || GameState.Instance.Player.PlayerName == "Guest") {
			GameState.Instance.Player.PlayerName = "Guest";
		}

		LoadFriendsAndMatches ();

		// The flag is set only when a listener exists, so with no subscribers a later event can
		// run this again.
		if (OnSaveGameLoaded != null) {
			isPlayerRegisteredOrInOfflineMode = true;
			OnSaveGameLoaded.Invoke ();	
		}
	}

	void HandleOnPlayerRegistered (string playerId)
	{
		if (isPlayerRegisteredOrInOfflineMode)
			return;
		
		Debug.Log ("HandleOnPlayerRegistered");
		
		// A missing or "-1" id requests registration and returns, waiting for a later registration
		// event that carries the new id.
		if (string.IsNullOrEmpty(playerId) || playerId == "-1") {
			ServerCommunicationController.Instance.Register ();
			isRegistered = true;
			return;

		} else {
			GameState.Instance.Player.PlayerId = playerId;
			DebugController.Log ("#### current playerid: " + GameState.Instance.Player.PlayerId);

			if (!isRegistered)
				ServerCommunicationController.Instance.Login ();
			
			if (string.IsNullOrEmpty(GameState.Instance.Player.PlayerName) || GameState.Instance.Player.PlayerName == "Guest") {
				// For example, id 42 with no name gives "Guest 42".
				GameState.Instance.Player.PlayerName = "Guest " + playerId;
			}

			LoadFriendsAndMatches ();

			if (OnSaveGameLoaded != null) {
				isPlayerRegisteredOrInOfflineMode = true;
				OnSaveGameLoaded.Invoke ();	
			}
		}
	}

	void HandleOnPlayerNotFound ()
	{
		isPlayerRegisteredOrInOfflineMode = false;

		DebugController.Log("## RESET isPlayerRegisteredOrInOfflineMode as player was not found.");
	}

	void OnApplicationPause (bool pauseStatus)
	{
		if (pauseStatus) {
			// A pauseStatus of true means the app is going to the background, so the full save
			// runs then.
			SaveValues ();
		} else {
			// Update EnergyController after app pause/resume
			EnergyController.Instance.LoadValues ();
		}
	}

	void OnApplicationQuit ()
	{
		SaveValues ();
	}

	void HandleOnDeviceIdFetched (string deviceId)
	{
		GameState.Instance.DeviceId = deviceId;

		HandleOnPlayerRegistered (GameState.Instance.Player.PlayerId);
	}

	void SaveValuesFast ()
	{
		// Returning before LoadValues has finished keeps unloaded in-memory values from
		// overwriting the stored ones.
		if (!isLoaded)
			return;

		LevelController.Instance.SaveValues ();

		PlayerPrefs.SetString ("state", GameState.Instance.GetJSON ().ToString ());
		PlayerPrefs.Save ();
	}

	void SaveValues ()
	{
		if (!isLoaded)
			return;

		EnergyController.Instance.SaveValues ();
		OptionController.Instance.SaveValues ();
		LevelController.Instance.SaveValues ();
		InviteController.Instance.SaveValues ();

		PlayerPrefs.SetString ("state", GameState.Instance.GetJSON ().ToString ());
		
		PlayerPrefs.SetString ("friends", FriendsController.Instance.GetJSON ().ToString ());
		// Written only here, after everything else is stored. LoadValues resets it to 0, so a
		// session that ends without a full save leaves 0 for the next start.
		PlayerPrefs.SetInt ("save_successful", 1);

		PlayerPrefs.Save ();
	}

	void LoadValues ()
	{
		IAPController.Instance.LoadValues ();
		
		EnergyController.Instance.LoadValues ();
		OptionController.Instance.LoadValues ();
		InviteController.Instance.LoadValues ();
		
		JSONObject jsonData = new JSONObject (PlayerPrefs.GetString ("state"));
		GameState.Instance.ParseJSON (jsonData);

		LevelController.Instance.LoadValues ();

		int saveSuccessful = PlayerPrefs.GetInt ("save_successful");
		if (saveSuccessful == 0) {
			// force refresh of matches as last save was not successful (complete)
			GameState.Instance.LastTimeMatchFetchedTimestampInTicks = 0;
		}
		// Cleared right after it is read, so the next start forces a match refresh unless a full
		// SaveValues runs in between.
		PlayerPrefs.SetInt ("save_successful", 0);
		PlayerPrefs.Save ();

		// With a known device id, the stored player id goes straight into registration handling;
		// otherwise HandleOnDeviceIdFetched does this once the id arrives.
		if (!string.IsNullOrEmpty (GameState.Instance.DeviceId)) {
			HandleOnPlayerRegistered (GameState.Instance.Player.PlayerId);
		} else {
			GameState.Instance.LoadDeviceID ();
		}

		// isLoaded turns true only here, after the registration path above may already have run.
		isLoaded = true;
	}
	
	void LoadFriendsAndMatches ()
	{
		JSONObject jsonData = new JSONObject (PlayerPrefs.GetString ("friends"));
		FriendsController.Instance.ParseJSON (jsonData);
	}
	
	#region Delegates
	
	public delegate void OnSaveGameLoadedHandler ();
	
	#endregion
}
