/*
 * Keeps four user settings (music, sound, language, notifications) as one JSON string under the
 * PlayerPrefs key "Options". LoadValues applies each field that is present and then raises
 * OnOptionsLoaded; SaveValues reads the same four values back from their owners and writes them.
 */
using UnityEngine;

public class OptionController : MonoBehaviour {

	public delegate void OnOptionsLoadedHandler();
	public static event OnOptionsLoadedHandler OnOptionsLoaded;

	#region singleton

	public static OptionController Instance;

	#endregion

	#region unity interface

	void Awake(){
		Instance = this;
	}

	#endregion

	#region public interface

	public void LoadValues(){
		string optionStr = PlayerPrefs.GetString ("Options", string.Empty);
		// A missing or empty entry applies nothing, so each setting keeps its current value.
		if (!string.IsNullOrEmpty (optionStr)) {
			JSONObject jsonOptions = new JSONObject (optionStr, false);
			JSONObject jsonMusic = jsonOptions.GetField ("Music");
			if (jsonMusic != null) {
				SoundController.Instance.IsMusicOn = jsonMusic.b;
			}
			JSONObject jsonSound = jsonOptions.GetField ("Sound");
			if (jsonSound != null) {
				SoundController.Instance.IsSoundOn = jsonSound.b;
			}
			JSONObject jsonLanguage = jsonOptions.GetField ("Language");
			if (jsonLanguage != null) {
				I2.Loc.LocalizationManager.CurrentLanguage = jsonLanguage.str;
			}
			JSONObject jsonNotifications = jsonOptions.GetField ("Notifications");
			if (jsonNotifications != null) {
				LocalNotificationController.EnableNotification = jsonNotifications.b;
			}
		}
		// Raised even when nothing was stored, so listeners also run on a first launch.
		if (OnOptionsLoaded != null) {
			OnOptionsLoaded ();
		}
	}

	public void SaveValues(){
		JSONObject jsonOptions = new JSONObject (JSONObject.Type.OBJECT);
		jsonOptions.AddField ("Music", SoundController.Instance.IsMusicOn);
		jsonOptions.AddField ("Sound", SoundController.Instance.IsSoundOn);
		jsonOptions.AddField ("Language", I2.Loc.LocalizationManager.CurrentLanguage);
		jsonOptions.AddField ("Notifications", LocalNotificationController.EnableNotification);
		PlayerPrefs.SetString ("Options", jsonOptions.ToString ());
		// Save writes the preferences out now, not only at application quit.
		PlayerPrefs.Save ();
	}

	#endregion
}
