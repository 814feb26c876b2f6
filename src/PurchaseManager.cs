/*
 * Defines the platform purchase API as a MonoBehaviour whose request, purchase, restore and
 * pending methods do nothing until a subclass overrides them. Store results come back through the
 * Raise methods, which forward to static delegates: product lists go to the list handler, purchase
 * outcomes to the completion handler, and purchases outside a Purchase call to the async handler.
 * Because the handlers are static, all instances share them.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class PurchaseManager : MonoBehaviour
{
    public delegate void AsyncPurchaseCompletionDelegate (StoreTransactionData transaction);
    /// <summary>
    /// Shared by all instances. InAppsManager subscribes with +=, so handlers chain.
    /// </summary>
    public static AsyncPurchaseCompletionDelegate asyncPurchaseCompletionAction;

    /// <summary>
    /// Product list received callback declaration.
    /// </summary>
    public delegate void ProductListReceivedDelegate(List<StoreProductData> productData, string error);

    /// <summary>
    /// Product list received callback member.
    /// </summary>
    protected static ProductListReceivedDelegate _productListReceivedAction;

    public delegate void PurchaseCompletionDelegate (StoreTransactionState state, string transactionIdentifier, string message);
    
    /// <summary>
    /// Receives state, transaction id and message for Purchase outcomes. The cancel, fail and
    /// pending hooks raise Failed or Purchasing directly.
    /// </summary>
    protected static PurchaseCompletionDelegate _purchaseCompletionAction;

    public virtual void Init()
    {
    }

    public virtual void RequestProductData(string[] productIDs, ProductListReceivedDelegate completionHandler = null)
    {
    }

    public virtual void Purchase(string id, PurchaseCompletionDelegate callback, bool consumable = true)
    {
    }

    public virtual void RestorePurchases()
    {
    }

    public virtual void FinishPendingTransactions()
    {
    }

    public virtual void RaiseOnProductListReceived(List<StoreProductData> products)
    {
        if (_productListReceivedAction != null)
        {
            _productListReceivedAction(products, null);
        }
    }

    public virtual void RaiseOnProductListRequestFailed(string error)
    {
        if (_productListReceivedAction != null)
        {
            _productListReceivedAction(null, error);
        }
    }

    public virtual void RaiseOnPurchaseSuccess(StoreTransactionData transaction)
    {
        //If product is promo in app raise AsyncPurchaseCompletionAction because that kind of inapps dont appear in "StoreTransactionData transaction" from here
        //"PurchaseCompletionAction" only for "StoreItem" status, that is for in apps
        if (Singleton<AppConfig>.Instance.GetPromoInApp(transaction.productIdentifier) != null && transaction.transactionState == StoreTransactionState.Purchased && asyncPurchaseCompletionAction != null) {
            asyncPurchaseCompletionAction (transaction);
        } else if (_purchaseCompletionAction != null) {
            _purchaseCompletionAction(transaction.transactionState, transaction.transactionIdentifier, transaction.message);
        } else {
            asyncPurchaseCompletionAction (transaction);
        }
    }

    /// <summary>
    /// A cancellation is reported as Failed, so handlers cannot tell it from a failure by state.
    /// </summary>
    public virtual void RaiseOnPurchaseCancelled(string transactionIdentifier, string error)
    {
        if (_purchaseCompletionAction != null)
        {
            _purchaseCompletionAction(StoreTransactionState.Failed, transactionIdentifier, error);
        }
    }

    public virtual void RaiseOnPurchaseFailed(string transactionIdentifier, string error)
    {
        if (_purchaseCompletionAction != null)
        {
            _purchaseCompletionAction(StoreTransactionState.Failed, transactionIdentifier, error);
        }
    }

    public virtual void RaiseOnPurchasePending(string transactionIdentifier, string message)
    {
        if (_purchaseCompletionAction != null)
        {
            _purchaseCompletionAction(StoreTransactionState.Purchasing, transactionIdentifier, message);
        }
    }
}
