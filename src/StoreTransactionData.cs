using UnityEngine;
using Prime31;
using com.amazon.device.iap.cpt;


public class StoreTransactionData
{
	public string productIdentifier;
	public string transactionIdentifier;
	public string base64EncodedTransactionReceipt;
	public int quantity;
	public int downloads;
	public StoreTransactionState transactionState;
	
	public string purchaseToken;
	public string packageName;
	public string developerPayload;
	public string type;
	public long purchaseTime;
	public string signature;
	public string originalJson;
	public string message;
	
	/// <summary>
	/// Google-only fields such as signature and originalJson are filled only here. The other
	/// constructors leave them null.
	/// </summary>
	public StoreTransactionData(GooglePurchase transaction)
	{
		productIdentifier = transaction.productId;
		transactionIdentifier = transaction.orderId;
		
		purchaseToken = transaction.purchaseToken;
		packageName = transaction.packageName;
		developerPayload = transaction.developerPayload;
		type = transaction.type;
		purchaseTime = transaction.purchaseTime;
		signature = transaction.signature;
		originalJson = transaction.originalJson;
		
		// A purchase state not listed leaves transactionState at its enum default. A cancelled
		// purchase counts as Failed.
		switch (transaction.purchaseState)
		{
			case GooglePurchase.GooglePurchaseState.Purchased:
				transactionState = StoreTransactionState.Purchased;
				break;
			case GooglePurchase.GooglePurchaseState.Cancelled:
				transactionState = StoreTransactionState.Failed;
				break;
			case GooglePurchase.GooglePurchaseState.Refunded:
				transactionState = StoreTransactionState.Refunded;
				break;
		}
	}
	
	public StoreTransactionData(PurchaseResponse purchaseResponse)
	{
		productIdentifier = purchaseResponse.PurchaseReceipt.Sku;
		// For Amazon, the request id stands in as the transaction identifier.
		transactionIdentifier = purchaseResponse.RequestId;
		type = purchaseResponse.PurchaseReceipt.ProductType;
		purchaseTime = purchaseResponse.PurchaseReceipt.PurchaseDate;
		
		switch (purchaseResponse.Status)
		{
			// Only the exact status "SUCCESSFUL" counts as purchased. Every other status becomes
			// Failed.
			case "SUCCESSFUL":
				transactionState = StoreTransactionState.Purchased;
				break;
			default:
				transactionState = StoreTransactionState.Failed;
				break;
		}
	}
	
	/// <summary>
	/// Only the product id is set. All other fields keep their defaults.
	/// </summary>
	public StoreTransactionData(string sku)
	{
		productIdentifier = sku;
	}
}
