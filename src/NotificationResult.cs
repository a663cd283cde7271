/*
 * Shows a head-to-head result by sliding the left and right player panels from their starting
 * spots to x=0, one after the other, and then popping a vs label. SetMatchData fills both sides
 * and starts the animation. Enabling or disabling the component stops it and restores the starting
 * layout. iTween drives the slides through SetLeftPosition and SetRightPosition.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;

public class NotificationResult : MonoBehaviour {

	[SerializeField]
	private RectTransform leftPlayerResult;

	[SerializeField]
	private RectTransform rightPlayerResult;

	[SerializeField]
	private RectTransform vsRectTransform;

	[SerializeField]
	private Text leftPlayerTriesText;

	[SerializeField]
	private Text leftPlayerTimeText;

	[SerializeField]
	private Image rightPlayerImage;

	[SerializeField]
	private Text rightPlayerNameText;

	[SerializeField]
	private Text rightPlayerLevelText;

	[SerializeField]
	private Text rightPlayerTriesText;

	[SerializeField]
	private Text rightPlayerTimeText;


	[SerializeField]
	private float animationTime = 0.5f;


	/// <summary>
	/// Captured in Awake before any tween runs, these are the spots ResetPosition returns the
	/// panels to; the Vector2 anchoredPosition widens to Vector3 here.
	/// </summary>
	private Vector3 startPositionLeft;
	private Vector3 startPositionRight;

	private Vector3 currentRightPosition;
	private Vector3 currentLeftPosition;

	void Awake() {
		startPositionLeft = leftPlayerResult.anchoredPosition;
		startPositionRight = rightPlayerResult.anchoredPosition;
	}

	void OnEnable() {
		// Resetting on both enable and disable means a panel reopened mid-animation starts from
		// its starting spots with the vs label hidden.
		ResetPosition ();
	}

	void OnDisable() {
		ResetPosition ();
	}

	private void ResetPosition() {
		StopCoroutine ("AnimateIn");

		vsRectTransform.gameObject.SetActive (false);

		iTween.Stop (leftPlayerResult.gameObject);
		leftPlayerResult.anchoredPosition = startPositionLeft;

		iTween.Stop (rightPlayerResult.gameObject);
		rightPlayerResult.anchoredPosition = startPositionRight;
	}

	[ContextMenu("Test Animation")]
	private void TestAnimation() {
		ResetPosition ();
		StartCoroutine ("AnimateIn");
	}


	public void SetMatchData(MultiplayerMatch match) {
		// The left side shows PlayerJoined's tries and time. The right side shows PlayerCreated's
		// avatar, name, level, tries and time. Times get two decimals, so 12.5 becomes "12.50s".
		leftPlayerTriesText.text = match.MatchData.PlayerJoinedTries.Count.ToString ();
		leftPlayerTimeText.text = match.MatchData.PlayerJoinedTime.ToString ("F2") + "s";

		StartCoroutine( Helpers.LoadImage (rightPlayerImage, match.MatchData.PlayerCreated.PlayerAvatarUrl));

		rightPlayerNameText.text = match.MatchData.PlayerCreated.PlayerName;
		// The label is looked up with a key built from the level number, so level 3 uses
		// "PlayerLevel.3".
		rightPlayerLevelText.text = I2.Loc.ScriptLocalization.Get ("PlayerLevel." + (int)match.MatchData.PlayerCreated.PlayerLevel);

		rightPlayerTriesText.text = match.MatchData.PlayerCreatedTries.Count.ToString ();
		rightPlayerTimeText.text = match.MatchData.PlayerCreatedTime.ToString ("F2") + "s";

		// It is started by name so that ResetPosition's StopCoroutine("AnimateIn") can stop it.
		StartCoroutine("AnimateIn");
	}

	IEnumerator AnimateIn() {

		yield return new WaitForEndOfFrame ();

		// The left panel slides over animationTime, then the right one, then vs appears with a 0.3
		// s punch. With the default 0.5 this takes about 1.5 s plus one frame.
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", leftPlayerResult.anchoredPosition.x,
			"to", 0f,
			"time", animationTime,
			"onupdate", "SetLeftPosition",
			"onupdatetarget", gameObject
		));
		yield return new WaitForSeconds (animationTime);

		iTween.ValueTo(gameObject, iTween.Hash(
			"from", rightPlayerResult.anchoredPosition.x,
			"to", 0f,
			"time", animationTime,
			"onupdate", "SetRightPosition",
			"onupdatetarget", gameObject
		));
		yield return new WaitForSeconds (animationTime);

		vsRectTransform.gameObject.SetActive (true);

		iTween.PunchScale (vsRectTransform.gameObject, new Vector3(1.2f, 1.2f, 1.2f), 0.3f);

		yield return new WaitForSeconds (animationTime);
	}

	private void SetLeftPosition(float xPos) {
		currentLeftPosition = leftPlayerResult.anchoredPosition;
		currentLeftPosition.x = xPos;
		leftPlayerResult.anchoredPosition = currentLeftPosition;
	}

	private void SetRightPosition(float xPos) {
		currentRightPosition = rightPlayerResult.anchoredPosition;
		currentRightPosition.x = xPos;
		rightPlayerResult.anchoredPosition = currentRightPosition;
	}
}
