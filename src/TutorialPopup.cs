using UnityEngine;

/// <summary>
/// Popup with the hint for one tutorial step; it hides itself after the given time.
/// </summary>
public class TutorialPopup : MonoBehaviour
{
	/// <summary>
	/// One hint object per TutorialController.TutorialStep, in the order of the enum.
	/// </summary>
	[SerializeField]
	private GameObject[] stepHints;

	private PopupTween popupTween;

	void Awake()
	{
		popupTween = GetComponent<PopupTween>();
	}

	public void Init(TutorialController.TutorialStep tutorialStep, float timeTillHideAutomatically)
	{
		for (int i = 0; i < stepHints.Length; i++) {
			stepHints[i].SetActive(i == (int)tutorialStep);
		}

		if (popupTween != null) {
			popupTween.SetTimeTillHideAutomatically(timeTillHideAutomatically);
		}
	}

	/// <summary>
	/// Slides out through the PopupTween when there is one, otherwise just hides.
	/// </summary>
	public void HidePopup()
	{
		if (!gameObject.activeInHierarchy) {
			return;
		}

		if (popupTween != null) {
			popupTween.AnimateOut();
		} else {
			gameObject.SetActive(false);
		}
	}
}
