/*
 * Shows either a regular purchase button or a timed special-offer button each time the object is
 * enabled, with prices from BalancingController. The special offer needs both
 * BalancingController's offer flag and available server time, and its remaining seconds are the
 * offer end date minus the current server time. On most screens two coroutines then run: one
 * counts the time down once per second, and one cycles the description through localized texts
 * with fades. OnDisable stops both coroutines and the description tween.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using I2.Loc;

public class InAppButton : MonoBehaviour
{
    [SerializeField]
    private GameObject normalOfferButton;
    [SerializeField]
    private GameObject specialOfferButton;

    [SerializeField]
    private Text normalOfferButtonPriceText;

    [SerializeField]
    private Text specialOfferButtonSpecialTimeText;
    [SerializeField]
    private Text specialOfferButtonSpecialDescriptionText;
    [SerializeField]
    private Text specialOfferButtonSpecialPriceText;
    [SerializeField]
    private Text specialOfferButtonOldPriceText;

    /// <summary>
    /// Remaining offer time in whole seconds. OnEnable sets it and SetSpecialOfferTime decrements
    /// it; an end date already past gives zero or a negative value.
    /// </summary>
    private int specialOfferCounterInSeconds;

    #region MonoBehaviour

    private void OnEnable()
    {
        // Both buttons start hidden, and each branch below then shows exactly one of them.
        this.normalOfferButton.SetActive(false);
        this.specialOfferButton.SetActive(false);

        if (BalancingController.Instance.IsSpecialOffer)
        {
            if (TimeController.Instance.ServerTimeIsAvailable)
            {
                // Clears coroutines and tweens left from an earlier enable before new ones start,
                // so the countdown never runs twice.
                this.StopAllCoroutines();
                iTween.Stop(this.specialOfferButtonSpecialTimeText.gameObject);

                this.specialOfferButton.SetActive(true);
                this.specialOfferButtonSpecialPriceText.text = BalancingController.Instance.SmallPackagePrice;
                this.specialOfferButtonOldPriceText.text = BalancingController.Instance.RegPackagePrice;

                System.DateTime currentPstTime = TimeController.Instance.CurrentServerPSTTime;
                System.DateTime endDate = BalancingController.Instance.EndDate;
                System.TimeSpan diff = endDate.Subtract(currentPstTime);

                // The cast truncates, so a difference of 2 h 0 min 30.9 s gives 7230.
                this.specialOfferCounterInSeconds = (int)diff.TotalSeconds;
                this.specialOfferButtonSpecialTimeText.text = Helpers.GetTimeStringFromSeconds(this.specialOfferCounterInSeconds, true);

                // On the game breaker, the pro teaser screen or the pro teaser popup, the button
                // shows a fixed time and keeps its current description, with no countdown or text
                // rotation.
                if (GameState.Instance.CurrentGameScreen == GameState.GameScreen.GameBreaker
                    || GameState.Instance.CurrentGameScreen == GameState.GameScreen.ReBounceProTeaser
                    || PopupController.Instance.IsLevelOverviewRebounceProTeaserPopupActive())
                {
                    // The delayed call sets the description back to full alpha, which a fade cut
                    // short by OnDisable can leave lower.
                    this.Invoke("SetSpecialOfferDescriptionAlphaAfterDelay", 0.1f);
                }
                else
                {
                    this.specialOfferButtonSpecialDescriptionText.text = ScriptLocalization.Get("InAppPurchase.Button.Description.0", false);
                    this.Invoke("SetSpecialOfferDescriptionAlphaAfterDelay", 0.1f);
                    this.StartCoroutine(this.SetSpecialOfferTime());
                    this.StartCoroutine(this.PlaySpecialOfferButtonAnimation());
                }
            }
            else
            {
                this.ShowNormalOfferButton();
            }
        }
        else
        {
            this.ShowNormalOfferButton();
        }
    }

    private void OnDisable()
    {
        iTween.Stop(this.specialOfferButtonSpecialDescriptionText.gameObject);
        this.StopAllCoroutines();
    }

    #endregion

    private void ShowNormalOfferButton()
    {
        this.normalOfferButton.SetActive(true);
        this.normalOfferButtonPriceText.text = BalancingController.Instance.RegPackagePrice;
    }

    /// <summary>
    /// Shows the value and waits a second before decrementing, so a start of 3 shows 3, 2, 1 and
    /// ends. A start of 0 or less leaves the text that OnEnable set.
    /// </summary>
    private IEnumerator SetSpecialOfferTime()
    {
        while (this.specialOfferCounterInSeconds > 0)
        {
            this.specialOfferButtonSpecialTimeText.text = Helpers.GetTimeStringFromSeconds(this.specialOfferCounterInSeconds, true);
            yield return new WaitForSeconds(1);
            this.specialOfferCounterInSeconds--;
        }
    }

    /// <summary>
    /// After key 0, set in OnEnable, each pass shows key 1, 2, 3, 4 and then 0 again, cycling every
    /// five passes. Each pass waits 3 s, fades out over 0.5 s, swaps the text, waits one frame, and
    /// starts a 0.5 s fade in that runs during the next wait.
    /// </summary>
    private IEnumerator PlaySpecialOfferButtonAnimation()
    {
        int localizationCounter = 1;
        int maxLocalizationCount = 4;

        while (true)
        {
            iTween.Stop(this.specialOfferButtonSpecialTimeText.gameObject);

            yield return new WaitForSeconds(3.0f);

            // onupdatetarget sends the updates to this object, where
            // SetSpecialOfferDescriptionAlpha lives, while the tween itself runs on the
            // description text's object.
            iTween.ValueTo(
                this.specialOfferButtonSpecialDescriptionText.gameObject,
                iTween.Hash(
                    "from", this.specialOfferButtonSpecialDescriptionText.color.a,
                    "to", 0f,
                    "time", 0.5f,
                    "onupdate", "SetSpecialOfferDescriptionAlpha",
                    "onupdatetarget", this.gameObject
                ));

            yield return new WaitForSeconds(0.5f);

            iTween.Stop(this.specialOfferButtonSpecialTimeText.gameObject);
            this.specialOfferButtonSpecialDescriptionText.text = ScriptLocalization.Get("InAppPurchase.Button.Description." + localizationCounter, false);

            // Wraps from 4 back to 0, so the next pass shows key 0 and the one after it key 1.
            if (localizationCounter == maxLocalizationCount)
            {
                localizationCounter = 0;
            }
            else
            {
                localizationCounter++;
            }

            yield return new WaitForEndOfFrame();

            iTween.ValueTo(
                this.specialOfferButtonSpecialDescriptionText.gameObject, 
                iTween.Hash(
                    "from", this.specialOfferButtonSpecialDescriptionText.color.a,
                    "to", 1f,
                    "time", 0.5f, 
                    "onupdate", "SetSpecialOfferDescriptionAlpha", 
                    "onupdatetarget", this.gameObject
                ));
        }
    }

    #region Special Offer Description

    private void SetSpecialOfferDescriptionAlphaAfterDelay()
    {
        this.SetSpecialOfferDescriptionAlpha(1);
    }

    /// <summary>
    /// Changes only the alpha of the description text's colour.
    /// </summary>
    private void SetSpecialOfferDescriptionAlpha(float alpha)
    {
        Color color = this.specialOfferButtonSpecialDescriptionText.color;
        color.a = alpha;
        this.specialOfferButtonSpecialDescriptionText.color = color;
    }

    #endregion
}
