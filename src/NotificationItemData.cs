/*
 * One row of the notification list, filled either from a match by ParseMatchData or from an
 * opponent by ParseQuickRematchData. Each fill hides all buttons and shows only the one that suits
 * the data, along with the opponent's name, avatar, rank, golden shots and both score totals. The
 * button actions then work on the stored match or opponent. Replay and challenge acceptance are
 * broadcast through static events to whatever listens.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UnityEngine.Purchasing;
using System;

public class NotificationItemData : MonoBehaviour {

	/// <summary>
	/// Raised with the row's match and true for isFromNotificationScreen; nothing is raised when no
	/// handler is attached.
	/// </summary>
	public delegate void OnAcceptChallengeHandler(MultiplayerMatch match, bool isFromNotificationScreen);
	public static event OnAcceptChallengeHandler OnAcceptChallenge;


	public delegate void OnStartReplayHandler(MultiplayerMatch match);
	public static event OnStartReplayHandler OnStartReplay;


	[SerializeField]
	private Text otherPlayerNameText;

	[SerializeField]
	private Text otherPlayerLevelText;

	[SerializeField]
	private Text otherPlayerPerfectShotsText;

	[SerializeField]
	private Image otherPlayerAvatarImage;

	[SerializeField]
	private Image otherPlayerAvatarBkgImage;

	[SerializeField]
	private GameObject challengedButton;

	[SerializeField]
	private GameObject resultButton;

	[SerializeField]
	private GameObject rematchButton;

	[SerializeField]
	private GameObject acceptChallengeButton;

	[SerializeField]
	private Text playerResultText;

	[SerializeField]
	private Text otherPlayerResultText;

	[SerializeField]
	private Image scoreImage;

	[SerializeField]
	private Color winColor;

	[SerializeField]
	private Color lossColor;

	[SerializeField]
	private Color lossImageAndLevelColor;

	/// <summary>
	/// Set by ParseMatchData and read by the replay, result and accept actions.
	/// </summary>
	private MultiplayerMatch currentMatch;

	/// <summary>
	/// Set only by ParseQuickRematchData; ActionRematch challenges this player.
	/// </summary>
	private PlayerPackage currentFoe;

	/// <summary>
	/// Loads the match's level, variance and difficulty before opening the replay screen, then
	/// tells OnStartReplay listeners which match to replay.
	/// </summary>
	public void ActionSeeReplay() {
		LevelController.Instance.LoadLevel (currentMatch.Level, currentMatch.Variance, currentMatch.CurrentDifficultLevel);
		GuiController.Instance.OpenReplayScreen ();

		if (OnStartReplay != null) {
			OnStartReplay (currentMatch);
		}
	}

	public void ActionSeeResult() {
		AnalyticsController.Instance.LogEvent ("NotificationScreenAction", "Action", "SeeResult");

		// The replay starts before FriendsController marks the match as seen.
		ActionSeeReplay ();

		FriendsController.Instance.MarkMatchResultAsSeen (currentMatch);
	}

	public void ActionAcceptChallenge() {
		AnalyticsController.Instance.LogEvent ("NotificationScreenAction", "Action", "AcceptChallenge");

		// Without enough energy, the game breaker screen opens instead and OnAcceptChallenge is
		// not raised.
		if (!EnergyController.Instance.HasEnoughEnergy ()) {
			GuiController.Instance.OpenGameBreakerScreen ();
			return;
		}

		if (OnAcceptChallenge != null) {
			OnAcceptChallenge (currentMatch, true);
		}


	}

	public void ActionRematch() {
		AnalyticsController.Instance.LogEvent ("NotificationScreenAction", "Action", "PlayMatch");
		MultiplayerMatchController.Instance.StartChallenge (currentFoe);
	}


	public void ParseMatchData(MultiplayerMatch match) {
		currentMatch = match;

		// All four buttons are hidden first so a reused row shows only the one chosen below, or
		// none for a status other than Pending or Finished.
		challengedButton.SetActive (false);
		resultButton.SetActive (false);
		rematchButton.SetActive (false);
		acceptChallengeButton.SetActive (false);

		if (match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Pending) {

			int playerScore = 0;
			int otherPlayerScore = 0;
			// Here the opponent created this pending match, so it is a challenge to accept. The
			// else branch is a challenge the player sent and shows the challenged button.
			if (match.MatchData.PlayerCreated.PlayerId != GameState.Instance.Player.PlayerId) {

				otherPlayerNameText.text = match.MatchData.PlayerCreated.PlayerName;
				// Coroutines cannot start on an inactive object, so while the row is inactive the
				// avatar download is skipped and the previous image stays.
				if (gameObject.activeInHierarchy) {
					StartCoroutine(Helpers.LoadImage (otherPlayerAvatarImage, match.MatchData.PlayerCreated.PlayerAvatarUrl));
				}
				otherPlayerPerfectShotsText.text = match.MatchData.PlayerCreated.GoldenShotsCount.ToString ("D");
				// The level shown is the rank GetRankForScore derives from the opponent's score,
				// formatted as a plain integer.
				otherPlayerLevelText.text =  GameState.Instance.GetRankForScore (match.MatchData.PlayerCreated.PlayerScore).ToString ("D");

				acceptChallengeButton.SetActive (true);

				// GetScore fills both totals through ref from their starting value of 0, given the
				// opponent's package.
				FriendsController.Instance.GetScore (ref playerScore, ref otherPlayerScore, match.MatchData.PlayerCreated);
			} else {
				otherPlayerNameText.text = match.MatchData.PlayerJoined.PlayerName;
				if (gameObject.activeInHierarchy) {
					StartCoroutine(Helpers.LoadImage (otherPlayerAvatarImage, match.MatchData.PlayerJoined.PlayerAvatarUrl));
				}
				otherPlayerLevelText.text =  GameState.Instance.GetRankForScore (match.MatchData.PlayerJoined.PlayerScore).ToString ("D");
				otherPlayerPerfectShotsText.text = match.MatchData.PlayerJoined.GoldenShotsCount.ToString ("D");
				challengedButton.SetActive (true);

				FriendsController.Instance.GetScore (ref playerScore, ref otherPlayerScore, match.MatchData.PlayerJoined);
			}

			playerResultText.text = playerScore.ToString ();
			otherPlayerResultText.text = otherPlayerScore.ToString ();

			// Only a strict lead gets the win colour; a tie such as 2 to 2 paints the image and
			// both numbers in the loss colour.
			if (playerScore > otherPlayerScore) {
				scoreImage.color = winColor;
				playerResultText.color = winColor;
				otherPlayerResultText.color = lossColor;
			} else if (playerScore < otherPlayerScore) {
				scoreImage.color = lossColor;
				playerResultText.color = lossColor;
				otherPlayerResultText.color = winColor;
			} else {
				scoreImage.color = lossColor;
				playerResultText.color = lossColor;
				otherPlayerResultText.color = lossColor;				
			}
		}
		if (match.CurrentMatchStatus == MultiplayerMatch.MatchStatus.Finished) {
			resultButton.SetActive (true);



			// For finished matches, the opponent shown is always PlayerJoined.
			otherPlayerNameText.text = match.MatchData.PlayerJoined.PlayerName;
			if (gameObject.activeInHierarchy) {
				StartCoroutine(Helpers.LoadImage (otherPlayerAvatarImage, match.MatchData.PlayerJoined.PlayerAvatarUrl));
			}
			otherPlayerLevelText.text =  GameState.Instance.GetRankForScore (match.MatchData.PlayerJoined.PlayerScore).ToString ("D");
			otherPlayerPerfectShotsText.text = match.MatchData.PlayerJoined.GoldenShotsCount.ToString ("D");

			int playerScore = 0;
			int otherPlayerScore = 0;

			FriendsController.Instance.GetScore (ref playerScore, ref otherPlayerScore, match.MatchData.PlayerJoined);

			playerResultText.text = playerScore.ToString ();
			otherPlayerResultText.text = otherPlayerScore.ToString ();

			if (playerScore > otherPlayerScore) {
				scoreImage.color = winColor;
				playerResultText.color = winColor;
				otherPlayerResultText.color = lossColor;
			} else if (playerScore < otherPlayerScore) {
				scoreImage.color = lossColor;
				playerResultText.color = lossColor;
				otherPlayerResultText.color = winColor;
			} else {
				scoreImage.color = lossColor;
				playerResultText.color = lossColor;
				otherPlayerResultText.color = lossColor;
			}
		}
	}

	public void ParseQuickRematchData(PlayerPackage foe) {
		currentFoe = foe;

		challengedButton.SetActive (false);
		resultButton.SetActive (false);
		acceptChallengeButton.SetActive (false);
		rematchButton.SetActive (false);

		// An opponent already challenged in this session gets the challenged button; any other
		// gets the rematch button.
		if (foe.IsChallengedInSession) {
			challengedButton.SetActive (true);
		} else {
			rematchButton.SetActive (true);
		}

		otherPlayerNameText.text = foe.PlayerName;
		if (gameObject.activeInHierarchy) {
			StartCoroutine(Helpers.LoadImage (otherPlayerAvatarImage, foe.PlayerAvatarUrl));
		}
		otherPlayerLevelText.text =  GameState.Instance.GetRankForScore (foe.PlayerScore).ToString ("D");
		otherPlayerPerfectShotsText.text = foe.GoldenShotsCount.ToString ("D");

		int playerScore = 0;
		int otherPlayerScore = 0;

		// The same score and colour rules as in ParseMatchData apply, with this opponent's package
		// passed to GetScore.
		FriendsController.Instance.GetScore (ref playerScore, ref otherPlayerScore, foe);

		playerResultText.text = playerScore.ToString ();
		otherPlayerResultText.text = otherPlayerScore.ToString ();

		if (playerScore > otherPlayerScore) {
			scoreImage.color = winColor;
			playerResultText.color = winColor;
			otherPlayerResultText.color = lossColor;
		} else if (playerScore < otherPlayerScore) {
			scoreImage.color = lossColor;
			playerResultText.color = lossColor;
			otherPlayerResultText.color = winColor;
		} else {
			scoreImage.color = lossColor;
			playerResultText.color = lossColor;
			otherPlayerResultText.color = lossColor;
		}

	}
}
