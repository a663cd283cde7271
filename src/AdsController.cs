using UnityEngine;

/// <summary>
/// Front for the ad network. No ad network is built in, so every request is only logged and is
/// answered as by an ad service without fill: no ad is shown or closed and no reward is earned.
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
	/// Without a video to show, the energy reward is reported as not earned.
	/// </summary>
	public void ShowRewardedAd()
	{
		Debug.Log("[Ads] ShowRewardedAd");
		EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.VideoAd, false);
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
