/*
 * Shares a shortened app link through an Android share intent once LinkShorter delivers the short
 * URL. The handler builds a localized message plus the URL. Each ShareTypeFromScreen value then
 * picks an analytics label and a channel: native share, WhatsApp or Facebook Messenger. The
 * subscription follows enable and disable, so links that arrive while the controller is disabled
 * are not shared.
 */
using UnityEngine;
using System;

public class ShareController : MonoBehaviour
{
    /// <summary>
    /// Each value names a share channel and the screen it was started from, and the handler logs a
    /// different analytics label for each.
    /// </summary>
    public enum ShareTypeFromScreen
    {
        NativeShareMainMenu,
        WhatsAppNotificationScreen,
        NativeShareNotificationScreen,
        FacebookMessengerNotificationScreen,
        NativeShareLevelScreen,
        FacebookMessengerFBInviteScreen,
        FacebookMessengerLevelScreen,
        WhatsAppInviteScreen,
        NativeShareInviteScreen,
        WhatsAppLevelScreen,
        WhatsAppGameBreakerScreen,
        FacebookMessengerGameBreakerScreen,
        NativeShareGameBreakerScreen
    }

    [SerializeField]
    private Diffusion diffusion;

    private void OnEnable()
    {
        // The event is static, so the handler is removed again in OnDisable.
        LinkShorter.OnRequestedShortUrlArrived += HandleOnRequestedShortUrlArrived;
    }

    private void OnDisable()
    {
        LinkShorter.OnRequestedShortUrlArrived -= HandleOnRequestedShortUrlArrived;
    }

    private void Start()
    {
        // Diffusion sends its events to this GameObject from here on.
        diffusion.eventReceiver = this.gameObject;
    }

    void HandleOnRequestedShortUrlArrived(string shortUrl, ShareTypeFromScreen shareTypeFromScreen)
    {
        // The text is built before the empty check; with a null URL it is only the message plus a
        // trailing space, but nothing is shared in that case.
        string shareText = I2.Loc.ScriptLocalization.Get("Facebook.ShareIntent.Message") + " " + shortUrl;

        // A null or empty URL shares nothing and logs nothing.
        if (!String.IsNullOrEmpty(shortUrl))
        {
            // For example, WhatsAppLevelScreen logs Type WhatsAppOnLevel and then opens the share
            // intent for the WhatsApp package.
            switch (shareTypeFromScreen)
            {
                case ShareTypeFromScreen.NativeShareMainMenu:
                    AnalyticsController.Instance.LogEvent("AppShare", "Type", "NativeShareOnMainMenu");
                    this.NativeShare(shareText);
                    break;
                case ShareTypeFromScreen.WhatsAppNotificationScreen:
                    AnalyticsController.Instance.LogEvent("AppShare", "Type", "WhatsAppOnNotifi");
                    this.WhatsAppShare(shareText);
                    break;
                case ShareTypeFromScreen.NativeShareNotificationScreen:
                    AnalyticsController.Instance.LogEvent("AppShare", "Type", "NativeShareOnNotifi");
                    this.NativeShare(shareText);
                    break;
                case ShareTypeFromScreen.FacebookMessengerNotificationScreen:
                    AnalyticsController.Instance.LogEvent("AppShare", "Type", "FacebookMessengerOnNotifi");
                    this.FBMessengerShare(shareText);
                    break;
                case ShareTypeFromScreen.NativeShareLevelScreen:
                    AnalyticsController.Instance.LogEvent("AppShare", "Type", "NativeShareOnLevel");
                    this.NativeShare(shareText);
                    break;
                // In this case the share runs before the log, unlike the other cases.
                case ShareTypeFromScreen.FacebookMessengerLevelScreen:
                    this.FBMessengerShare(shareText);
                    AnalyticsController.Instance.LogEvent("AppShare", "Type", "FacebookMessengerOnLevel");
                    break;
                case ShareTypeFromScreen.WhatsAppLevelScreen:
                    AnalyticsController.Instance.LogEvent("AppShare", "Type", "WhatsAppOnLevel");
                    this.WhatsAppShare(shareText);
                    break;
                case ShareTypeFromScreen.FacebookMessengerFBInviteScreen:
                    AnalyticsController.Instance.LogEvent("AppShare", "Type", "FacebookMessengerOnFBInvite");
                    this.FBMessengerShare(shareText);
                    break;
                case ShareTypeFromScreen.WhatsAppInviteScreen:
                    AnalyticsController.Instance.LogEvent("AppShare", "Type", "WhatsAppOnInvite");
                    this.WhatsAppShare(shareText);
                    break;
                case ShareTypeFromScreen.NativeShareInviteScreen:
                    AnalyticsController.Instance.LogEvent("AppShare", "Type", "NativeShareOnInvite");
                    this.NativeShare(shareText);
                    break;
                case ShareTypeFromScreen.WhatsAppGameBreakerScreen:
                    AnalyticsController.Instance.LogEvent("AppShare", "Type", "WhatsAppOnBreaker");
                    this.WhatsAppShare(shareText);
                    break;
                case ShareTypeFromScreen.FacebookMessengerGameBreakerScreen:
                    AnalyticsController.Instance.LogEvent("AppShare", "Type", "FacebookMessengerOnBreaker");
                    this.FBMessengerShare(shareText);
                    break;
                case ShareTypeFromScreen.NativeShareGameBreakerScreen:
                    AnalyticsController.Instance.LogEvent("AppShare", "Type", "NativeShareOnBreaker");
                    this.NativeShare(shareText);
                    break;
            }
        }
    }

    /// <summary>
    /// Passes an empty package name, so no specific app is targeted.
    /// </summary>
    void NativeShare(string shareText)
    {
        AndroidSocialGate.StartShareIntent(I2.Loc.ScriptLocalization.Get("Facebook.ShareIntent.Caption"), shareText, string.Empty); 
    }

    /// <summary>
    /// Uses the same caption and text as NativeShare, aimed at the com.facebook.orca package.
    /// </summary>
    void FBMessengerShare(string shareText)
    {
        AndroidSocialGate.StartShareIntent(I2.Loc.ScriptLocalization.Get("Facebook.ShareIntent.Caption"), shareText, "com.facebook.orca");
    }

    /// <summary>
    /// Uses the same caption and text as NativeShare, aimed at the com.whatsapp package.
    /// </summary>
    void WhatsAppShare(string shareText)
    {
        AndroidSocialGate.StartShareIntent(I2.Loc.ScriptLocalization.Get("Facebook.ShareIntent.Caption"), shareText, "com.whatsapp");
    }
}
