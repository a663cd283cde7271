/*
 * Closes the profile popup through its PopupTween, both on request and whenever the game switches
 * to any screen other than the main menu.
 */
using UnityEngine;
using UnityEngine.UI;


public class ProfilePopup : MonoBehaviour
{
	private PopupTween popupTween;

	public void HidePopup()
	{
		// If no PopupTween sits on the same object, HidePopup does nothing.
		if (popupTween != null)
		{
			popupTween.AnimateOut();
		}
	}

	void Awake()
	{
		popupTween = GetComponent<PopupTween> ();
	}

	void OnEnable ()
	{
		GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
	}

	void OnDisable ()
	{
		GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
	}

	private void HandleOnGameScreenChanged (GameState.GameScreen gameScreen)
	{
		if (!gameScreen.Equals (GameState.GameScreen.MainMenu)) {
			HidePopup ();
		}
	}
}
