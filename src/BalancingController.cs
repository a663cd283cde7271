/*
 * Holds tunable game values that start from inspector defaults and can be overwritten from
 * balancing JSON: ad frequency, interstitial priority, discount packages, special-offer end date
 * and energy recovery time. Start asks ServerCommunicationController for the data, and ParseJSON
 * copies fields from a JSONObject into these values. Package prices are looked up through
 * IAPController both in ParseJSON and when the store reports it is initialised. Each lookup uses
 * the package names current at that moment.
 */
using UnityEngine;
using System.Collections.Generic;

public class BalancingController : MonoBehaviour {

    public static BalancingController Instance;

    /// <summary>
    /// Read from adsLevelCount.repeat in ParseJSON.
    /// </summary>
    public bool Repeat;

    /// <summary>
    /// Resolved from SmallPackageName by IAPController.GetPackage during ParseJSON.
    /// </summary>
    public IAPController.Package SmallPackage;
    public string SmallPackageName;
    /// <summary>
    /// Display price string, filled by GetPackagePrice using SmallPackageName.
    /// </summary>
    public string SmallPackagePrice;

    public IAPController.Package RegPackage = IAPController.Package.Special3;
    public string RegPackageName = "RebounceSpecial3";
    /// <summary>
    /// Defaults used until ParseJSON or the store callback replaces them.
    /// </summary>
    public string RegPackagePrice = "3,99 €";

    /// <summary>
    /// Replaced in full by adsLevelCount.rounds, but only when that field is an array.
    /// </summary>
    public List<int> AdsLevelCount = new List<int>() { 2, 4, 8, 16 };

    /// <summary>
    /// Filled from adsLevelCount.priorityList; stays empty until then.
    /// </summary>
    public List<InterstitialController.InterstitialType> PriorityList = new List<InterstitialController.InterstitialType>();

    public int AdsMinSessionCount = 2;

    public bool IsSpecialOffer = false;
    /// <summary>
    /// Set only when the payload marks a special offer and carries all six end_date parts.
    /// </summary>
    public System.DateTime EndDate;

    /// <summary>
    /// 1500 seconds is 25 minutes; ParseJSON passes the same value as the default for
    /// energyRecoveryTime.
    /// </summary>
    public int RecoverEnergySlotDurationInSeconds = 1500;

    public int ScoreToReachForGoldfeverUser = 1000;

    public UrlShortener ShortenerService;

    private LocationInfo gpsData;
    private int maxAttempts = 0;

	// Use this for initialization
	void Awake () {
        Instance = this;
	}

    void OnEnable()
    {
        IAPController.OnStoreControllerInitialized += HandleOnStoreControllerInitialized;
    }

    void OnDisable()
    {
        IAPController.OnStoreControllerInitialized -= HandleOnStoreControllerInitialized;
    }

    /// <summary>
    /// Runs when IAPController raises OnStoreControllerInitialized while this component is enabled,
    /// and refreshes both prices by the names current at that moment.
    /// </summary>
    void HandleOnStoreControllerInitialized()
    {
        DebugController.Log("small package: " + SmallPackageName);
        DebugController.Log("high package: " + RegPackageName);

        IAPController.Instance.GetPackagePrice(ref SmallPackagePrice, SmallPackageName);
        IAPController.Instance.GetPackagePrice(ref RegPackagePrice, RegPackageName);

        DebugController.Log("low price: " + SmallPackagePrice + " high price: " + RegPackagePrice);
    }

    void Start()
    {
        // Requests balancing data once at start; TriggerLoadBalancing repeats the request on
        // demand.
        ServerCommunicationController.Instance.GetBalancingData();
        maxAttempts = 100;
    }

    public void ParseJSON(JSONObject json)
    {
        // goldfeverTarget
        json.GetField(ref ScoreToReachForGoldfeverUser, "goldfeverTarget", 1000);

        // adsMinSessionCount
        json.GetField(ref AdsMinSessionCount, "adsMinSessionCount", 2);

        // url shortener service
        int shortener = 0;
        json.GetField(ref shortener, "shortenerService", 2);
        // The number is cast to the UrlShortener enum without a range check, so a value with no
        // named member is kept as a bare number.
        ShortenerService = (UrlShortener)shortener;

        // A payload missing "adsLevelCount" or "shopDiscountPackage" reads it as an empty object,
        // so its values stay as they are and the fields after it are still read.
        JSONObject ads = json.GetField("adsLevelCount") ?? new JSONObject(JSONObject.Type.OBJECT);
        // A missing field reads as null here, and the null checks below then leave the lists as
        // they were.
        JSONObject numbers = ads.GetField("rounds");
        ads.GetField(ref Repeat, "repeat");

        if (numbers != null && numbers.IsArray)
        {
            AdsLevelCount.Clear();
            foreach (var number in numbers.list)
            {
                // Each value is truncated to int, so 2.9 would become 2. Rounds [3, 6, 12] gives
                // AdsLevelCount {3, 6, 12}.
                AdsLevelCount.Add((int)number.n);
            }
        }

        // priorityList
        JSONObject priorityList = ads.GetField("priorityList");

        if (priorityList != null && priorityList.IsArray)
        {
            PriorityList.Clear();

            InterstitialController.InterstitialType priority;

            foreach (var priorityItem in priorityList.list)
            {
                // Any item other than "advert" or "social", a non-string one included, becomes
                // inhouse. For example, ["social", "video"] gives {social, inhouse}.
                switch (priorityItem.str)
                {
                    case "advert":
                        priority = InterstitialController.InterstitialType.advert;
                        break;
                    case "social":
                        priority = InterstitialController.InterstitialType.social;
                        break;
                    case "inhouse":
                    default:
                        priority = InterstitialController.InterstitialType.inhouse;
                        break;
                }

                PriorityList.Add(priority);
            }
        }

        // discount package
        JSONObject shopDiscountPackage = json.GetField("shopDiscountPackage") ?? new JSONObject(JSONObject.Type.OBJECT);
        // Each name is read before GetPackage and GetPackagePrice use it, so both calls see the
        // name from this payload, or the old name when the key is absent.
        shopDiscountPackage.GetField(ref SmallPackageName, "low");
        IAPController.Instance.GetPackage(ref SmallPackage, SmallPackageName);

        shopDiscountPackage.GetField(ref RegPackageName, "default");
        IAPController.Instance.GetPackage(ref RegPackage, RegPackageName);

        shopDiscountPackage.GetField(ref IsSpecialOffer, "special_offer");

        DebugController.Log("small package: " + SmallPackageName);
        DebugController.Log("high package: " + RegPackageName);

        // A failing price lookup is logged and parsing continues, so the special-offer date and
        // the energy time are still read.
        try
        {
            IAPController.Instance.GetPackagePrice(ref SmallPackagePrice, SmallPackageName);
            IAPController.Instance.GetPackagePrice(ref RegPackagePrice, RegPackageName);

        }
        catch (System.Exception)
        {
            DebugController.Log("Failed to load prices!");
        }

        if (IsSpecialOffer)
        {
            JSONObject endDateObj = shopDiscountPackage.GetField("end_date");
            // Without an end date, or with a part of it missing, the end date stays as it is.
            if (endDateObj != null && endDateObj.IsObject)
            {
                JSONObject endYear = endDateObj.GetField("year");
                JSONObject endMonth = endDateObj.GetField("month");
                JSONObject endDay = endDateObj.GetField("day");
                JSONObject endHour = endDateObj.GetField("hour");
                JSONObject endMinute = endDateObj.GetField("minute");
                JSONObject endSeconds = endDateObj.GetField("seconds");

                if (endYear != null && endMonth != null && endDay != null && endHour != null && endMinute != null && endSeconds != null)
                {
                    // Each part is truncated to int. An out-of-range part, such as month 13, makes
                    // the DateTime constructor throw, which ends ParseJSON before
                    // energyRecoveryTime is read.
                    EndDate = new System.DateTime((int)endYear.n, (int)endMonth.n, (int)endDay.n, (int)endHour.n, (int)endMinute.n, (int)endSeconds.n);
                }
            }
        }

        json.GetField(ref RecoverEnergySlotDurationInSeconds, "energyRecoveryTime", 1500);
    }

    /// <summary>
    /// Runs from the component's context menu. It only sends the request, so the log line does not
    /// mean the data has arrived.
    /// </summary>
    [ContextMenu("Trigger load balancing")]
    public void TriggerLoadBalancing()
    {
        ServerCommunicationController.Instance.GetBalancingData();
        DebugController.Log("Balancing loaded!");
    }
}
