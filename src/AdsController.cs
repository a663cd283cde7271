using System.Collections;
using UnityEngine;

/// <summary>
/// Front for the ad network. No ad network is built in, so every request is only logged: a
/// rewarded video is shown and watched to its end, an interstitial is shown and closed a frame later.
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
	/// Returns whether an interstitial is shown; it is, and it is closed a frame later (the ad is on screen until then).
	/// </summary>
	public bool ShowInterstitialAd()
	{
		Debug.Log("[Ads] ShowInterstitialAd: ad shown");
		StartCoroutine(CloseInterstitialAd());
		return true;
	}

	IEnumerator CloseInterstitialAd()
	{
		yield return null;
		Debug.Log("[Ads] InterstitialAdDidClose");
		InterstitialAd.RaiseInterstitialAdDidClose();
	}

	/// <summary>
	/// Events of the interstitial ad; InterstitialAdDidClose is raised when a shown ad is closed.
	/// </summary>
	public class InterstitialAdEvents
	{
		public delegate void InterstitialAdDidCloseHandler();
		public event InterstitialAdDidCloseHandler InterstitialAdDidClose;

		public void RaiseInterstitialAdDidClose()
		{
			if (InterstitialAdDidClose != null)
			{
				InterstitialAdDidClose();
			}
		}
	}
}
