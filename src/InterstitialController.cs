using UnityEngine;

/// <summary>
/// Chooses what may interrupt the way from the result screen: an interstitial of the type the
/// balancing priority list names first that can be shown, or once a session the app rating
/// screen. Both wait for the round GuiController allows.
/// </summary>
public class InterstitialController : MonoBehaviour
{
	public enum InterstitialType
	{
		advert,
		social,
		inhouse
	}

	public static InterstitialController Instance;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Returns true when something was shown and the caller has to stop. Nothing follows straight
	/// after an ad, and pro players get no interstitials.
	/// </summary>
	public bool ShowInterstitial(bool goToMainMenu, bool afterInterstitialAd)
	{
		if (afterInterstitialAd || IAPController.Instance.PlayerHasProVersion || !GuiController.Instance.CanShowInterstitial()) {
			return false;
		}

		foreach (InterstitialType interstitialType in BalancingController.Instance.PriorityList) {
			if (ShowInterstitialOfType(interstitialType, goToMainMenu)) {
				return true;
			}
		}

		return false;
	}

	public bool ShowSpecialInterstitial(bool goToMainMenu)
	{
		if (GuiController.Instance.IsAppRatingDialogWasSeenInThisSession || !GuiController.Instance.CanShowInterstitial()) {
			return false;
		}

		GuiController.Instance.IsAppRatingDialogWasSeenInThisSession = true;
		GuiController.Instance.OpenAppRatingScreen(goToMainMenu);
		return true;
	}

	/// <summary>
	/// The social screen asks for the Facebook connection first and for invites once connected; it
	/// needs a connection to the internet.
	/// </summary>
	bool ShowInterstitialOfType(InterstitialType interstitialType, bool goToMainMenu)
	{
		switch (interstitialType) {
		case InterstitialType.advert:
			return AdsController.Instance.ShowInterstitialAd();

		case InterstitialType.social:
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				return false;
			}

			if (FacebookController.Instance.IsLoggedInFacebook()) {
				GuiController.Instance.OpenInterstitialInviteScreen(goToMainMenu);
			} else {
				GuiController.Instance.OpenFacebookConnectScreen(goToMainMenu);
			}
			return true;

		case InterstitialType.inhouse:
			GuiController.Instance.OpenReBounceProTeaserScreen(goToMainMenu);
			return true;
		}

		return false;
	}
}
