/*
 * Slide-in prompt for Facebook login, shown only when a player exists. Enabling resets state,
 * subscribes to screen changes and Facebook init, and starts AnimateIn. After short waits,
 * AnimateIn moves the panel from offscreen x -300 to x -10. Leaving the main menu, finishing
 * Facebook init or tapping login runs AnimateOut. AnimateOut stops the slide-in, snaps the panel
 * offscreen and deactivates the object. Two flags keep each animation from starting again while it
 * runs.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The component for the FacebookLoginPopup.
/// </summary>
public class FacebookLoginPopup : MonoBehaviour
{
	private RectTransform rectTransform;
	private bool isAnimateIn;
	private bool isAnimateOut;
	/// <summary>
	/// Seconds used by the slide-in tween and by the wait that follows it.
	/// </summary>
	private float animationTime = 0.4f;
	private float waitingTime = 3.0f;

	public void ActionOnFacebookLoginClicked()
	{
		// Does nothing offline; otherwise it closes the popup before starting the login.
		if (!GuiController.Instance.IsInternetReachable()) {
			return;
		}

		CancelInvoke("StartAnimateOut");
		StartAnimateOut();
		FacebookController.Instance.Login();
	}

	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	private void OnEnable()
	{
		if (GameState.Instance.Player == null) {
			gameObject.SetActive(false);
			return;
		}
		// Clears leftovers from an earlier showing: coroutines, pending invokes, tweens and both
		// flags, so AnimateIn is not skipped.
		StopAllCoroutines();
		CancelInvoke("StartAnimateOut");
		iTween.Stop(gameObject);
		this.isAnimateIn = false;
		this.isAnimateOut = false;
		GameState.OnGameScreenChanged += HandleOnGameScreenChanged;

		FacebookController.OnFacebookInitCompleted += HandleOnFacebookInitCompleted;
		// Started by name so that StopCoroutine("AnimateIn") in the out path can stop it.
		StartCoroutine("AnimateIn");
	}

	private void OnDisable()
	{
		GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
		FacebookController.OnFacebookInitCompleted -= HandleOnFacebookInitCompleted;
	}

	private void HandleOnFacebookInitCompleted()
	{
		StartAnimateOut();
	}

	private void HandleOnGameScreenChanged(GameState.GameScreen gameScreen)
	{
		if (gameScreen != GameState.GameScreen.MainMenu) {
			StartAnimateOut();
		}
	}

	private IEnumerator AnimateIn()
	{
		if (isAnimateIn) {
			yield break;
		}
		isAnimateIn = true;
		isAnimateOut = false;
		iTween.Stop(gameObject);
		yield return new WaitForSeconds(0.5f);
		HidePanel();
		yield return new WaitForSeconds(0.4f);
		// Tweens x from its current value to -10, and iTween calls SetPosition by name on each
		// update.
		iTween.ValueTo(gameObject, iTween.Hash("from", rectTransform.anchoredPosition.x, "to", -10.0f, "time", animationTime, "onupdate", "SetPosition", "onupdatetarget", gameObject));
		yield return new WaitForSeconds(animationTime);
		iTween.Stop(gameObject);
		yield return new WaitForSeconds(0.1f);
		// After stopping the tween, snaps to exactly -10 so the panel rests at its final place.
		SetPosition(-10.0f);
	}

	private void StartAnimateOut()
	{
		StopCoroutine("AnimateIn");
		StartCoroutine(AnimateOut());
	}

	private IEnumerator AnimateOut()
	{
		if (isAnimateOut) {
			yield break;
		}
		isAnimateIn = false;
		isAnimateOut = true;
		StopCoroutine("AnimateIn");
		iTween.Stop(gameObject);
		yield return new WaitForSeconds(0.01f);
		isAnimateOut = false;
		// Puts the panel back offscreen before deactivating, so the next AnimateIn starts from x
		// -300.
		HidePanel();
		gameObject.SetActive(false);
	}

	private void SetPosition(float xPos)
	{
		var pos = rectTransform.anchoredPosition;
		pos.x = xPos;
		rectTransform.anchoredPosition = pos;
	}

	private void HidePanel()
	{
		SetPosition(-300.0f);
	}
}
