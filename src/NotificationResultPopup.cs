/*
 * Fills a match result popup comparing the local player with an opponent. Init sets the opponent's
 * name, level and avatar, colours both balls, and places tries and times so the player's own
 * numbers land in the player fields. It then decides the winner and passes the auto-hide flag to
 * PopupTween. HidePopup runs PopupTween's exit animation.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class NotificationResultPopup : MonoBehaviour {

	[SerializeField]
	private Text otherPlayerNameText;

	[SerializeField]
	private Text otherPlayerLevelText;

	[SerializeField]
	private Image otherPlayerImage;

	[SerializeField]
	private Image otherPlayerBallImage;

	[SerializeField]
	private Text playerTriesText;

	[SerializeField]
	private Text otherPlayerTriesText;

	[SerializeField]
	private Text playerTimeText;

	[SerializeField]
	private Text otherPlayerTimeText;

	[SerializeField]
	private Text playerWinStateText;

	[SerializeField]
	private Text otherPlayerWinStateText;

	[SerializeField]
	private Image playerBallImage;

	private PopupTween popupTween;


	void Awake() {
		popupTween = GetComponent<PopupTween>();
	}

	public void Init(PlayerPackage playerPackage, MultiplayerMatch match, bool hidePopupAutomatically) {
		otherPlayerNameText.text = playerPackage.PlayerName;
		otherPlayerLevelText.text = I2.Loc.ScriptLocalization.Get ("PlayerLevel." + (int)playerPackage.PlayerLevel);
		// The default avatar is set first so it shows until LoadImage replaces it with the
		// downloaded one.
		otherPlayerImage.sprite = Resources.Load<Sprite>("Bots/iconAvatarDefault");
		StartCoroutine( Helpers.LoadImage (otherPlayerImage, playerPackage.PlayerAvatarUrl));

		// The player's ball uses the colour before the current index and wraps to the last one.
		// With index 0 and five colours, the player gets colour 4 and the opponent colour 0; with
		// index 2, they get 1 and 2.
		playerBallImage.color = BallController.Instance.BallColors [BallController.Instance.BallColorIndex - 1 < 0 ? BallController.Instance.BallColors.Length - 1 : BallController.Instance.BallColorIndex - 1];
		otherPlayerBallImage.color = BallController.Instance.BallColors [BallController.Instance.BallColorIndex];

		// Created and joined fields are swapped according to which side the local player was on.
		if (GameState.Instance.Player.PlayerId == match.MatchData.PlayerCreated.PlayerId) {

			playerTriesText.text = match.MatchData.PlayerCreatedTries.Count.ToString ();
			playerTimeText.text = match.MatchData.PlayerCreatedTime.ToString ("F2") + "s";

			otherPlayerTriesText.text = match.MatchData.PlayerJoinedTries.Count.ToString ();
			otherPlayerTimeText.text = match.MatchData.PlayerJoinedTime.ToString ("F2") + "s";

			// Fewer tries wins. On equal tries, only a strictly lower time wins, so an exact tie
			// counts as a loss for the player. For example, 3 tries against 5 wins, while 4 tries
			// each at 12.30s loses.
			if (match.MatchData.PlayerCreatedTries.Count < match.MatchData.PlayerJoinedTries.Count) {
				SetWinStates (true);
			} else if (match.MatchData.PlayerCreatedTries.Count > match.MatchData.PlayerJoinedTries.Count) {
				SetWinStates (false);
			} else {
				if (match.MatchData.PlayerCreatedTime < match.MatchData.PlayerJoinedTime) {
					SetWinStates (true);
				} else {
					SetWinStates (false);
				}
			}

		} else {

			playerTriesText.text = match.MatchData.PlayerJoinedTries.Count.ToString ();
			playerTimeText.text = match.MatchData.PlayerJoinedTime.ToString ("F2") + "s";

			otherPlayerTriesText.text = match.MatchData.PlayerCreatedTries.Count.ToString ();
			otherPlayerTimeText.text = match.MatchData.PlayerCreatedTime.ToString ("F2") + "s";

			if (match.MatchData.PlayerJoinedTries.Count < match.MatchData.PlayerCreatedTries.Count) {
				SetWinStates (true);
			} else if (match.MatchData.PlayerJoinedTries.Count > match.MatchData.PlayerCreatedTries.Count) {
				SetWinStates (false);
			} else {
				if (match.MatchData.PlayerJoinedTime < match.MatchData.PlayerCreatedTime) {
					SetWinStates (true);
				} else {
					SetWinStates (false);
				}
			}

		}

		// The auto-hide flag reaches PopupTween only after every field is filled.
		popupTween.SetHidePopup (hidePopupAutomatically);
	}

	/// <summary>
	/// True gives the local player's text "Result.Winner" and the opponent's "Result.Loser"; false
	/// swaps them.
	/// </summary>
	private void SetWinStates(bool leftSideIsWinner) {
		if (leftSideIsWinner) {
			playerWinStateText.text = I2.Loc.ScriptLocalization.Get ("Result.Winner");
			otherPlayerWinStateText.text = I2.Loc.ScriptLocalization.Get ("Result.Loser");
		} else {
			playerWinStateText.text = I2.Loc.ScriptLocalization.Get ("Result.Loser");
			otherPlayerWinStateText.text = I2.Loc.ScriptLocalization.Get ("Result.Winner");
		}
	}

	public void HidePopup() {
		// AnimateOut runs only while the tween's object is active, so calling this on a closed
		// popup does nothing.
		if (popupTween != null && popupTween.gameObject.activeInHierarchy) {
			popupTween.AnimateOut ();
		}
	}
}
