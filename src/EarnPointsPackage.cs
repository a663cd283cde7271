/*
 * Button for one way of earning energy on the level overview screen, chosen by the serialized
 * earnPointsType. A click does nothing when the internet is unreachable. Otherwise it logs an
 * analytics event and either shows a rewarded ad or starts Facebook login. For the three share
 * types it instead requests a shortened tracking link, rebuilds the parent screen's packages and
 * grants the matching energy recover reward. The parent screen is looked up in OnEnable, so a
 * click relies on the component having been enabled.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class represent the earn points package.
/// </summary>
public class EarnPointsPackage : MonoBehaviour
{
	[SerializeField]
	private GameState.EarnPointsType earnPointsType;

	/// <summary>
	/// Used only by the share cases, to rebuild the packages after sharing.
	/// </summary>
	private LevelOverviewScreen parentScreen;

	public void ActionOnEarnPointsClick()
	{
		if (!GuiController.Instance.IsInternetReachable()) {
			return;
		}

		// Only the share cases fill url; it stays empty for the ad and login cases.
		var url = string.Empty;
		// A type not listed here falls through the switch with no effect.
		switch (this.earnPointsType) {
		case GameState.EarnPointsType.Ads:
			AnalyticsController.Instance.LogEvent("LevelOverviewAction", "Action", "VideoAd");
			AdsController.Instance.ShowRewardedAd();
			break;
		case GameState.EarnPointsType.FacebookLogin:
			AnalyticsController.Instance.LogEvent("LevelOverviewAction", "Action", "FacebookLogin");
			FacebookController.Instance.Login();
			break;
		case GameState.EarnPointsType.FacebookInvite:
			// Without a player no link is requested, but the analytics event, package rebuild and
			// reward still happen.
			if (GameState.Instance.Player != null) {
				url = "https://app.adjust.com/TRACKER_TOKEN_FACEBOOK_LEVEL?label=" + AdjustIoController.Instance.GetPlayerInfoJsonString() + "&html_redirect=1";
				LinkShorter.Instance.RequestShortUrl(url, ShareController.ShareTypeFromScreen.FacebookMessengerLevelScreen);
			}
			AnalyticsController.Instance.LogEvent("LevelOverviewAction", "Action", "FacebookShare");
			this.parentScreen.InitEarnPointsPackages();
			EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.FacebookInvite, true);
			break;
		case GameState.EarnPointsType.NativeShare:
			if (GameState.Instance.Player != null) {
				url = "https://app.adjust.com/TRACKER_TOKEN_NATIVE_SHARE_LEVEL?label=" + AdjustIoController.Instance.GetPlayerInfoJsonString() + "&html_redirect=1";
				LinkShorter.Instance.RequestShortUrl(url, ShareController.ShareTypeFromScreen.NativeShareLevelScreen);
			}
			AnalyticsController.Instance.LogEvent("LevelOverviewAction", "Action", "NativeShare");
			this.parentScreen.InitEarnPointsPackages();
			EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.NativeShareInvite, true);
			break;
		case GameState.EarnPointsType.WhatsApp:
			if (GameState.Instance.Player != null) {
				url = "https://app.adjust.com/TRACKER_TOKEN_WHATSAPP_LEVEL?label=" + AdjustIoController.Instance.GetPlayerInfoJsonString() + "&html_redirect=1";
				LinkShorter.Instance.RequestShortUrl(url, ShareController.ShareTypeFromScreen.WhatsAppLevelScreen);
			}
			AnalyticsController.Instance.LogEvent("LevelOverviewAction", "Action", "WhatsAppShare");
			this.parentScreen.InitEarnPointsPackages();
			EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.WhatsAppInvite, true);
			break;
		}
	}

	private void OnEnable()
	{
		this.parentScreen = GuiController.Instance.GetLevelOverviewScreen();
	}
}
