/*
 * Confirmation popup for abandoning a game. The static OnCancelPopUp event fires when it is shown
 * and when it is answered, and the second flag is true only for yes. Yes cancels the game,
 * preloads a level and opens the main menu. Both answers animate out and deactivate the popup.
 */
using UnityEngine;

/// <summary>
/// This class represent the pop to cancel a game.
/// </summary>
public class CancelGamePopup : MonoBehaviour
{
	// The callback delegate for this class.
	public delegate void OnCancelPopUpHandler(bool isShown, bool yesButtonPressed);
	/// <summary>
	/// Static, so subscribers hear every instance. The null checks skip raising it when nobody
	/// listens.
	/// </summary>
	public static event OnCancelPopUpHandler OnCancelPopUp;

	private PopupTween popupTween;

	private void Awake()
	{
		popupTween = GetComponent<PopupTween>();
	}

	private void OnEnable()
	{
		if (OnCancelPopUp != null) {
			OnCancelPopUp(true, false);
		}
	}

	public void ActionOnCancelGameYesClick()
	{
		popupTween.AnimateOut();
		if (OnCancelPopUp != null) {
			OnCancelPopUp(false, true);
		}
		GameController.Instance.CancelGame();
		LevelController.Instance.PreLoadLevel();
		GuiController.Instance.OpenMainMenuScreen();
		gameObject.SetActive(false);
	}

	public void ActionOnCancelGameNoClick()
	{
		popupTween.AnimateOut();
		if (OnCancelPopUp != null) {
			OnCancelPopUp(false, false);
		}
		gameObject.SetActive(false);
	}
}
