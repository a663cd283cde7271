/*
 * Shows a badge with the number of opponents whose matches need the player's attention. Refresh
 * runs when a match list arrives while the player is logged in, and after player registration
 * succeeds or fails. On resume, it asks the server for finished matches. Event subscriptions exist
 * only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class NotificationCounter : MonoBehaviour {

	[SerializeField]
	private GameObject notificationCounter;

	[SerializeField]
	private Text notificationCounterText;

	void OnEnable() {
		ServerCommunicationController.OnMatchListReceived += HandleOnMatchListReceived;
		ServerCommunicationController.OnPlayerRegistered += HandleOnPlayerRegistered;
		ServerCommunicationController.OnPlayerRegisteredFailed += HandleOnPlayerRegisteredFailed;
	}

	void OnDisable() {
		ServerCommunicationController.OnMatchListReceived -= HandleOnMatchListReceived;
		ServerCommunicationController.OnPlayerRegistered -= HandleOnPlayerRegistered;
		ServerCommunicationController.OnPlayerRegisteredFailed -= HandleOnPlayerRegisteredFailed;
	}

	/// <summary>
	/// Runs only on resume (pause is false), and only while the player is logged in.
	/// </summary>
	void OnApplicationPause(bool pause) {
		if (pause == false) {
			if (ServerCommunicationController.Instance.IsLoggedIn) {
				ServerCommunicationController.Instance.GetFinishedMatches ();
			}
		}
	}

	void HandleOnMatchListReceived (List<MultiplayerMatch> matches)
	{
		// Login is checked here but not in the two registration handlers, which refresh whichever
		// way registration ended.
		if (ServerCommunicationController.Instance.IsLoggedIn) {
			Refresh();
		}
	}

	void HandleOnPlayerRegistered (string playerId)
	{
		Refresh();
	}

	void HandleOnPlayerRegisteredFailed ()
	{
		Refresh();
	}

	void Refresh() {
		int notificationsCount = 0;

		// The badge is hidden first, so the early return leaves it hidden and a stale count is
		// never kept on screen.
		notificationCounter.SetActive (false);

		if (MultiplayerMatchController.Instance == null || FriendsController.Instance.Matches == null) {
			return;
		}

		// Holds the player id and Facebook id of each opponent already handled. Only player ids
		// are looked up, so each opponent adds at most one; for example, two unseen finished
		// matches against the same opponent give a count of 1.
		List<string> playerIdsInQueue = new List<string> ();

		foreach (var match in FriendsController.Instance.Matches) {
			// Counted case one: the player created the match, the opponent joined, it is finished
			// and its result is unseen.
			if (match.IsMatchResultSeen == false && match.MatchData.PlayerCreated.PlayerId == GameState.Instance.Player.PlayerId && match.MatchData.PlayerJoined.PlayerId != GameState.Instance.Player.PlayerId && match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Finished && playerIdsInQueue.Contains (match.MatchData.PlayerJoined.PlayerId) == false) {

				if (FriendsController.Instance.IsFacebookFriend (match.MatchData.PlayerJoined.FacebookUserId)) {
					playerIdsInQueue.Add (match.MatchData.PlayerJoined.PlayerId);
					playerIdsInQueue.Add (match.MatchData.PlayerJoined.FacebookUserId);
				} else {
					playerIdsInQueue.Add (match.MatchData.PlayerJoined.PlayerId);
					playerIdsInQueue.Add (match.MatchData.PlayerJoined.FacebookUserId);
				}
				notificationsCount++;

			}
			// Counted case two: the opponent created a pending match the player joined, and it is
			// not yet seen.
			if (match.IsMatchResultSeen == false && match.MatchData.PlayerCreated.PlayerId != GameState.Instance.Player.PlayerId && match.MatchData.PlayerJoined.PlayerId == GameState.Instance.Player.PlayerId && match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Pending && playerIdsInQueue.Contains (match.MatchData.PlayerCreated.PlayerId) == false) {

				if (FriendsController.Instance.IsFacebookFriend (match.MatchData.PlayerCreated.FacebookUserId)) {
					playerIdsInQueue.Add (match.MatchData.PlayerCreated.PlayerId);
					playerIdsInQueue.Add (match.MatchData.PlayerCreated.FacebookUserId);
				} else {
					playerIdsInQueue.Add (match.MatchData.PlayerCreated.PlayerId);
					playerIdsInQueue.Add (match.MatchData.PlayerCreated.FacebookUserId);
				}
				notificationsCount++;

			}
			// A pending match the player created adds nothing to the count. It reserves the
			// opponent only when they are a Facebook friend or in Foes. Matches are checked in
			// list order, so this reservation stops a later case-one or case-two match against the
			// same opponent from being counted.
			if (match.IsMatchResultSeen == false && match.MatchData.PlayerCreated.PlayerId == GameState.Instance.Player.PlayerId && match.MatchData.PlayerJoined.PlayerId != GameState.Instance.Player.PlayerId && match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Pending)
			{
				if (playerIdsInQueue.Contains (match.MatchData.PlayerJoined.PlayerId) == false) {
					if (FriendsController.Instance.IsFacebookFriend (match.MatchData.PlayerJoined.FacebookUserId)) {
						playerIdsInQueue.Add (match.MatchData.PlayerJoined.PlayerId);
						playerIdsInQueue.Add (match.MatchData.PlayerJoined.FacebookUserId);
					} else {

						bool isFoe = false;
						foreach (var foe in FriendsController.Instance.Foes) {
							if (foe.PlayerId == match.MatchData.PlayerJoined.PlayerId) {
								isFoe = true;
								break;
							}
						}

						if (isFoe) {
							playerIdsInQueue.Add (match.MatchData.PlayerJoined.PlayerId);
						playerIdsInQueue.Add (match.MatchData.PlayerJoined.FacebookUserId);
						}

					}
				}
			}
		}

		// The text is updated even for 0, but the badge is shown only for a positive count.
		notificationCounterText.text = notificationsCount.ToString ();
		if (notificationsCount > 0) {
			notificationCounter.SetActive (true);
		}
	}


}
