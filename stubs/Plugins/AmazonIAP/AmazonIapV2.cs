// Stand-in for the Amazon In-App Purchasing v2 plugin: nothing is paid; product queries list every asked sku as unavailable, purchases answer FAILED, purchase updates are empty. Listeners are called during the request.
using System;
using System.Collections.Generic;
using MiniJSON;

namespace com.amazon.device.iap.cpt
{
	public delegate void GetProductDataResponseDelegate(GetProductDataResponse eventName);

	public delegate void GetPurchaseUpdatesResponseDelegate(GetPurchaseUpdatesResponse eventName);

	public delegate void PurchaseResponseDelegate(PurchaseResponse eventName);

	public interface IAmazonIapV2
	{
		RequestOutput GetProductData(SkusInput skusInput);
		RequestOutput Purchase(SkuInput skuInput);
		RequestOutput GetPurchaseUpdates(ResetInput resetInput);
		void NotifyFulfillment(NotifyFulfillmentInput notifyFulfillmentInput);
		void AddGetProductDataResponseListener(GetProductDataResponseDelegate responseDelegate);
		void RemoveGetProductDataResponseListener(GetProductDataResponseDelegate responseDelegate);
		void AddPurchaseResponseListener(PurchaseResponseDelegate responseDelegate);
		void RemovePurchaseResponseListener(PurchaseResponseDelegate responseDelegate);
		void AddGetPurchaseUpdatesResponseListener(GetPurchaseUpdatesResponseDelegate responseDelegate);
		void RemoveGetPurchaseUpdatesResponseListener(GetPurchaseUpdatesResponseDelegate responseDelegate);
	}

	public sealed class AmazonIapV2Impl : IAmazonIapV2
	{
		public static IAmazonIapV2 Instance { get; } = new AmazonIapV2Impl();

		GetProductDataResponseDelegate productData;
		PurchaseResponseDelegate purchase;
		GetPurchaseUpdatesResponseDelegate purchaseUpdates;

		public RequestOutput GetProductData(SkusInput skusInput)
		{
			RequestOutput output = new RequestOutput();
			productData?.Invoke(new GetProductDataResponse { Status = "SUCCESSFUL", ProductDataMap = new Dictionary<string, ProductData>(), UnavailableSkus = new List<string>(skusInput.Skus) });
			return output;
		}

		public RequestOutput Purchase(SkuInput skuInput)
		{
			RequestOutput output = new RequestOutput();
			// No purchase flow is shown and the response carries no receipt; the real plugin shows
			// the Appstore purchase dialog and answers after the user acts.
			purchase?.Invoke(new PurchaseResponse { RequestId = output.RequestId, Status = "FAILED" });
			return output;
		}

		/// <summary>
		/// resetInput is ignored here; in the real plugin Reset true asks for the whole purchase
		/// history and false only for changes since the last call.
		/// </summary>
		public RequestOutput GetPurchaseUpdates(ResetInput resetInput)
		{
			RequestOutput output = new RequestOutput();
			purchaseUpdates?.Invoke(new GetPurchaseUpdatesResponse { Status = "SUCCESSFUL", Receipts = new List<PurchaseReceipt>() });
			return output;
		}

		/// <summary>
		/// Empty here; the real plugin reports the receipt's fulfillment result to the Appstore.
		/// </summary>
		public void NotifyFulfillment(NotifyFulfillmentInput notifyFulfillmentInput)
		{
		}

		public void AddGetProductDataResponseListener(GetProductDataResponseDelegate responseDelegate) => productData += responseDelegate;

		public void RemoveGetProductDataResponseListener(GetProductDataResponseDelegate responseDelegate) => productData -= responseDelegate;

		public void AddPurchaseResponseListener(PurchaseResponseDelegate responseDelegate) => purchase += responseDelegate;

		public void RemovePurchaseResponseListener(PurchaseResponseDelegate responseDelegate) => purchase -= responseDelegate;

		public void AddGetPurchaseUpdatesResponseListener(GetPurchaseUpdatesResponseDelegate responseDelegate) => purchaseUpdates += responseDelegate;

		public void RemoveGetPurchaseUpdatesResponseListener(GetPurchaseUpdatesResponseDelegate responseDelegate) => purchaseUpdates -= responseDelegate;
	}

	public class RequestOutput
	{
		public string RequestId { get; set; } = Guid.NewGuid().ToString();
	}

	public class SkusInput
	{
		public List<string> Skus { get; set; }
	}

	public class SkuInput
	{
		public string Sku { get; set; }
	}

	public class ResetInput
	{
		public bool Reset { get; set; }
	}

	public class NotifyFulfillmentInput
	{
		public string ReceiptId { get; set; }
		public string FulfillmentResult { get; set; }
	}

	public class ProductData
	{
		public string Sku { get; set; }
		public string ProductType { get; set; }
		public string Price { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }

		public string ToJson() => Json.Serialize(new Dictionary<string, object> { { "sku", Sku }, { "productType", ProductType }, { "price", Price }, { "title", Title }, { "description", Description } });
	}

	public class PurchaseReceipt
	{
		public string ReceiptId { get; set; }
		public long CancelDate { get; set; }
		public long PurchaseDate { get; set; }
		public string Sku { get; set; }
		public string ProductType { get; set; }
	}

	public class GetProductDataResponse
	{
		public Dictionary<string, ProductData> ProductDataMap { get; set; }
		public List<string> UnavailableSkus { get; set; }
		public string Status { get; set; }
	}

	public class GetPurchaseUpdatesResponse
	{
		public List<PurchaseReceipt> Receipts { get; set; }
		public string Status { get; set; }
		public bool HasMore { get; set; }
	}

	public class PurchaseResponse
	{
		public string RequestId { get; set; }
		public PurchaseReceipt PurchaseReceipt { get; set; }
		public string Status { get; set; }
	}
}
