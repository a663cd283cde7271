/*
 * Slides a share button panel in at the side of the main menu and, when it is tapped, sends a
 * tracking link built from the player's info for shortening. OnEnable clears any running
 * animation, subscribes to screen changes and starts AnimateIn. Leaving the main menu runs
 * AnimateOut, which deactivates the object, so OnDisable drops the subscription. iTween moves the
 * panel by calling SetPosition; x=10 is the hidden spot and x=-85 is the shown spot.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class NativeSharePopup : MonoBehaviour {

	[SerializeField]
	private GameObject nativeShareButton;

	[SerializeField]
	private GameObject attentionObject;

	private RectTransform rectTransform;
	private bool isAnimateIn = false;
	private bool isAnimateOut = false;
	private float animationTime = 0.4f;
	private float waitingTime = 3f;
	/// <summary>
	/// Awake sets this to true and the first share tap sets it to false, so the attention marker
	/// stays hidden on every later enable of this instance.
	/// </summary>
	private bool showAttentionObject = false;

	public void ActionOnNativeShareClicked() {
		AnalyticsController.Instance.LogEvent ("MainMenuAction", "Action", "NativeShare");

		// When offline, the tap is only logged: no link is built, no reward is set and the marker
		// stays visible.
		if (!GuiController.Instance.IsInternetReachable()) {
			return;
		}

		if (GameState.Instance.Player != null) {
			// The label carries the player's info JSON, and the link goes to LinkShorter tagged as
			// a main menu native share; this step is skipped when there is no player.
			string url = "https://app.adjust.com/TRACKER_TOKEN?label=" + AdjustIoController.Instance.GetPlayerInfoJsonString() + "&html_redirect=1";
			LinkShorter.Instance.RequestShortUrl (url, ShareController.ShareTypeFromScreen.NativeShareMainMenu);
		}

		EnergyController.Instance.SetEnergyRecoverReward (EnergyController.EnergyRecoverType.NativeShareInvite, true);

		showAttentionObject = false;
		attentionObject.SetActive (showAttentionObject);
	}

	void Awake() {
		rectTransform = GetComponent<RectTransform>();
		showAttentionObject = true;
	}

	void OnEnable() {
		attentionObject.SetActive (showAttentionObject);

		// With no player the popup disables itself and nothing below runs.
		if (GameState.Instance.Player == null) {
			gameObject.SetActive (false);
			return;
		}
		// Clearing coroutines, the pending StartAnimateOut invoke and both tweens means a
		// re-enable starts from a known state rather than finishing an older animation.
		StopAllCoroutines ();

		CancelInvoke ("StartAnimateOut");
		iTween.Stop (gameObject);
		iTween.Stop (nativeShareButton);

		isAnimateIn = false;
		isAnimateOut = false;

		GameState.OnGameScreenChanged += HandleOnGameScreenChanged;

		// It is started by name so that StopCoroutine("AnimateIn") in StartAnimateOut and
		// AnimateOut can stop it, which a coroutine started from an IEnumerator would not allow.
		StartCoroutine ("AnimateIn");
	}

	void OnDisable() {
		GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
	}

	void HandleOnGameScreenChanged (GameState.GameScreen gameScreen)
	{
		if (gameScreen != GameState.GameScreen.MainMenu) {
			StartAnimateOut ();
		}
	}

	private IEnumerator AnimateIn() {
		if (isAnimateIn) {
			yield break;
		}
		isAnimateIn = true;
		isAnimateOut = false;

		iTween.Stop (gameObject);

		// The sequence is a 0.5 s pause, a snap to x=10, a 0.4 s pause, a 0.4 s slide to -85, a
		// 0.1 s settle and a 0.5 s punch on the button, about 1.9 s in all.
		yield return new WaitForSeconds (0.5f);

		HidePanel ();

		yield return new WaitForSeconds (0.4f);

		iTween.ValueTo(gameObject, iTween.Hash(
			"from", rectTransform.anchoredPosition.x,
			"to", -85f,
			"time", animationTime,
			"onupdate", "SetPosition",
			"onupdatetarget", gameObject
		));
		yield return new WaitForSeconds (animationTime);

		iTween.Stop (gameObject);
		yield return new WaitForSeconds (0.1f);

		// Snaps to the exact end value in case the stopped tween ended short of -85.
		SetPosition (-85f);

		iTween.PunchScale (nativeShareButton, iTween.Hash (
			"amount", new Vector3(1, 1, 1) * 1.01f,
			"time", 0.5f
		));
		yield return new WaitForSeconds (0.5f);

		iTween.Stop (nativeShareButton.gameObject);
	}

	private void StartAnimateOut() {
		StopCoroutine ("AnimateIn");
		StartCoroutine(AnimateOut());
	}

	private IEnumerator AnimateOut() {
		// The flag stops a second screen change during the short wait from starting another exit.
		if (isAnimateOut) {
			yield break;
		}
		isAnimateIn = false;
		isAnimateOut = true;
		StopCoroutine ("AnimateIn");
		iTween.Stop (gameObject);
		iTween.Stop (nativeShareButton);

		yield return new WaitForSeconds (0.01f);

		isAnimateOut = false;
		HidePanel ();
		// Deactivating triggers OnDisable, which unsubscribes from screen changes; the next
		// OnEnable subscribes again.
		gameObject.SetActive (false);
	}

	private void SetPosition(float xPos) {
		Vector2 position = rectTransform.anchoredPosition;
		position.x = xPos;
		rectTransform.anchoredPosition = position;
	}

	private void HidePanel() {
		SetPosition (10f);
		nativeShareButton.transform.localScale = Vector3.one;
	}
}
