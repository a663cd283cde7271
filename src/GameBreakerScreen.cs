/*
 * Runs a screen that offers several ways to go on: an in-app purchase, a Facebook login, one
 * invite/share channel and a rewarded video. Each click handler logs an analytics event first, and
 * all except close then return silently when there is no internet. Every OnEnable rebuilds the
 * state: it picks the purchase package from the special-offer flag and decides which single
 * button, if any, is visible. The three invite handlers share one flow. They build a tracked
 * referral link, request a short link, set an energy reward and hide every invite button.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using com.adjust.sdk;

public class GameBreakerScreen : MonoBehaviour 
{
	/// <summary>
	/// Awake assigns this, so it points at the most recently awakened instance and stays null until
	/// one wakes.
	/// </summary>
	public static GameBreakerScreen Instance;
	#region UnityInspektorFields

	[SerializeField]
	GameObject facebookConnectButton;

	[SerializeField]
	GameObject whatsAppInviteButton;

	[SerializeField]
	GameObject facebookInviteButton;

	[SerializeField]
	GameObject nativeShareButton;

	#endregion

	#region CustomFields
	/// <summary>
	/// Set only in InitButtons, so a purchase uses the package picked when the screen was enabled.
	/// The click re-reads the special-offer flag only to choose the tracking event and the source
	/// value.
	/// </summary>
	IAPController.Package currentPackage;
	#endregion

	#region CustomMethods

	public void OnCloseButtonClicked()
	{
		AnalyticsController.Instance.LogEvent("GameBreakerAction", "Action", "Close");

		GuiController.Instance.CloseGameBreakerScreen();
	}

	public void ActionOnInAppButtonClicked()
	{		
		// Logging comes before the connectivity check, so taps made offline are still counted.
		AnalyticsController.Instance.LogEvent("GameBreakerAction", "Action", "InAppPurchase");

		if(!GuiController.Instance.IsInternetReachable())
			return;
        
		if (BalancingController.Instance.IsSpecialOffer)
		{
			// Tracking events are sent only outside the Editor, while the purchase itself runs in
			// both.
			if(!Application.isEditor)
			{
				var adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_SPECIAL_PRICE");
				Adjust.trackEvent(adjustEvent);
			}

            IAPController.Instance.BuyPackage(currentPackage, IAPController.PurchaseProFromScreen.GameBreakerSpecialPrice);
        }
		else
		{
			if(!Application.isEditor)
			{
				var adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_NORMAL_PRICE");
				Adjust.trackEvent(adjustEvent);
			}

            IAPController.Instance.BuyPackage(currentPackage, IAPController.PurchaseProFromScreen.GameBreakerNormalPrice);
        }
    }

	public void OnFacebookConnectButtonClicked()
	{
		AnalyticsController.Instance.LogEvent("GameBreakerAction", "Action", "FacebookConnect");

		if(!GuiController.Instance.IsInternetReachable())
			return;
		
		FacebookController.Instance.Login();
	}

	public void OnWhatsAppInviteButtonClicked()  
	{
		AnalyticsController.Instance.LogEvent("GameBreakerAction", "Action", "WhatsAppShare");

		if(!GuiController.Instance.IsInternetReachable())
			return;

		// With no player, only the analytics event happens. No link is built and no buttons
		// change.
		if(GameState.Instance.Player != null)
		{			
			// The player info string is appended to the link as its label without escaping.
			string referalLink = "https://app.adjust.com/ADJUST_TRACKER_WHATSAPP?label=" + AdjustIoController.Instance.GetPlayerInfoJsonString() + "&html_redirect=1";
			
			LinkShorter.Instance.RequestShortUrl(referalLink, ShareController.ShareTypeFromScreen.WhatsAppGameBreakerScreen);

			// The reward is set as soon as the short-link request is made, and this method does
			// not wait for the share to finish.
			EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.WhatsAppInvite, true);

			// Hiding all invite buttons limits each showing of the screen to one invite, until
			// OnEnable runs again.
			DeactivateAllInviteButtons();
		}
	}

	public void OnFacebookInviteButtonClicked()  
	{
		AnalyticsController.Instance.LogEvent("GameBreakerAction", "Action", "FacebookShare");

		if(!GuiController.Instance.IsInternetReachable())
			return;

		if(GameState.Instance.Player != null)
		{
			// Same flow as the WhatsApp handler, with the Facebook tracker, Messenger share type
			// and Facebook reward type.
			string referalLink = "https://app.adjust.com/ADJUST_TRACKER_FACEBOOK?label=" + AdjustIoController.Instance.GetPlayerInfoJsonString() + "&html_redirect=1";

			LinkShorter.Instance.RequestShortUrl(referalLink, ShareController.ShareTypeFromScreen.FacebookMessengerGameBreakerScreen);

			EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.FacebookInvite, true);
            
			DeactivateAllInviteButtons();
		}
	}

	public void OnNativeShareButtonClicked()  
	{
		AnalyticsController.Instance.LogEvent("GameBreakerAction", "Action", "NativeShare");

		if(!GuiController.Instance.IsInternetReachable())
			return;

		if(GameState.Instance.Player != null)
		{
			// Same flow again, with the native-share tracker, share type and reward type.
			string referalLink = "https://app.adjust.com/ADJUST_TRACKER_NATIVE_SHARE?label=" + AdjustIoController.Instance.GetPlayerInfoJsonString() + "&html_redirect=1";

			LinkShorter.Instance.RequestShortUrl(referalLink, ShareController.ShareTypeFromScreen.NativeShareGameBreakerScreen);

			EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.NativeShareInvite, true);
            
			DeactivateAllInviteButtons();
		}
	}

	public void OnVideoButtonClicked()
	{
		AnalyticsController.Instance.LogEvent("GameBreakerAction", "Action", "VideoAd");

		if(!GuiController.Instance.IsInternetReachable())
			return;

		AdsController.Instance.ShowRewardedAd();
	}

	#endregion

	void Awake()
	{
		Instance = this;
	}

	void OnEnable()
	{
		InitButtons();
	}

	/// <summary>
	/// Shows at most one of the four buttons. If the player is not logged in, only the connect
	/// button appears. If logged in and invites are allowed, the first installed channel is shown:
	/// WhatsApp, then Messenger, then native share. With both apps installed, only WhatsApp shows.
	/// </summary>
	void InitButtons()
	{
		if(BalancingController.Instance.IsSpecialOffer)
		{
			currentPackage = BalancingController.Instance.SmallPackage;
		}
		else
		{		
			currentPackage = BalancingController.Instance.RegPackage;
		}

		facebookConnectButton.SetActive(false);

		// Clearing first stops buttons shown during an earlier enable from staying visible.
		DeactivateAllInviteButtons();

		if(FacebookController.Instance.IsLoggedInFacebook())
		{
			if(EnergyController.Instance.CanShowInviteButtons())
			{				
				if(AppPackageController.Instance.IsWhatsAppInstalled)
				{					
					whatsAppInviteButton.SetActive(true);
				}
				else if(AppPackageController.Instance.IsFacebookMessengerInstalled)
				{					
					facebookInviteButton.SetActive(true);
				}
				else
				{					
					nativeShareButton.SetActive(true);
				}
			}
		}
		else
		{			
			facebookConnectButton.SetActive(true);
		}
    }

	/// <summary>
	/// Leaves facebookConnectButton alone, so the invite handlers never hide the connect option.
	/// </summary>
	void DeactivateAllInviteButtons()
	{		
		whatsAppInviteButton.SetActive(false);
		facebookInviteButton.SetActive(false);
		nativeShareButton.SetActive(false);
	}
}
