using UnityEngine;

/// <summary>
/// Popup confirming that the partner credit request went through; its OK button hides it.
/// </summary>
public class ValnenexRequestSuccessPopup : MonoBehaviour
{
	public void ActionOnOkClick()
	{
		gameObject.SetActive(false);
	}
}
