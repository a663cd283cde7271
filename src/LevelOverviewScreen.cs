/*
 * Level overview hub. Each enable fills the progress text, picks which earn-points tiles to show,
 * shows or hides the pro purchase buttons and subscribes to Facebook login events. OnDisable
 * unsubscribes them, so the handlers are not added twice. The level-menu button only logs
 * analytics and raises the static OnLevelButtonClicked event. The purchase button buys the package
 * picked by InitReBounceProButtons, and the colour getters give other code per-category colours.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelOverviewScreen : MonoBehaviour
{
    public delegate void OnLevelButtonClickedHandler();

    [SerializeField]
    private GameObject earnPointsPackageAds;

    [SerializeField]
    private GameObject earnPointsPackageFacebookLogin;

    [SerializeField]
    private GameObject earnPointsPackageFacebookInvite;

    [SerializeField]
    private GameObject earnPointsPackageNativeShare;

    [SerializeField]
    private GameObject earnPointsPackageWhatsApp;

    [SerializeField]
    private Text levelProgressText;

    [SerializeField]
    private Color[] categoryBackgroundUnlockedColos;

    [SerializeField]
    private Color[] categoryBackgroundLockedColos;

    [SerializeField]
    private Color[] categoryTitleUnlockedColos;

    [SerializeField]
    private GameObject inAppButtons;

    private IAPController.Package currentPackage;

    public static event OnLevelButtonClickedHandler OnLevelButtonClicked;

    /// <summary>
    /// Reset to false on each enable; this class never reads it.
    /// </summary>
    public bool ButtonsLocked
    {
        get;
        set;
    }

    public void ActionOnOpenLevelMenuScreen()
    {
        AnalyticsController.Instance.LogEvent("LevelOverviewAction", "Action", "LevelMenu", true);
        if (LevelOverviewScreen.OnLevelButtonClicked != null)
        {
            LevelOverviewScreen.OnLevelButtonClicked();
        }
    }

    public void ActionOnInAppButtonClicked()
    {
        // Logged before the reachability check, so offline taps are counted too but then do
        // nothing.
        AnalyticsController.Instance.LogEvent("LevelOverviewAction", "Action", "InAppPurchase", true);
        if (!GuiController.Instance.IsInternetReachable())
        {
            return;
        }
        if (BalancingController.Instance.IsSpecialOffer)
        {
            if (!Application.isEditor)
            {
                com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_OVERVIEW_SPECIAL");
                com.adjust.sdk.Adjust.trackEvent(adjustEvent);
            }
            // currentPackage comes from InitReBounceProButtons in OnEnable. This branch re-reads
            // the offer flag only to choose the Adjust token and the screen tag.
            IAPController.Instance.BuyPackage(currentPackage, IAPController.PurchaseProFromScreen.LevelOverviewSpecialPrice);
        }
        else
        {
            if (!Application.isEditor)
            {
                com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_OVERVIEW_NORMAL");
                com.adjust.sdk.Adjust.trackEvent(adjustEvent);
            }
            IAPController.Instance.BuyPackage(currentPackage, IAPController.PurchaseProFromScreen.LevelOverviewNormalPrice);
        }
    }

    public void InitEarnPointsPackages()
    {
        // Everything but the ads tile is hidden first. Logged in with Messenger shows invite and
        // share. Logged in without it shows share, plus WhatsApp if installed. Logged out shows
        // login and share. The ads tile shows in every case.
        earnPointsPackageAds.SetActive(true);
        earnPointsPackageFacebookLogin.SetActive(false);
        earnPointsPackageFacebookInvite.SetActive(false);
        earnPointsPackageWhatsApp.SetActive(false);
        earnPointsPackageNativeShare.SetActive(false);
        if (FacebookController.Instance.IsLoggedInFacebook())
        {
            if (AppPackageController.Instance.IsFacebookMessengerInstalled)
            {
                earnPointsPackageFacebookInvite.SetActive(true);
                earnPointsPackageNativeShare.SetActive(true);
            }
            else
            {
                earnPointsPackageNativeShare.SetActive(true);
                if (AppPackageController.Instance.IsWhatsAppInstalled)
                {
                    earnPointsPackageWhatsApp.SetActive(true);
                }
            }
        }
        else
        {
            earnPointsPackageFacebookLogin.SetActive(true);
            earnPointsPackageNativeShare.SetActive(true);
        }
    }

    public Color GetBackgroundUnlockColor(LevelController.LevelCategory levelCategory)
    {
        // Indexes by the category's integer value, so each colour array needs one entry per
        // category in enum order. A shorter array throws IndexOutOfRangeException.
        return categoryBackgroundUnlockedColos[(int)levelCategory];
    }

    public Color GetBackgroundLockColor(LevelController.LevelCategory levelCategory)
    {
        return categoryBackgroundLockedColos[(int)levelCategory];
    }

    public Color GetTitleUnlockColor(LevelController.LevelCategory levelCategory)
    {
        return categoryTitleUnlockedColos[(int)levelCategory];
    }

    private void OnEnable()
    {
        InitTopBar();
        InitEarnPointsPackages();
        InitReBounceProButtons();
        ButtonsLocked = false;
        FacebookController.OnFacebookLoginCompleted += HandleOnFacebookLoginCompleted;
        FacebookController.OnFacebookFirstLogin += HandleOnFacebookFirstLogin;
    }

    private void OnDisable()
    {
        FacebookController.OnFacebookLoginCompleted -= HandleOnFacebookLoginCompleted;
        FacebookController.OnFacebookFirstLogin -= HandleOnFacebookFirstLogin;
    }

    private void InitTopBar()
    {
        string text = I2.Loc.ScriptLocalization.Get("Level.Progress");
        text = text.Replace("[value]", LevelController.Instance.GetLevelProgress());
        levelProgressText.text = text;
    }

    private void InitReBounceProButtons()
    {
        // Pro owners get no purchase buttons, and currentPackage is left as it was.
        if (IAPController.Instance.PlayerHasProVersion)
        {
            inAppButtons.SetActive(false);
            return;
        }
        inAppButtons.SetActive(true);
        if (BalancingController.Instance.IsSpecialOffer)
        {
            currentPackage = BalancingController.Instance.SmallPackage;
        }
        else
        {
            currentPackage = BalancingController.Instance.RegPackage;
        }
    }

    private void HandleOnFacebookLoginCompleted()
    {
        // On login, swaps the login tile for the invite tile without the Messenger check that
        // InitEarnPointsPackages applies. The next enable works out the tiles again.
        earnPointsPackageFacebookLogin.SetActive(false);
        earnPointsPackageFacebookInvite.SetActive(true);
    }

    private void HandleOnFacebookFirstLogin()
    {
        // The first Facebook login grants the energy recover reward of type FacebookLogin.
        EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.FacebookLogin, true);
    }
}
