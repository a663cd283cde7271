/*
 * Runs the pro-upgrade teaser screen. OnEnable picks the package to offer from the balancing
 * settings. The buy button logs analytics, sends an Adjust event outside the editor and starts a
 * purchase tagged as special or normal price. The close button routes to the name screen, the main
 * menu or a new match search.
 */
using UnityEngine;
using UnityEngine.UI;
using com.adjust.sdk;

public class ReBounceProTeaserScreen : MonoBehaviour
{
	private IAPController.Package currentPackage;
	private bool openMainMenu;
	private int specialOfferCounterInSeconds;

	public void ActionOnInAppButtonClicked ()
	{
		AnalyticsController.Instance.LogEvent ("ReBounceProTeaserAction", "Action", "InAppPurchase", true);

		// When offline, the purchase is abandoned after the click has already been logged.
		if (!GuiController.Instance.IsInternetReachable()) {
			return;
		}

		if (BalancingController.Instance.IsSpecialOffer) {
			if (!Application.isEditor) {
				AdjustEvent adjustEvent = new AdjustEvent ("ADJUST_EVENT_TOKEN_SPECIAL_PRICE");
				Adjust.trackEvent (adjustEvent);
			}

			IAPController.Instance.BuyPackage (currentPackage, IAPController.PurchaseProFromScreen.InHouseInterstitialSpecialPrice);
		} else {
			if (!Application.isEditor) {
				AdjustEvent adjustEvent = new AdjustEvent ("ADJUST_EVENT_TOKEN_NORMAL_PRICE");
				Adjust.trackEvent (adjustEvent);
			}

			IAPController.Instance.BuyPackage (currentPackage, IAPController.PurchaseProFromScreen.InHouseInterstitialNormalPrice);
		}
	}

	public void ActionOnCloseButtonClicked ()
	{
		AnalyticsController.Instance.LogEvent ("ReBounceProTeaserAction", "Action", "Close", true);

		// The name screen takes precedence until the stored flag is set, and openMainMenu is
		// passed along to it.
		if (PlayerPrefs.GetInt ("NameOrConnectWasShow", 0) == 0) {
			GuiController.Instance.OpenNameScreen (openMainMenu);
		} else {
			if (openMainMenu) {
				GuiController.Instance.OpenMainMenuScreen ();
			} else {
				LoadNextLevel ();
			}
		}
	}

	public void InitScreen (bool toMainMenu)
	{
		// Read only when the close button is clicked.
		openMainMenu = toMainMenu;
	}

	void OnEnable ()
	{
		if (BalancingController.Instance.IsSpecialOffer) {
			currentPackage = BalancingController.Instance.SmallPackage;
		} else {
			currentPackage = BalancingController.Instance.RegPackage;
		}
	}

	private void LoadNextLevel ()
	{
		Level level = LevelController.Instance.GetCurrentLoadedLevel ();

		// Falls back to a random level, so the match search still gets a level when none is
		// currently loaded.
		if (level == null) {
			level = LevelController.Instance.GetRandomLevel ();
		}

		MultiplayerMatchController.Instance.SearchOpenMatch (level, true);
	}
}
