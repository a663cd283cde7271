using UnityEngine;

/// <summary>
/// One category's panel on the category unlock screen. It shows the back button when the screen
/// leads back to the menu, and the continue button when it leads into the next match.
/// </summary>
public class UnlockPackage : MonoBehaviour
{
	[SerializeField]
	private GameObject continueButton;

	[SerializeField]
	private GameObject backButton;

	public void Init(bool showMainMenu)
	{
		continueButton.SetActive(!showMainMenu);
		backButton.SetActive(showMainMenu);
	}
}
