using UnityEngine;

/// <summary>
/// Chooses what may interrupt the way from the result screen: an interstitial of the type the
/// balancing priority list names first that can be shown, in the rounds the balancing config
/// names, or a special screen in the round GuiController allows.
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
	/// Each start of the game is a session; the count is kept across restarts.
	/// </summary>
	void Start()
	{
		PlayerPrefs.SetInt("SessionCount", PlayerPrefs.GetInt("SessionCount", 0) + 1);
	}

	/// <summary>
	/// Returns true when something was shown and the caller has to stop. Nothing follows straight
	/// after an ad, pro players get no interstitials, and a player gets none before the session
	/// AdsMinSessionCount.
	/// </summary>
	public bool ShowInterstitial(bool goToMainMenu, bool afterInterstitialAd)
	{
		if (afterInterstitialAd || IAPController.Instance.PlayerHasProVersion || PlayerPrefs.GetInt("SessionCount", 0) < BalancingController.Instance.AdsMinSessionCount || !IsInterstitialRound()) {
			return false;
		}

		foreach (InterstitialType interstitialType in BalancingController.Instance.PriorityList) {
			if (ShowInterstitialOfType(interstitialType, goToMainMenu)) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// In the round GuiController allows: the Facebook connection while the player is not
	/// connected, the partner reward on the way to the main menu, or once a session the app rating.
	/// </summary>
	public bool ShowSpecialInterstitial(bool goToMainMenu)
	{
		if (!GuiController.Instance.CanShowInterstitial()) {
			return false;
		}

		if (!FacebookController.Instance.IsLoggedInFacebook()) {
			GuiController.Instance.OpenFacebookConnectScreen(goToMainMenu);
			return true;
		}

		if (goToMainMenu && AdjustIoController.Instance.IsPlayerValnenexUser() && ServerCommunicationController.Instance.HasOpenValnenexReward()) {
			GuiController.Instance.OpenValnenexRewardScreen();
			return true;
		}

		if (!GuiController.Instance.IsAppRatingDialogWasSeenInThisSession) {
			GuiController.Instance.IsAppRatingDialogWasSeenInThisSession = true;
			GuiController.Instance.OpenAppRatingScreen(goToMainMenu);
			return true;
		}

		return false;
	}

	/// <summary>
	/// The rounds played in this session are one of AdsLevelCount; with Repeat the list starts
	/// over after its last entry, so 2, 4, 8, 16 also gives 18, 20, 24, 32, 34, ...
	/// </summary>
	bool IsInterstitialRound()
	{
		int rounds = GameController.Instance.GetPlayedRoundsInThisSession();
		int last = BalancingController.Instance.AdsLevelCount.Count > 0 ? BalancingController.Instance.AdsLevelCount[BalancingController.Instance.AdsLevelCount.Count - 1] : 0;

		if (BalancingController.Instance.Repeat && last > 0 && rounds > last) {
			rounds = (rounds - 1) % last + 1;
		}

		return BalancingController.Instance.AdsLevelCount.Contains(rounds);
	}

	bool ShowInterstitialOfType(InterstitialType interstitialType, bool goToMainMenu)
	{
		switch (interstitialType) {
		case InterstitialType.advert:
			return AdsController.Instance.ShowInterstitialAd();

		case InterstitialType.social:
			GuiController.Instance.OpenInterstitialInviteScreen(goToMainMenu);
			return true;

		case InterstitialType.inhouse:
			GuiController.Instance.OpenReBounceProTeaserScreen(goToMainMenu);
			return true;
		}

		return false;
	}
}
