/*
 * Creates, finishes and searches multiplayer matches for the local player. Network calls go to
 * ServerCommunicationController and push messages go to RemoteNotificationController. While
 * enabled, the controller listens to GameController.OnRoundFinished, and each finished round runs
 * a coroutine with two outcomes. If the local player created the match, its tries go to the
 * invited opponent as a Pending match; otherwise the joined player's match is finished and an Open
 * match is started from that player's tries. StartChallenge and SearchOpenMatch check
 * EnergyController first and show the game breaker screen when energy is short.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerMatchController : MonoBehaviour {

	public static MultiplayerMatchController Instance;

	public MultiplayerMatch CurrentMatch;

	public MultiplayerMatchController() {
	}

	/// <summary>
	/// Starts an Open match with no invited opponent, built from the local player's tries and time,
	/// sends it to the server, then logs analytics.
	/// </summary>
	public void StartMatch(int level, int variance, LevelController.LevelDifficulty difficultLevel, List<TryPackage> ownTries, float timeNeeded) {
		var matchData = new MatchDataPackage(GameState.Instance.Player,
			                ownTries,
			                timeNeeded);
		var match = new MultiplayerMatch("-1",
			            MultiplayerMatch.MatchStatus.Open,
			            matchData,
			            level,
			            variance,
			            difficultLevel);

		DebugController.Log(matchData.GetJSON().ToString());

		ServerCommunicationController.Instance.StartMatch(match);
		Level startedLevel = LevelController.Instance.GetLevelAtPos(level, difficultLevel);
		// For LevelNumber 7 and variance 2 this gives "Level_007_2", because D3 pads the number to
		// three digits.
		string levelName = "Level_" + startedLevel.LevelNumber.ToString("D3") + "_" + variance;
		AnalyticsController.Instance.LogEvent("StartRoundWithoutInvite", "LevelName", levelName, "LevelDifficulty", difficultLevel.ToString());
		AnalyticsController.Instance.LogEvent("StartRoundAllUsers", "UserGroup", "WithoutInvite", true);
	}

	/// <summary>
	/// The opponent's tries start empty and its time is -1, and the push goes out before the server
	/// call.
	/// </summary>
	public void StartMatch(int level, int variance, LevelController.LevelDifficulty difficultLevel, List<TryPackage> ownTries, float timeNeeded, PlayerPackage inviteThisPlayer) {
		var matchData = new MatchDataPackage(GameState.Instance.Player,
			inviteThisPlayer,
			ownTries,
			new List<TryPackage>(),
			timeNeeded,
			-1f);
		var match = new MultiplayerMatch("-1",
			MultiplayerMatch.MatchStatus.Pending,
			matchData,
			level,
			variance,
			difficultLevel);

		DebugController.Log(matchData.GetJSON().ToString());

		RemoteNotificationController.Instance.SendStartMatchPush(match);
		ServerCommunicationController.Instance.StartMatch(match);
	}

	public void StartChallenge(PlayerPackage invitedPlayer) {
		if (EnergyController.Instance.HasEnoughEnergy()) {
			Level level = LevelController.Instance.GetRandomLevel();
			// The int overload of Random.Range excludes its upper bound, so variance is 1, 2 or 3.
			int variance = UnityEngine.Random.Range(1, 4);

			// Both sides start with no tries and time -1, and here the match is handed to
			// GameController.StartNewRound, not to ServerCommunicationController.
			var matchData = new MatchDataPackage(GameState.Instance.Player,
				invitedPlayer,
				new List<TryPackage>(),
				new List<TryPackage>(),
				-1f,
				-1f);
			var match = new MultiplayerMatch("-1",
				MultiplayerMatch.MatchStatus.Open,
				matchData,
				level.LevelPosition,
				variance,
				level.CurrentDifficultLevel);

			GameController.Instance.StartNewRound(match);
		} else {
			GuiController.Instance.OpenGameBreakerScreen();
		}
	}

	public void FinishMatch(MultiplayerMatch match) {
		DebugController.Log(match.MatchData.GetJSON().ToString());

		RemoteNotificationController.Instance.SendFinishMatchPush(match);
		ServerCommunicationController.Instance.FinishMatch(match, false);
	}

	/// <summary>
	/// On every path, the server call's second argument is the inverse of checkAndReduceEnergy.
	/// </summary>
	public void SearchOpenMatch(Level level, bool checkAndReduceEnergy = true) {
		if (!checkAndReduceEnergy) {
			ServerCommunicationController.Instance.SearchOpenMatch(level, true);
			return;
		}

		if (EnergyController.Instance.HasEnoughEnergy()) {
			ServerCommunicationController.Instance.SearchOpenMatch(level, false);
		} else {
			GuiController.Instance.OpenGameBreakerScreen();
		}
	}

	#region Unity Event Functions

	void Awake() {
		Instance = this;
	}

	/// <summary>
	/// The event is static, so OnDisable must remove the handler; otherwise a disabled controller
	/// keeps handling rounds and re-enabling adds a second subscription.
	/// </summary>
	void OnEnable() {
		GameController.OnRoundFinished += HandleOnRoundFinished;
	}

	void OnDisable() {
		GameController.OnRoundFinished -= HandleOnRoundFinished;
	}

	#endregion

	#region Event Handling

	void HandleOnRoundFinished(MultiplayerMatch match, bool perfect) {
		StartCoroutine(StartFinishMatchHandling(match, perfect));
	}

	IEnumerator StartFinishMatchHandling(MultiplayerMatch match, bool perfect) {
		if (match.MatchData.PlayerCreated.PlayerId == GameState.Instance.Player.PlayerId) {
			StartMatch(match.Level,
				match.Variance,
				match.CurrentDifficultLevel,
				match.MatchData.PlayerCreatedTries,
				match.MatchData.PlayerCreatedTime,
				match.MatchData.PlayerJoined);
		} else {
			// Matches whose id starts with "bot_" are neither finished nor pushed, but the joined
			// player still starts a new Open match.
			if (!match.MatchId.StartsWith("bot_")) {
				FinishMatch(match);
				// Delays the following StartMatch to the end of the frame, after FinishMatch has
				// run.
				yield return new WaitForEndOfFrame();
			}

			StartMatch(match.Level,
				match.Variance,
				match.CurrentDifficultLevel,
				match.MatchData.PlayerJoinedTries,
				match.MatchData.PlayerJoinedTime);
		}
	}

	#endregion
}
