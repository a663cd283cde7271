/*
 * Offers a Facebook login. Connect starts the login, hides the first button and opens the main
 * menu. Skip opens the name screen while the PlayerPrefs flag reads 0. Otherwise skip opens the
 * main menu or starts a match search, depending on the flag set by InitScreen. InitScreen
 * re-enables the buttons that LoadNextLevel disables.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class represent the FacebookConnectScreen.
/// </summary>
public class FacebookConnectScreen : MonoBehaviour
{
	[SerializeField]
	private List<Button> buttons;

	private bool openMainMenu;

	public void InitScreen(bool toMainMenu)
	{
		this.openMainMenu = toMainMenu;

		// enable buttons
		for (var i = 0; i < this.buttons.Count; i++) {
			this.buttons[i].interactable = true;
		}
		// Requires at least one button; the first is the one ActionConnect hides.
		this.buttons[0].gameObject.SetActive(true);
	}

	public void ActionSkip()
	{
		// Read with a default of 0; this class never writes the key.
		if (PlayerPrefs.GetInt("NameOrConnectWasShow", 0) == 0) {
			GuiController.Instance.OpenNameScreen(openMainMenu);
		} else {
			if (this.openMainMenu) {
				GuiController.Instance.OpenMainMenuScreen();
			} else {
				this.LoadNextLevel();
			}
		}
	}

	public void ActionConnect()
	{
		FacebookController.Instance.Login();
		this.buttons[0].gameObject.SetActive(false);
		GuiController.Instance.OpenMainMenuScreen();
	}

	private void LoadNextLevel()
	{
		Level level = LevelController.Instance.GetCurrentLoadedLevel();
		if (level == null) {
			level = LevelController.Instance.GetRandomLevel();
		}

		//disable buttons
		for (var i = 0; i < this.buttons.Count; i++) {
			// Disabled so further taps cannot start another match search; InitScreen enables them
			// again.
			this.buttons[i].interactable = false;
		}

		MultiplayerMatchController.Instance.SearchOpenMatch(level, true);
	}
}
