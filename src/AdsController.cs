using UnityEngine;

/// <summary>
/// Front for the ad network. No ad network is built in, so every request is only logged: a
/// rewarded video is shown and watched to its end, interstitials are answered as without fill.
/// </summary>
public class AdsController : MonoBehaviour
{
	public delegate void OnNonRewardUnityAdsClosedHandler();
	public static event OnNonRewardUnityAdsClosedHandler OnNonRewardUnityAdsClosed;

	public static AdsController Instance;

	public InterstitialAdEvents InterstitialAd = new InterstitialAdEvents();

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Once the video is watched, the video-ad energy reward is given.
	/// </summary>
	public void ShowRewardedAd()
	{
		Debug.Log("[Ads] ShowRewardedAd: video shown and watched");
		EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.VideoAd, true);
	}

	/// <summary>
	/// Returns whether an interstitial is shown; without fill it never is.
	/// </summary>
	public bool ShowInterstitialAd()
	{
		Debug.Log("[Ads] ShowInterstitialAd");
		return false;
	}

	/// <summary>
	/// Events of the interstitial ad; InterstitialAdDidClose is raised when a shown ad is closed.
	/// </summary>
	public class InterstitialAdEvents
	{
		public delegate void InterstitialAdDidCloseHandler();
		public event InterstitialAdDidCloseHandler InterstitialAdDidClose;
	}
}
