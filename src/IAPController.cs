using UnityEngine;
using System;

using UnityEngine.Purchasing;

  

public class IAPController : MonoBehaviour, IStoreListener
{
  ////////////////////////////////////////////////////////////////////////////////////////////////////////////
  // OnStoreControllerInitializedHandler.
  ////////////////////////////////////////////////////////////////////////////////////////////////////////////
  public delegate void OnStoreControllerInitializedHandler();
  public static event OnStoreControllerInitializedHandler OnStoreControllerInitialized;
  ////////////////////////////////////////////////////////////////////////////////////////////////////////////
  // Enum & Vars.
  ////////////////////////////////////////////////////////////////////////////////////////////////////////////
    public enum PurchaseProFromScreen { GameBreakerNormalPrice, GameBreakerSpecialPrice, LevelOverviewTeaserPopupNormalPrice, LevelOverviewTeaserPopupSpecialPrice, LevelOverviewNormalPrice, LevelOverviewSpecialPrice, InHouseInterstitialNormalPrice, InHouseInterstitialSpecialPrice, None}
    // Static singleton property.
  public static IAPController Instance;
  public bool PlayerHasProVersion;

    //For Analytics
    private PurchaseProFromScreen purchaseProFromScreen;

  /// <summary>
  /// The source screen is stored before the purchase starts, because ProcessPurchase and
  /// OnPurchaseFailed read it when the store answers asynchronously.
  /// </summary>
  public void BuyPackage(Package package, PurchaseProFromScreen fromScreen)
  {
        purchaseProFromScreen = fromScreen;

        string packageId = string.Empty;

        switch (package)
        {
            case Package.Special1:

                    BuyProductID(idPackageSpecial1);
                    packageId = idPackageSpecial1;

                break;

            case Package.Special2:

                    BuyProductID(idPackageSpecial2);
                    packageId = idPackageSpecial2;
               
                break;

            case Package.Special3:

                BuyProductID(idPackageSpecial3);
                packageId = idPackageSpecial3;

                break;
        }

        string price = string.Empty;
        // The price stays empty when the store is not initialized or the id is unknown.
        // BuyProductID returns before the store answers, so the lookup here does not wait for the
        // purchase.
        GetPackagePrice(ref price, packageId);

        AnalyticsController.Instance.LogEvent("StartBuy_" + package, "FromScreen", purchaseProFromScreen.ToString(), "Price", price);
    }

    /// <summary>
    /// A name matching none of the ids leaves the caller's package unchanged.
    /// </summary>
    public void GetPackage(ref Package package, string packageName)
    {
        if (packageName == idPackageSpecial1)
        {
            package = Package.Special1;
        }
        else if (packageName == idPackageSpecial2)
        {
            package = Package.Special2;
        }
        else if(packageName == idPackageSpecial3)
        {
            package = Package.Special3;
        }
    }

    public void GetPackagePrice(ref string price, string productId)
    {
        if (m_StoreController != null && m_StoreController.products != null)
        {
            var product = m_StoreController.products.WithID(productId);

            if (product != null)
            {
                DebugController.Log("m_StoreController: " + m_StoreController + " product: " + product);
                DebugController.Log("product.metadata: " + product.metadata);
                price = product.metadata.localizedPriceString;
            }
        }
    }

  public void RestorePurchases()
  {
    // If Purchasing has not yet been set up ...
    if (!IsInitialized())
    {
      // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
      DebugController.Log("RestorePurchases FAIL. Not initialized.");
      return;
    }

    // If we are running on an Apple device ... 
    if (Application.platform == RuntimePlatform.IPhonePlayer ||
        Application.platform == RuntimePlatform.OSXPlayer)
    {
      // ... begin restoring purchases
      DebugController.Log("RestorePurchases started ...");

      // Fetch the Apple store-specific subsystem.
      var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
      // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
      // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
      apple.RestoreTransactions((result) => {
        // The first phase of restoration. If no more responses are received on ProcessPurchase then 
        // no purchases are available to be restored.
        DebugController.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
      });
    }
    else
    {
      // We are not running on an Apple device. No work is necessary to restore purchases.
      DebugController.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
    }
  }


  //  
  // --- IStoreListener
  //

  public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
  {
    // Purchasing has succeeded initializing. Collect our Purchasing references.
    DebugController.Log("OnInitialized: PASS");

    // Overall Purchasing system, configured with products for this application.
    m_StoreController = controller;
    // Store specific subsystem, for accessing device-specific store features.
    m_StoreExtensionProvider = extensions;    

    // Listeners run only after both store references are set, so IsInitialized is already true for
    // them.
    if (OnStoreControllerInitialized != null)
    {
      OnStoreControllerInitialized();
    }
  }


  public void OnInitializeFailed(InitializationFailureReason error)
  {
    // Purchasing set-up has not succeeded. Check InitializationFailureReason error for reason.
    DebugController.Log("OnInitializeFailed InitializationFailureReason:" + error);
    AnalyticsController.Instance.LogEvent("PurchaseInitFailed", "ErrorType", error.ToString(), true);
  }

   /// <summary>
   /// The reward is written to PlayerPrefs and saved before Complete is returned. Once Complete is
   /// returned, Unity IAP treats the transaction as finished and does not deliver it again.
   /// </summary>
   public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
   {
       //map product to internal product id
       if (String.Equals(args.purchasedProduct.definition.id, idPackageSpecial1, StringComparison.Ordinal))
       {
           DebugController.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

       }
        else if (String.Equals(args.purchasedProduct.definition.id, idPackageSpecial2, StringComparison.Ordinal))
        {
            DebugController.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        }
        else if (String.Equals(args.purchasedProduct.definition.id, idPackageSpecial3, StringComparison.Ordinal))
        {
            DebugController.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

        }
       else
        {
            DebugController.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
            AnalyticsController.Instance.LogEvent("PurchaseProcessFailed", "UnrecognizedProduct", args.purchasedProduct.definition.id, true);
        }

        //Analytics------------------------------------
        Package package;

        // The package named in analytics comes from BalancingController's current offer, not from
        // the product that was bought.
        if (BalancingController.Instance.IsSpecialOffer)
        {
            package = BalancingController.Instance.SmallPackage;
        } else
        {
            package = BalancingController.Instance.RegPackage;
        }

        // Adjust gets an event only for purchases started through BuyPackage, outside the editor.
        // The screen value stays set from the last BuyPackage call, since nothing here resets it.
        if (purchaseProFromScreen != PurchaseProFromScreen.None && !Application.isEditor)
        {
            var adjustEvent = new com.adjust.sdk.AdjustEvent(string.Empty);
            
            // A localized price string of 4 characters or fewer is logged as FinishedBuy_Fraud.
            // "$0.99" has 5 characters and takes the normal path.
            if (args.purchasedProduct.metadata.localizedPriceString.Length > 4)
            {
                AnalyticsController.Instance.LogEvent(
                    "FinishedBuy_" + package, "FromScreen", 
                    purchaseProFromScreen.ToString(), 
                    "Price", args.purchasedProduct.metadata.localizedPriceString);

                // Every screen value except None has a case, and None never reaches this switch,
                // so the empty-token event is always replaced.
                switch (purchaseProFromScreen)
                {
                    case PurchaseProFromScreen.GameBreakerNormalPrice:
                        adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_1");
                        break;

                    case PurchaseProFromScreen.GameBreakerSpecialPrice:
                        adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_2");
                        break;

                    case PurchaseProFromScreen.InHouseInterstitialNormalPrice:
                        adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_3");
                        break;

                    case PurchaseProFromScreen.InHouseInterstitialSpecialPrice:
                        adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_4");
                        break;

                    case PurchaseProFromScreen.LevelOverviewNormalPrice:
                        adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_5");
                        break;

                    case PurchaseProFromScreen.LevelOverviewSpecialPrice:
                        adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_6");
                        break;

                    case PurchaseProFromScreen.LevelOverviewTeaserPopupNormalPrice:
                        adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_7");
                        break;

                    case PurchaseProFromScreen.LevelOverviewTeaserPopupSpecialPrice:
                        adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_8");
                        break;
                }

                // Set amount and currency code of the event.
                adjustEvent.setRevenue((double)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                // Query the native market transaction ID.
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    adjustEvent.setTransactionId(args.purchasedProduct.transactionID);

                    // Set the verified receipt. Mandatory for purchase verification.
                    adjustEvent.setReceipt(args.purchasedProduct.receipt, args.purchasedProduct.transactionID);
                }
            }
            else
            {
                AnalyticsController.Instance.LogEvent(
                    "FinishedBuy_Fraud", "FromScreen",
                    purchaseProFromScreen.ToString(),
                    "Price", args.purchasedProduct.metadata.localizedPriceString);

                adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_FRAUD");
            }
            
            // Track the event.
            com.adjust.sdk.Adjust.trackEvent(adjustEvent);
        }
        //---------------------------------

        // Reward Player
        PlayerHasProVersion = true;
       
        // The key must match the one LoadValues reads.
        PlayerPrefs.SetInt("hasPlayerProVersion", 1);
        PlayerPrefs.Save();
        // Marks the InApp energy reward as earned. OnPurchaseFailed sets the same flag to false.
        EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.InApp, true);

        LevelController.Instance.UnlockAllCategories();
        return PurchaseProcessingResult.Complete;
   }


  /// <summary>
  /// Purchase failure clears the InApp energy reward flag and logs the failure with the same
  /// offer-based package as a success.
  /// </summary>
  public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
  {
    // A product purchase attempt did not succeed. Check PurchaseFailureReason for more detail.
    DebugController.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    EnergyController.Instance.SetEnergyRecoverReward(EnergyController.EnergyRecoverType.InApp, false);

        //Analytics
        Package package;

        if (BalancingController.Instance.IsSpecialOffer)
        {
            package = BalancingController.Instance.SmallPackage;
        }
        else
        {
            package = BalancingController.Instance.RegPackage;
        }

        AnalyticsController.Instance.LogEvent(
            "FailedBuy_" + package, "FromScreen",
            purchaseProFromScreen.ToString(),"Price",
            product.metadata.localizedPriceString,
            "FailureReason", failureReason.ToString());

    }


  // --------------------------

  private static IStoreController m_StoreController;          // The Unity Purchasing system.
  /// <summary>
  /// Both references are static, so a new IAPController keeps the initialized store. Start only
  /// initializes while m_StoreController is null.
  /// </summary>
  private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    /// <summary>
    /// These internal ids are what ProcessPurchase and GetPackage compare against, using ordinal
    /// comparison.
    /// </summary>
    private static string idPackageSpecial1 = "RebounceSpecial1";
    private static string idPackageSpecial2 = "RebounceSpecial2";
    private static string idPackageSpecial3 = "RebounceSpecial3";

    // Store specific product identifiers.
    // This must match the product identifier you specify when creating the In App Purchase in the stores
    private static string storeIdPackageSpecial1 = "rebounce.special.1";
    /// <summary>
    /// Each store id is registered under the same name for both the Apple and Google stores.
    /// </summary>
    private static string storeIdPackageSpecial2 = "rebounce.special.2";
    private static string storeIdPackageSpecial3 = "rebounce.special.3";

    public enum Package { Special1, Special2, Special3 }

  public void LoadValues()
  {
    PlayerHasProVersion = (PlayerPrefs.GetInt("hasPlayerProVersion", 0) == 1);
  }

  void Awake()
  {
    // The last IAPController to awake replaces any earlier one as Instance.
    Instance = this;

        //initialize PurchaseProFromScreen
        purchaseProFromScreen = PurchaseProFromScreen.None;
  }

  // Use this for initialization
  void Start()
  {
    if (m_StoreController == null)
    {
      InitializePurchasing();
    }
  }

  void InitializePurchasing()
  {
    if (IsInitialized())
    {
      return;
    }

    var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

    // Add products to be purchasable.
    builder.AddProduct(idPackageSpecial1, ProductType.NonConsumable, new IDs()
    {
        { storeIdPackageSpecial1, AppleAppStore.Name },
        { storeIdPackageSpecial1, GooglePlay.Name },
    });

    builder.AddProduct(idPackageSpecial2, ProductType.NonConsumable, new IDs()
    {
      { storeIdPackageSpecial2, AppleAppStore.Name },
      { storeIdPackageSpecial2, GooglePlay.Name },
    });

    builder.AddProduct(idPackageSpecial3, ProductType.NonConsumable, new IDs()
    {
        { storeIdPackageSpecial3, AppleAppStore.Name },
        { storeIdPackageSpecial3, GooglePlay.Name },
    });

    // Initialization is asynchronous. Success arrives in OnInitialized and failure in
    // OnInitializeFailed.
    UnityPurchasing.Initialize(this, builder);
  }


  private bool IsInitialized()
  {
    // Only say we are initialized if both the Purchasing references are set.
    return m_StoreController != null && m_StoreExtensionProvider != null;
  }


  /// <summary>
  /// Any exception from the lookup or the purchase start is logged and sent to analytics, not
  /// rethrown to BuyPackage.
  /// </summary>
  void BuyProductID(string productId)
  {
    // If Purchasing has been initialized ...
    try
    {
      if (IsInitialized())
      {
        
                // ... look up the Product reference with the general product identifier and the Purchasing system's products collection.
                Product product = m_StoreController.products.WithID(productId);

        // If the look up found a product for this device's store and that product is ready to be sold ... 
        if (product != null && product.availableToPurchase)
        {
          DebugController.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
          // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
          m_StoreController.InitiatePurchase(product);
        }
        else
        {     
                    DebugController.Log ("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                    AnalyticsController.Instance.LogEvent("PurchaseNotAvailable");
        }
      }
      else
      {
        // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or retrying initiailization.
        DebugController.Log("BuyProductID FAIL. Not initialized.");
        AnalyticsController.Instance.LogEvent("PurchaseInitFailed");
      }
    } catch (System.Exception e) {
          DebugController.Log("BuyProductID: FAIL. Exception during purchase. " + e);
          AnalyticsController.Instance.LogEvent("PurchaseExeption", "ErrorType", e.ToString(), true);
    }
  }


}
