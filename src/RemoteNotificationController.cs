/*
 * Builds localized push notification texts for match start, finish and cancel, and sorts the
 * opponent into Facebook friend, known user or unknown user for analytics. It also turns push
 * registration on or off. Activation registers the device with Google Cloud Messaging, and only
 * the success callback hands the registration id to the server; deactivation goes straight to the
 * server. On resume, the last delivered cloud message is loaded and, if there is one, counted as
 * an app open from a notification. A player-not-found report followed by a fresh registration runs
 * activation again when local notifications are enabled.
 */
using System;
using UnityEngine;
using com.adjust.sdk;

public class RemoteNotificationController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the component that awoke most recently is the one reachable here.
	/// </summary>
	public static RemoteNotificationController Instance;
	/// <summary>
	/// Set by the server's player-not-found event and cleared when HandleOnPlayerRegistered uses it
	/// to run Activate again.
	/// </summary>
	private bool isPlayerNotFound;

	/// <summary>
	/// Loads the cancel texts and puts the local player's name in place of [me]. For a Facebook
	/// user (id not "-1") it scans the friend list until it finds a matching id.
	/// </summary>
	public void SendCancelPush (PlayerPackage otherPlayer)
	{
		string notificationTitle = I2.Loc.ScriptLocalization.Get ("Push.CancelMatch.Friend.Title");
		string notificationDescription = I2.Loc.ScriptLocalization.Get ("Push.CancelMatch.Friend.Description");
		notificationDescription = notificationDescription.Replace ("[me]", GameState.Instance.Player.PlayerName);
		if (otherPlayer.FacebookUserId != "-1") {
			foreach (PlayerPackage player in FriendsController.Instance.Friends) {
				if (otherPlayer.FacebookUserId.Equals (player.FacebookUserId)) {
					break;
				}
			}
		}
	}

	/// <summary>
	/// Works on the player who joined the match. The opponent falls into exactly one group:
	/// Facebook friend when a non-"-1" id matches an entry in Friends, otherwise known user when
	/// knownTimes + unknownTimes is above 1, otherwise unknown user. Each group logs a detailed
	/// event plus a StartRoundAllUsers event with the group name.
	/// </summary>
	public void SendStartMatchPush (MultiplayerMatch match)
	{
		PlayerPackage otherPlayer = match.MatchData.PlayerJoined;
		int levelNumber = match.Level;
		int variance = match.Variance;
		LevelController.LevelDifficulty levelDifficulty = match.CurrentDifficultLevel;
		string notificationTitle = I2.Loc.ScriptLocalization.Get ("Push.Invite.Friend.Title");
		string notificationDescription = I2.Loc.ScriptLocalization.Get ("Push.Invite.Friend.Description");
		notificationDescription = notificationDescription.Replace ("[difficulty]", I2.Loc.ScriptLocalization.Get ("Level." + levelDifficulty));
		notificationDescription = notificationDescription.Replace ("[me]", GameState.Instance.Player.PlayerName);

		bool isFBfriend = false;
		int knownTimes = 0;
		int unknownTimes = 0;

		Level level = LevelController.Instance.GetLevelAtPos (levelNumber, levelDifficulty);
		// D3 pads the level number to three digits, so level 7 with variance 2 gives
		// "Level_007_2".
		string levelName = "Level_" + level.LevelNumber.ToString ("D3") + "_" + variance;

		// GetScore fills both counters through ref, and their sum decides between known and
		// unknown below.
		FriendsController.Instance.GetScore (ref knownTimes, ref unknownTimes, otherPlayer);
		
		if (otherPlayer.FacebookUserId != "-1") {
			foreach (PlayerPackage player in FriendsController.Instance.Friends) {
				if (otherPlayer.FacebookUserId.Equals (player.FacebookUserId)) {
					isFBfriend = true;
					if (otherPlayer.IsInvited) {
					}
					break;
				}
			}

			if (isFBfriend) {
				AnalyticsController.Instance.LogEvent ("StartRoundWithFriend", "LevelName", levelName, "LevelDifficulty", levelDifficulty.ToString ());
				AnalyticsController.Instance.LogEvent ("StartRoundAllUsers", "UserGroup", "Friend", true);
			}
		}

		if (!isFBfriend) {
			if (knownTimes + unknownTimes > 1) {
				// For an invited opponent who is not a friend, the invite texts switch to the
				// Facebook or the non-Facebook variant, depending on whether the id is "-1".
				if (otherPlayer.IsInvited) {
					if (otherPlayer.FacebookUserId == "-1") {
						notificationTitle = I2.Loc.ScriptLocalization.Get ("Push.Invite.NotFacebookUser.Title");
						notificationDescription = I2.Loc.ScriptLocalization.Get ("Push.Invite.NotFacebookUser.Description");
						notificationDescription = notificationDescription.Replace ("[difficulty]", I2.Loc.ScriptLocalization.Get ("Level." + levelDifficulty));
					} else {
						notificationTitle = I2.Loc.ScriptLocalization.Get ("Push.Invite.FacebookUser.Title");
						notificationDescription = I2.Loc.ScriptLocalization.Get ("Push.Invite.FacebookUser.Description");
						notificationDescription = notificationDescription.Replace ("[difficulty]", I2.Loc.ScriptLocalization.Get ("Level." + levelDifficulty));
						notificationDescription = notificationDescription.Replace ("[me]", GameState.Instance.Player.PlayerName);
					}
				}

				AnalyticsController.Instance.LogEvent ("StartRoundWithKnownUser", "LevelName", levelName, "LevelDifficulty", levelDifficulty.ToString ());
				AnalyticsController.Instance.LogEvent ("StartRoundAllUsers", "UserGroup", "KnownUser", true);
			}

			// A sum of 0 or 1 counts as unknown. For example, knownTimes 1 and unknownTimes 1 give
			// 2, which the branch above already logged as known.
			if (knownTimes + unknownTimes <= 1) {
				AnalyticsController.Instance.LogEvent ("StartRoundWithUnknownUser", "LevelName", levelName, "LevelDifficulty", levelDifficulty.ToString ());
				AnalyticsController.Instance.LogEvent ("StartRoundAllUsers", "UserGroup", "UnknownUser", true);
			}
		}
	}

	/// <summary>
	/// Follows the same grouping as SendStartMatchPush for the player who created the match,
	/// logging FinishRound events. The invited check here reads the joining player's IsInvited
	/// flag, not otherPlayer's.
	/// </summary>
	public void SendFinishMatchPush (MultiplayerMatch match)
	{
		PlayerPackage otherPlayer = match.MatchData.PlayerCreated;
		int levelNumber = match.Level;
		int variance = match.Variance;
		LevelController.LevelDifficulty levelDifficulty = match.CurrentDifficultLevel;
		string notificationTitle = I2.Loc.ScriptLocalization.Get ("Push.Result.Friend.Title");
		string notificationDescription = I2.Loc.ScriptLocalization.Get ("Push.Result.Friend.Description");
		notificationDescription = notificationDescription.Replace ("[me]", GameState.Instance.Player.PlayerName);

		bool isFBfriend = false;
		int knownTimes = 0;
		int unknownTimes = 0;

		Level level = LevelController.Instance.GetLevelAtPos (levelNumber, levelDifficulty);
		string levelName = "Level_" + level.LevelNumber.ToString ("D3") + "_" + variance;
		
		FriendsController.Instance.GetScore (ref knownTimes, ref unknownTimes, otherPlayer);
		
		if (otherPlayer.FacebookUserId != "-1") {
			foreach (PlayerPackage player in FriendsController.Instance.Friends) {
				if (otherPlayer.FacebookUserId.Equals (player.FacebookUserId)) {
					isFBfriend = true;
					if (match.MatchData.PlayerJoined.IsInvited) {
					}
					break;
				}
			}

			if (isFBfriend) {
				AnalyticsController.Instance.LogEvent ("FinishRoundWithFriend", "LevelName", levelName, "LevelDifficulty", levelDifficulty.ToString ());
				AnalyticsController.Instance.LogEvent ("FinishRoundAllUsers", "UserGroup", "Friend", true);
			}
		}

		if (!isFBfriend) {
			if (knownTimes + unknownTimes > 1) {
				if (match.MatchData.PlayerJoined.IsInvited) {
					if (otherPlayer.FacebookUserId == "-1") {
						notificationTitle = I2.Loc.ScriptLocalization.Get ("Push.Result.NotFacebookUser.Title");
						notificationDescription = I2.Loc.ScriptLocalization.Get ("Push.Result.NotFacebookUser.Description");
					} else {
						notificationTitle = I2.Loc.ScriptLocalization.Get ("Push.Result.FacebookUser.Title");
						notificationDescription = I2.Loc.ScriptLocalization.Get ("Push.Result.FacebookUser.Description");
						notificationDescription = notificationDescription.Replace ("[me]", GameState.Instance.Player.PlayerName);
					}
				}

				AnalyticsController.Instance.LogEvent ("FinishRoundWithKnownUser", "LevelName", levelName, "LevelDifficulty", levelDifficulty.ToString ());
				AnalyticsController.Instance.LogEvent ("FinishRoundAllUsers", "UserGroup", "KnownUser", true);
			}
			if (knownTimes + unknownTimes <= 1) {
				AnalyticsController.Instance.LogEvent ("FinishRoundWithUnknownUser", "LevelName", levelName, "LevelDifficulty", levelDifficulty.ToString ());
				AnalyticsController.Instance.LogEvent ("FinishRoundAllUsers", "UserGroup", "UnknownUser", true);
			}
		}
	}	

	/// <summary>
	/// True runs Activate and false runs Deactivate, and the choice is logged as Yes or No.
	/// </summary>
	public void ChangedNotificationSettings (bool isNotificationActive)
	{
		if (isNotificationActive) {
			Activate ();

			AnalyticsController.Instance.LogEvent ("Notifications", "Activate", "Yes", true);
		} else {
			Deactivate ();

			AnalyticsController.Instance.LogEvent ("Notifications", "Activate", "No", true);
		}
	}
		
	void Awake ()
	{
		Instance = this;
	}

	/// <summary>
	/// The static events hold a reference to these handlers, so the matching removals in OnDisable
	/// stop calls while the component is disabled.
	/// </summary>
	void OnEnable ()
	{
		ServerCommunicationController.OnPlayerNotFound += HandleOnPlayerNotFound;
		ServerCommunicationController.OnPlayerRegistered += HandleOnPlayerRegistered;
	}

	void OnDisable ()
	{
		ServerCommunicationController.OnPlayerNotFound -= HandleOnPlayerNotFound;
		ServerCommunicationController.OnPlayerRegistered -= HandleOnPlayerRegistered;
	}

	void OnStart ()
	{
		GoogleCloudMessageService.ActionCouldMessageLoaded += HandleOnMessageLoaded;
		SA_Singleton<GoogleCloudMessageService>.instance.LoadLastMessage ();
	}

	/// <summary>
	/// Runs only on resume (pause false). Each resume adds the handler again, and
	/// HandleOnMessageLoaded removes it on its first call.
	/// </summary>
	void OnApplicationPause (bool pause)
	{
		if (!pause) {
			// The subscription comes before the load request so the reply is not missed.
			GoogleCloudMessageService.ActionCouldMessageLoaded += HandleOnMessageLoaded;
			SA_Singleton<GoogleCloudMessageService>.instance.LoadLastMessage ();
		}
	}

	/// <summary>
	/// Subscribes before RgisterDevice so the registration result reaches
	/// HandleActionCMDRegistrationResult. Push setup then continues through InitPushNotifications.
	/// </summary>
	void Activate ()
	{
		GoogleCloudMessageService.ActionCMDRegistrationResult += HandleActionCMDRegistrationResult;
		SA_Singleton<GoogleCloudMessageService>.Instance.RgisterDevice ();
		SA_Singleton<GoogleCloudMessageService>.instance.InitPushNotifications ();
	}

	void Deactivate ()
	{
		ServerCommunicationController.Instance.DeactivatePush ();
	}

	/// <summary>
	/// Sends the registration id to the server only on success. It unsubscribes either way, so each
	/// Activate handles a single result.
	/// </summary>
	void HandleActionCMDRegistrationResult (GP_GCM_RegistrationResult result)
	{
		if (result.isSuccess) {
			ServerCommunicationController.Instance.ActivatePush (SA_Singleton<GoogleCloudMessageService>.instance.registrationId);
		}

		GoogleCloudMessageService.ActionCMDRegistrationResult -= HandleActionCMDRegistrationResult;
	}

	/// <summary>
	/// iOS path: sends the device token string to the server and unsubscribes after the first
	/// token.
	/// </summary>
	void OnDeviceTokenReceived (IOSNotificationDeviceToken token)
	{
		ServerCommunicationController.Instance.ActivatePush (token.tokenString);

		IOSNotificationController.OnDeviceTokenReceived -= OnDeviceTokenReceived;
	}

	/// <summary>
	/// Unsubscribes first so one load request is handled once. A non-empty message is logged to
	/// analytics and tracked as an Adjust event. The stored message info is then removed in every
	/// case, so the same message is not counted on the next resume.
	/// </summary>
	void HandleOnMessageLoaded (string lastMessage)
	{
		GoogleCloudMessageService.ActionCouldMessageLoaded -= HandleOnMessageLoaded;
		
		if (!string.IsNullOrEmpty (lastMessage)) {
			AnalyticsController.Instance.LogEvent ("OpenWithRemoteNotification");

			AdjustEvent adjustEvent = new AdjustEvent ("ADJUST_EVENT_TOKEN");
			Adjust.trackEvent (adjustEvent);
		}

		SA_Singleton<GoogleCloudMessageService>.instance.RemoveLastMessageInfo ();
	}

	void HandleOnPlayerNotFound ()
	{
		isPlayerNotFound = true;
	}

	/// <summary>
	/// Reactivates only when the player was reported missing and local notifications are enabled.
	/// Clearing the flag first limits this to one Activate per not-found report.
	/// </summary>
	void HandleOnPlayerRegistered (string playerId)
	{
		if (isPlayerNotFound && LocalNotificationController.EnableNotification) {
			isPlayerNotFound = false;
			Activate ();
		}
	}
}
