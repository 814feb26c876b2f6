/*
 * Connects the shared purchase-manager interface to the Amazon in-app purchasing SDK. Each store
 * request adds its response listener just before the call, and the listener removes itself when it
 * fires, so every request gets one callback registration. A successful product-data response fills
 * productDataMap and unavailableSkus, and Purchase will not call the store without them. Purchase
 * and restore responses both report fulfillment back to the store for each receipt they handle.
 */
using System.Collections.Generic;
using UnityEngine;
using com.amazon.device.iap.cpt;

public class AmazonInApps : PurchaseManager
{
    /* Store API interface */
    private IAmazonIapV2 iapService;

    /* Product data */
    private Dictionary<string, ProductData> productDataMap;
    private List<string> unavailableSkus;

    /*
     * SDK 2.0 initialization commands
    */

    public override void Init()
    {
        iapService = AmazonIapV2Impl.Instance;
    }

    /*
     * Public API
     */

    public override void RequestProductData(string[] productIDs, PurchaseManager.ProductListReceivedDelegate completionHandler = null)
    {
        // Stored in the shared base field, so a later request replaces the handler of an earlier
        // one.
        _productListReceivedAction = completionHandler;

        SkusInput input = new SkusInput();
        input.Skus = new List<string>(productIDs);

        // Added for this request only, because GetProductDataResponseListener removes itself first
        // thing when it runs.
        iapService.AddGetProductDataResponseListener(GetProductDataResponseListener);
        iapService.GetProductData(input);
    }

    public override void RestorePurchases()
    {
        // Restoring is a purchase-updates request, and its listener reports every returned receipt
        // as fulfilled.
        GetPurchaseUpdates();
    }

    public override void Purchase(string inapp, PurchaseCompletionDelegate callback, bool consumable = true)
    {
        _purchaseCompletionAction = callback;

        // Set in three cases: no product data yet, the SKU is missing from the product data, or
        // the store listed it as unavailable.
        bool cancel = false;

        if (productDataMap != null)
        {
            if (productDataMap.ContainsKey(inapp))
            {
                if (unavailableSkus != null && unavailableSkus.Contains(inapp))
                {
                    cancel = true;
                }

                if (!cancel)
                {
					iapService.AddPurchaseResponseListener(PurchaseResponseListener);

                    SkuInput input = new SkuInput();
                    input.Sku = inapp;
                    iapService.Purchase(input);
                }
                else
                {
                    if (Debug.isDebugBuild)
                        Debug.LogError("Purchase cancelled: in-app " + inapp + " is unavailable");
                }
            }
            else
            {
                cancel = true;

                if (Debug.isDebugBuild)
                    Debug.LogError("Purchase cancelled: productDataMap doesn't contain in-app " + inapp);
            }
        }
        else
        {
            cancel = true;

            if (Debug.isDebugBuild)
                Debug.LogError("Purchase cancelled: productDataMap is null");
        }

        if (cancel)
        {
            // Every cancel path ends here, reporting the failure under the requested SKU.
            RaiseOnPurchaseFailed(inapp, "purchase failed");
        }
    }

    /*
     * IAP SDK Listeners
     */
    void GetProductDataResponseListener(GetProductDataResponse args)
    {
        iapService.RemoveGetProductDataResponseListener(GetProductDataResponseListener);

        if (Debug.isDebugBuild)
            Debug.Log("GetProductDataResponse Status: " + args.Status);

        // The status is compared case-insensitively, and any status other than SUCCESSFUL is
        // reported as a request failure with the status text.
        if (string.Compare(args.Status, "SUCCESSFUL", System.StringComparison.OrdinalIgnoreCase) == 0)
        {
            // Both collections are replaced on each success, so a later request for fewer SKUs
            // narrows what Purchase accepts.
            productDataMap = args.ProductDataMap;
            unavailableSkus = args.UnavailableSkus;

            List<StoreProductData> storeProductList = new List<StoreProductData>(productDataMap.Count);
            foreach (KeyValuePair<string, ProductData> pair in productDataMap)
            {
                if (Debug.isDebugBuild)
                    Debug.Log(pair.Value.ToJson());
                
                storeProductList.Add( new StoreProductData(pair.Value) );
            }

            RaiseOnProductListReceived(storeProductList);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.LogError("AmazonInApps, query inventory failed.");

            RaiseOnProductListRequestFailed("GetProductDataResponse Status: " + args.Status);
        }
    }

    void GetPurchaseUpdatesResponseListener(GetPurchaseUpdatesResponse args)
    {
        iapService.RemoveGetPurchaseUpdatesResponseListener(GetPurchaseUpdatesResponseListener);

        if (string.Compare(args.Status, "SUCCESSFUL", System.StringComparison.OrdinalIgnoreCase) == 0)
        {
            if (Debug.isDebugBuild)
                Debug.Log("GetPurchaseUpdatesResponse Receipts: " + args.Receipts.Count);
            
            // Every returned receipt is reported as fulfilled, whatever its cancel date.
            for (int i = 0; i < args.Receipts.Count; i++)
            {
                NotifyFullfilment(args.Receipts[i].ReceiptId);

                if (Debug.isDebugBuild)
                {
                    Debug.Log(string.Format("Receipt {0} cancelDate {1} purchaseDate {2} sku {3} productType {4}",
                        args.Receipts[i].ReceiptId, args.Receipts[i].CancelDate, args.Receipts[i].PurchaseDate,
                        args.Receipts[i].Sku, args.Receipts[i].ProductType));
                }
            }

            if (Debug.isDebugBuild)
                Debug.Log("GetPurchaseUpdatesResponse Receipts HasMore: " + args.HasMore);

            // The listener removed itself at the top, so GetPurchaseUpdates adds it again, and
            // pages are fetched until the store reports no more; a non-successful status ends the
            // loop without any report.
            if (args.HasMore)
            {
                GetPurchaseUpdates();
            }
        }
    }

    void PurchaseResponseListener(PurchaseResponse args)
    {
        iapService.RemovePurchaseResponseListener(PurchaseResponseListener);

        // On success the purchase is raised first, then fulfillment is reported, then analytics
        // are sent.
        if (string.Compare(args.Status, "SUCCESSFUL", System.StringComparison.OrdinalIgnoreCase) == 0)
        {
			// Purchase succeeded
			RaiseOnPurchaseSuccess( new StoreTransactionData(args) );

            // Notify the fulfillment
            NotifyFullfilment(args.PurchaseReceipt.ReceiptId);

            if (Debug.isDebugBuild)
                Debug.Log("purchaseSucceededEvent: " + args.PurchaseReceipt.Sku);

            // Tracking
            InAppConfig inAppConfig = AppConfig.Instance.GetInAppById(args.PurchaseReceipt.Sku);
            // Currency and country fall back to USD and US when empty, the price comes from the
            // config's formattedPrice, and the level index is 0 when no level is selected; an
            // AppConfig entry for the SKU is needed here.
            AnalyticsManager.Instance.PaymentAction(
                (string.IsNullOrEmpty(InAppsManager.Instance.currencyCode))
                    ? "USD"
                    : InAppsManager.Instance.currencyCode,
                (string.IsNullOrEmpty(InAppsManager.Instance.countryCode))
                    ? "US"
                    : InAppsManager.Instance.countryCode,
                inAppConfig.formattedPrice.ToString(),
                inAppConfig.id,
                1, "gold_coins",
                InAppsManager.context,
                (Level.Instance.SelectedLevel != null) ? Level.Instance.SelectedLevel.AnalyticsCodifiedIndex() : 0);
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.LogError("purchaseFailedEvent: " + args.Status);

            // The failure is reported under the response's RequestId, not under a SKU.
            RaiseOnPurchaseFailed(args.RequestId, "response: " + args.Status);
        }
    }

    /*
     * Private methods
     */

    void GetPurchaseUpdates()
    {
        // Shared by RestorePurchases and the paging step in GetPurchaseUpdatesResponseListener,
        // and it adds the listener before every request.
        ResetInput input = new ResetInput();
        input.Reset = false;

        iapService.AddGetPurchaseUpdatesResponseListener(GetPurchaseUpdatesResponseListener);
        iapService.GetPurchaseUpdates(input);
    }

    void NotifyFullfilment(string receiptId)
    {
        NotifyFulfillmentInput input = new NotifyFulfillmentInput();
        input.ReceiptId = receiptId;
        // Always sends FULFILLED; this class reports no other result.
        input.FulfillmentResult = "FULFILLED";

        iapService.NotifyFulfillment(input);
        if (Debug.isDebugBuild)
            Debug.Log("NotifyFulfillment: " + receiptId);
    }
} // Class end.
