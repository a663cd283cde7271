/*
 * Invite screen that offers either a WhatsApp or a native share button, chosen on enable by
 * whether WhatsApp is installed. Each share requires internet and requests a shortened tracking
 * link when a player exists. It then grants the matching energy recover reward and returns to the
 * main menu. Skip opens the name screen while the PlayerPrefs flag reads 0. Otherwise skip opens
 * the main menu or starts a match search, as set by InitScreen.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class represent the FacebookInviteScreen.
/// </summary>
public class FacebookInviteScreen : MonoBehaviour
{
	[SerializeField]
	private GameObject whatsAppInviteButton;
	[SerializeField]
	private GameObject nativeShareInviteButton;

	private bool openMainMenu;

	public void InitScreen(bool toMainMenu)
	{
		this.openMainMenu = toMainMenu;
	}

	public void ActionSkip()
	{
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

	public void ActionOnNativeShareClick()
	{
		if (!GuiController.Instance.IsInternetReachable()) {
			return;
		}

		// Without a player no link is requested, yet the reward and the return to the main menu
		// still happen.
		if (GameState.Instance.Player != null) {
			var url = "https://app.adjust.com/TRACKER_TOKEN_NATIVE_SHARE_INVITE?label=" + AdjustIoController.Instance.GetPlayerInfoJsonString() + "&html_redirect=1";
			LinkShorter.Instance.RequestShortUrl(url, ShareController.ShareTypeFromScreen.NativeShareInviteScreen);
		}
		EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.NativeShareInvite, true);
		GuiController.Instance.OpenMainMenuScreen();
	}

	public void ActionWhatsAppClick()
	{
		if (!GuiController.Instance.IsInternetReachable()) {
			return;
		}

		if (GameState.Instance.Player != null) {
			var url = "https://app.adjust.com/TRACKER_TOKEN_WHATSAPP_INVITE?label=" + AdjustIoController.Instance.GetPlayerInfoJsonString() + "&html_redirect=1";
			LinkShorter.Instance.RequestShortUrl(url, ShareController.ShareTypeFromScreen.WhatsAppInviteScreen);
		}
		EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.WhatsAppInvite, true);
		GuiController.Instance.OpenMainMenuScreen();
	}

	private void OnEnable()
	{
		// Exactly one of the two buttons is active after enabling, so only one share path is
		// offered.
		if (AppPackageController.Instance.IsWhatsAppInstalled) {
			this.whatsAppInviteButton.SetActive(true);
			this.nativeShareInviteButton.SetActive(false);
		} else {
			this.whatsAppInviteButton.SetActive(false);
			this.nativeShareInviteButton.SetActive(true);
		}
	}

	private void LoadNextLevel()
	{
		Level level = LevelController.Instance.GetCurrentLoadedLevel();
		// Falls back to a random level when none is loaded, so the match search receives a level.
		if (level == null) {
			level = LevelController.Instance.GetRandomLevel();
		}
		MultiplayerMatchController.Instance.SearchOpenMatch(level, true);
	}
}
