/*
 * Pro-version teaser popup. Init writes the localized title with the target rank, and picks the
 * small package during a special offer or the regular one otherwise. A click buys that package,
 * tagged with the matching screen value and, outside the editor, an Adjust event, then closes.
 * When offline it only closes.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class LevelOverviewRebounceProTeaserPopup : MonoBehaviour
{
    [SerializeField]
    private Text title;

    private IAPController.Package currentInAppPackage;

    public void ActionOnInAppClicked()
    {
        // No purchase is attempted without internet; the popup simply hides.
        if (!GuiController.Instance.IsInternetReachable())
        {
            base.gameObject.SetActive(false);
        }
        else if (BalancingController.Instance.IsSpecialOffer)
        {
            if (!Application.isEditor)
            {
                com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_TEASER_SPECIAL");
                com.adjust.sdk.Adjust.trackEvent(adjustEvent);
            }
            IAPController.Instance.BuyPackage(currentInAppPackage, IAPController.PurchaseProFromScreen.LevelOverviewTeaserPopupSpecialPrice);
            base.gameObject.SetActive(false);
        }
        else
        {
            if (!Application.isEditor)
            {
                com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_TEASER_NORMAL");
                com.adjust.sdk.Adjust.trackEvent(adjustEvent);
            }
            IAPController.Instance.BuyPackage(currentInAppPackage, IAPController.PurchaseProFromScreen.LevelOverviewTeaserPopupNormalPrice);
            base.gameObject.SetActive(false);
        }
    }

    public void ActionOnCloseClicked()
    {
        base.gameObject.SetActive(false);
    }

    public void Init(int targetRank)
    {
        // For example, target rank 5 gives the localized title followed by " 5!".
        title.text = ScriptLocalization.Get("Level.OverView.ProTeaser.Title") + " " + targetRank + "!";
        if (BalancingController.Instance.IsSpecialOffer)
        {
            currentInAppPackage = BalancingController.Instance.SmallPackage;
        }
        else
        {
            currentInAppPackage = BalancingController.Instance.RegPackage;
        }
    }
}
