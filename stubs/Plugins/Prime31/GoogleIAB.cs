// Stand-in for the Prime31 Google In-App Billing plugin: billing is supported but nothing is paid; inventory queries answer empty, purchases fail as cancelled, consumes fail (nothing owned). Events fire during the call.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class GoogleIAB
	{
		static bool logging;

		public static void enableLogging(bool shouldEnable)
		{
			logging = shouldEnable;
		}

		public static void init(string publicKey)
		{
			Log("init");
			GoogleIABManager.Init();
		}

		public static void unbindService()
		{
			Log("unbindService");
		}

		/// <summary>
		/// Unlike the device plugin, the SKU list only reaches the log and the inventory always
		/// comes back empty.
		/// </summary>
		public static void queryInventory(string[] skus)
		{
			Log("queryInventory " + string.Join(",", skus));
			GoogleIABManager.Query();
		}

		/// <summary>
		/// The developer payload is ignored here, and the purchase always fails as cancelled, so
		/// purchaseSucceededEvent never fires; on a device the payload goes to Google Play.
		/// </summary>
		public static void purchaseProduct(string sku, string developerPayload = "")
		{
			Log("purchaseProduct " + sku);
			GoogleIABManager.Purchase();
		}

		public static void consumeProduct(string sku)
		{
			Log("consumeProduct " + sku);
			GoogleIABManager.Consume(sku);
		}

		static void Log(string message)
		{
			if (logging)
			{
				Debug.Log("GoogleIAB: " + message);
			}
		}
	}

	public class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		// Response codes of Google Play billing: 1 user cancelled, 8 item not owned.
		internal static void Init() => billingSupportedEvent?.Invoke();

		internal static void Query() => queryInventorySucceededEvent?.Invoke(new List<GooglePurchase>(), new List<GoogleSkuInfo>());

		internal static void Purchase() => purchaseFailedEvent?.Invoke("User canceled. (response: 1:User Canceled)", 1);

		internal static void Consume(string sku) => consumePurchaseFailedEvent?.Invoke("Item not owned: " + sku + " (response: 8:Item not owned)");
	}

	public class GooglePurchase
	{
		public enum GooglePurchaseState
		{
			Purchased,
			Cancelled,
			Refunded
		}

		public string packageName;
		public string orderId;
		public string productId;
		public string developerPayload;
		public string type;
		public long purchaseTime;
		public GooglePurchaseState purchaseState;
		public string purchaseToken;
		public string signature;
		public string originalJson;
	}

	public class GoogleSkuInfo
	{
		public string title;
		public string price;
		public string type;
		public string description;
		public string productId;
		public string priceCurrencyCode;
		public long priceAmountMicros;
	}
}
