/*
 * Connects the shared purchase-manager interface to Google Play billing through the Prime31 plugin
 * and adds a server check of each purchase. Init starts billing, and once billing is supported,
 * any product IDs requested earlier are queried. The first successful inventory query stores the
 * user's purchases and the SKU details, subscribes the purchase and consume listeners, and reports
 * the product list. Later inventory queries, such as the one after the app resumes, go to promo
 * handlers that grant and consume purchases without a developer payload. A store purchase is
 * queued and sent to InAppPurchase.VerifyPurchase, counts as a success only when Receive gets a
 * passing result, and is consumed afterwards if its payload marks it consumable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using Cytera.DI;

public class AndroidInApps : PurchaseManager
{
    private const string ANDROID_APP_BILLING_PUBLIC_KEY = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
    /// <summary>
    /// Passed as the developer payload when a purchase starts and compared later to decide
    /// consumption; a purchase with an empty payload was not started by Purchase and is handled as
    /// a promo.
    /// </summary>
    private const string CONSUMABLE = "consumable";
    private const string NO_CONSUMABLE = "noconsumable";

    // Major flags.
    private bool initialized = false;
    /// <summary>
    /// Set by the first successful inventory query; it gates Purchase and listener subscription,
    /// and it routes every later query to the promo handlers.
    /// </summary>
    private bool inventoryQueried = false;
    /// <summary>
    /// Guards against adding the purchase and consume handlers twice, since OnEnable and
    /// queryInventorySucceededEvent can both subscribe.
    /// </summary>
    private bool listenersSubscribed = false;

    // Background pause check
    private bool fromPause = false;

    // SkusName to query
    private string[] skusToQuery;

    // User purchases retrieved from the store
    private List<GooglePurchase> purchasesQueried;

    // SkusData retrieved from the store
    private List<GoogleSkuInfo> skusQueried;

    // Last valid InApp Id
    private string lastValidInAppId;

    // Queue to purchase verifications sent
    private Queue<GooglePurchase> pendingValidations = new Queue<GooglePurchase>();

    /*
     * Unity API methods
     */

    void OnEnable()
    {
        // Does nothing until billing is initialized and inventory has been queried; after that,
        // re-enabling the component subscribes the handlers again.
        SubscribeListeners();
    }

    void OnDisable()
    {
        UnsubscribeListeners();
    }

    /// <summary>
    /// On resume, the inventory is queried again if billing is ready, which goes through the promo
    /// handlers; it is skipped while purchaseInProgress is set, and that flag is cleared by the
    /// purchase success and failure handlers.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (!pause)
            fromPause = true;

        if (fromPause)
        {
            if (initialized)
            {
                if (!Singleton<InAppsManager>.Instance.purchaseInProgress)
                    QueryInventory(skusToQuery);
            }

            fromPause = false;
        }
    }

    /*
     * G-Play In-App initial methods
     */

    public override void Init()
    {
		if (Debug.isDebugBuild)
            GoogleIAB.enableLogging(true);
        else 
            GoogleIAB.enableLogging(false);
     

        // Subscribed before GoogleIAB.init so the result is caught; both handlers remove
        // themselves, since only one of the two events fires.
        GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;

        GoogleIAB.init(ANDROID_APP_BILLING_PUBLIC_KEY);
        InAppPurchase.Init(gameObject.name);
    }

    private void QueryInventory(string[] skus)
    {
        // A null or empty array only logs an error, and no failure is raised to the caller.
        if (skus != null && skus.Length > 0)
        {
            // The first query goes to the handlers that report the product list; once inventory is
            // known, later queries only run the promo restore.
            if (!inventoryQueried)
            {
                GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
                GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            }
            else
            {
                GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEventPromo;
                GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEventPromo;
            }
            GoogleIAB.queryInventory(skus);
        }
        else
        {
            Debug.LogError("AndroidInApps, skus array is null or its length is zero");
        }
    }

    private void SubscribeListeners()
    {
        if (initialized && inventoryQueried && !listenersSubscribed)
        {
            GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
            listenersSubscribed = true;
        }
    }

    private void UnsubscribeListeners()
    {
        if (listenersSubscribed)
        {
            GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
            listenersSubscribed = false;
        }
    }

    /*
     * G-Play In-App callbacks
     */

    void billingSupportedEvent()
    {
        // Product IDs requested before billing was ready are queried now.
        initialized = true;
        GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;

        if (skusToQuery != null)
        {
            QueryInventory(skusToQuery);
        }
    }

    void billingNotSupportedEvent(string error)
    {
        GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;

        if (Debug.isDebugBuild)
            Debug.LogError("AndroidInApps, billing not supported: " + error);

        // The billing service is unbound and the component is disabled; initialized stays false,
        // so every later Purchase fails at once.
        GoogleIAB.unbindService();
        enabled = false;
    }

    void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        // Set before SubscribeListeners, which checks this flag.
        inventoryQueried = true;
        GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;

        // Save data queried
        this.purchasesQueried = purchases;
        this.skusQueried = skus;

        SubscribeListeners();

        // The product list is built from the SKU details only, while the purchases are kept for
        // RestorePurchases and IsAValidInApp uses the SKUs.
        List<StoreProductData> storeProductList = new List<StoreProductData>(skus.Count);
        for (int i = 0, count = skus.Count; i < count; i++)
        {
            storeProductList.Add( new StoreProductData(skus[i]) );
        }

        RaiseOnProductListReceived(storeProductList);
    }

    void queryInventoryFailedEvent(string error)
    {
        GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;

        if (Debug.isDebugBuild)
            Debug.LogError("AndroidInApps, query inventory failed: " + error);

        RaiseOnProductListRequestFailed(error);
    }

    void queryInventorySucceededEventPromo(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {

        GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEventPromo;
        GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEventPromo;

        // Only the purchases are used, and the SKU details from this query are dropped.
        RestorePurchasesPromo(purchases);
    }

    void queryInventoryFailedEventPromo(string error)
    {
        GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEventPromo;
        GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEventPromo;

        if (Debug.isDebugBuild)
            Debug.LogError("AndroidInApps, query inventory failed: " + error);
    }

    void RestorePurchasesPromo(List<GooglePurchase> purchases)
    {
        if (purchases != null && purchases.Count > 0)
        {
            for (int i = 0, count = purchases.Count; i < count; i++)
            {
                if (purchases[i] != null && !string.IsNullOrEmpty(purchases[i].productId))
                {
                    // Only purchases with an empty payload are granted here; purchases started by
                    // Purchase always carry a payload.
                    if (string.IsNullOrEmpty(purchases[i].developerPayload))
                    {
                        RetrievePromoInAppAndConsume(purchases[i]);
                    }
                }
            }
        }
    }

    void purchaseSucceededEvent(GooglePurchase purchase)
    {
        // Cleared as soon as the store reports success, before the server check finishes.
        Singleton<InAppsManager>.Instance.purchaseInProgress = false;

        // Validate purchase on DI Server
        pendingValidations.Enqueue(purchase);
        VerifyPendingPurchases();

        if (Debug.isDebugBuild)
            Debug.Log("purchaseSucceededEvent: " + purchase);
    }

    protected void VerifyPendingPurchases()
    {
        Debug.Log("InAppPurchasesSystemAndroid - VerifyPendingPurchases...");
        if (pendingValidations.Count > 0)
        {
            Debug.Log("InAppPurchasesSystemAndroid - VerifyPendingPurchases... START");
            // The head stays in the queue until Receive removes it, so responses are matched to
            // purchases in queue order.
            GooglePurchase purchase = pendingValidations.Peek();
            // The server gets the purchase's original JSON and its signature for the check.
            InAppPurchase.VerifyPurchase(new Dictionary<string, object>() {
                { "platform", "googlePlayV3" },
                { "appId", "YOUR_ANDROID_APP_ID"},
                { "signedData", purchase.originalJson },
                { "signature", purchase.signature }
            });
            Debug.Log("InAppPurchasesSystemAndroid - VerifyPendingPurchases... OK");
        }
    }
		
    /// <summary>
    /// Handles one verification response and pairs it with the oldest queued purchase.
    /// </summary>
    public void Receive(string responseFromLibrary)
    {
        Debug.Log("InAppPurchasesSystemAndroid - Receive - responseFromLibrary: " + responseFromLibrary);
        Dictionary<string, object> verificationResult = InAppPurchase.VerificationResult(responseFromLibrary);

        string errorMessage = string.Empty;
        bool success = false;
        int errorCode = -1;

        GooglePurchase purchase = pendingValidations.Dequeue();

        if (verificationResult != null)
        {
            // Codes 0 and 2010 count as success, and any other code becomes the error message; a
            // null result gives "NULL response", and int.Parse throws if the code is not numeric.
            errorCode = int.Parse(verificationResult["code"].ToString());
            if (errorCode == 2010 || errorCode == 0)
            {
                success = true;
            }
            else
            {
                errorMessage = verificationResult["code"].ToString();
            }
        }
        else
        {
            errorMessage = "NULL response";
        }

        if (success)
        {
            Debug.Log("[InAppPurchasesSystemAndroid] purchase verification SUCCESS - " + purchase.productId);

            // Purchase succeeded
            RaiseOnPurchaseSuccess(new StoreTransactionData(purchase));

            // Consume if purchase is consumable
            if (purchase.developerPayload == CONSUMABLE)
            {
                // Only purchases with the consumable payload are consumed, and that happens after
                // success has been raised.
                GoogleIAB.consumeProduct(purchase.productId);
            }

            PurchaseVerified(purchase);
        }
        else
        {
            Debug.Log("[InAppPurchasesSystemAndroid] purchase verification FAIL - " + errorMessage);
            RaiseOnPurchaseFailed(purchase.productId, "verification failed: " + errorMessage);
        }

        // Sends the next queued purchase, if any, for verification.
        VerifyPendingPurchases();
    }

    private void PurchaseVerified(GooglePurchase purchase)
    {
        InAppConfig inAppConfig = AppConfig.Instance.GetInAppById(purchase.productId);

        // Uses the same currency, country and level fallbacks as the Amazon path, but reports
        // inAppConfig.price.
        AnalyticsManager.Instance.PaymentAction(
                                    (string.IsNullOrEmpty(InAppsManager.Instance.currencyCode)) ? "USD" : InAppsManager.Instance.currencyCode,
                                    (string.IsNullOrEmpty(InAppsManager.Instance.countryCode)) ? "US" : InAppsManager.Instance.countryCode,
				                    (inAppConfig.price).ToString(), inAppConfig.id,
                                    1,
                                    "gold_coins",
                                    InAppsManager.context,
                                    (Level.Instance.SelectedLevel != null) ? Level.Instance.SelectedLevel.AnalyticsCodifiedIndex() : 0);
    }

    void purchaseFailedEvent(string error, int response)
    {
        // The store callback carries no product ID, so the failure is reported under the ID of the
        // last purchase started.
        RaiseOnPurchaseFailed(lastValidInAppId, error + ", response: " + response);
        Singleton<InAppsManager>.Instance.purchaseInProgress = false;

        if (Debug.isDebugBuild)
            Debug.Log("purchaseFailedEvent: " + error + ", response: " + response);
    }

    void consumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        if (Debug.isDebugBuild)
            Debug.Log("consumePurchaseSucceededEvent: " + purchase);
    }

    void consumePurchaseFailedEvent(string error)
    {
        if (Debug.isDebugBuild)
            Debug.Log("consumePurchaseFailedEvent: " + error);
    }

    /*
     * Public API
     */

    public override void RequestProductData(string[] productIDs, PurchaseManager.ProductListReceivedDelegate completionHandler = null)
    {
        _productListReceivedAction = completionHandler;

        // Before billing is ready the IDs are only stored, and billingSupportedEvent queries them;
        // after the first inventory query, this call reaches the promo handlers instead of
        // reporting a product list.
        if (initialized)
        {
            QueryInventory(productIDs);
        }
        else
        {
            skusToQuery = productIDs;
        }
    }

    public override void Purchase(string inapp, PurchaseManager.PurchaseCompletionDelegate callback, bool consumable = true)
    {
        _purchaseCompletionAction = callback;

        // The purchase needs billing ready, inventory queried and an ID found by IsAValidInApp;
        // otherwise it fails at once under the requested ID.
        if (initialized && inventoryQueried && IsAValidInApp(inapp))
        {
            lastValidInAppId = inapp;
            Singleton<InAppsManager>.Instance.purchaseInProgress = true;
            // The consumable flag becomes the developer payload that Receive and RestorePurchases
            // check later.
            GoogleIAB.purchaseProduct(inapp, consumable ? CONSUMABLE : NO_CONSUMABLE);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.LogError("AndroidInApps, initialized: " + initialized + ", inventoryQueried: " + inventoryQueried + ", inapp valid?: " + inapp);

            RaiseOnPurchaseFailed(inapp, "purchase failed");
        }
    }

    public override void RestorePurchases()
    {
        // Works from the purchases stored by the first inventory query without asking the store
        // again. Purchases with the consumable payload are consumed without raising success, those
        // with the non-consumable payload are skipped, and those with an empty payload are granted
        // as promos.
        if (purchasesQueried != null && purchasesQueried.Count > 0)
        {
            for (int i = 0, count = purchasesQueried.Count; i < count; i++)
            {
                if (purchasesQueried[i] != null && !string.IsNullOrEmpty(purchasesQueried[i].productId))
                {
                    if (!string.IsNullOrEmpty(purchasesQueried[i].developerPayload))
                    {
                        if (purchasesQueried[i].developerPayload == CONSUMABLE)
                        {
                            GoogleIAB.consumeProduct(purchasesQueried[i].productId);
                        }
                    }
                    else
                    {
                        RetrievePromoInAppAndConsume(purchasesQueried[i]);
                    }
                }
            }
        }
    }

    bool IsAValidInApp(string inapp)
    {
        bool valid = false;

        if (!string.IsNullOrEmpty(inapp))
        {
            // The last ID that passed is accepted without searching the SKU list.
            if (!string.IsNullOrEmpty(lastValidInAppId) && lastValidInAppId == inapp)
            {
                valid = true;
            }
            else
            {
                // A linear search of the SKU details from the first inventory query.
                for (int i = 0, count = skusQueried.Count; i < count; i++)
                {
                    if (skusQueried[i].productId == inapp)
                    {
                        valid = true;
                        break;
                    }
                }
            }
        }

        return valid;
    }

    void RetrievePromoInAppAndConsume(GooglePurchase googlePurchase)
    {
        StoreTransactionData storeTransaction = new StoreTransactionData(googlePurchase);
        // Success is raised before deciding on consumption, so the purchase is granted even when
        // it is not consumed.
        RaiseOnPurchaseSuccess(storeTransaction);

        PromoInAppConfig promoInApp = AppConfig.Instance.GetPromoInApp(storeTransaction.productIdentifier);

        // Promo config is checked first, then regular in-app config; the purchase is consumed
        // unless the matching config is marked noConsumable, and it is not consumed when no config
        // matches.
        if (promoInApp != null)
        {
            if (!promoInApp.noConsumable)
            {
                GoogleIAB.consumeProduct(googlePurchase.productId);
            }
        }
        else
        {
            InAppConfig inAppConfig = AppConfig.Instance.GetInAppById(storeTransaction.productIdentifier);
            if (inAppConfig != null && !inAppConfig.noConsumable)
            {
                GoogleIAB.consumeProduct(googlePurchase.productId);
            }
        }
    }

} // Class end.
