/*
 * Closes the popup on OK by deactivating its own object.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoInternetConnectionPopup : MonoBehaviour {

	public void ActionOnOkClick() {
		gameObject.SetActive (false);
	}
}
