// Stand-in for Prime31's Google In-App Billing plug-in (GoogleIAB and the events of GoogleIABManager).
// The store lists every product it is asked about, at one price; the user owns nothing and does not pay,
// so every purchase fails, unless a test sets the public state. Results are raised at once, inside the call.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class GoogleSkuInfo
	{
		public string productId;
		public string price;
	}

	public class GooglePurchase
	{
		public string productId;
	}

	public static class GoogleIABManager
	{
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus); }
		internal static void PurchaseSucceeded(GooglePurchase purchase) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); }
		internal static void PurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
		internal static void ConsumeSucceeded(GooglePurchase purchase) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase); }
		internal static void ConsumeFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
	}

	public static class GoogleIAB
	{
		// The billing service's state: only a test sets it.
		/// <summary>Product ids the user owns (bought and not consumed).</summary>
		public static List<string> owned = new List<string>();
		/// <summary>False: the user does not pay and every purchase fails with refusal.</summary>
		public static bool paying;
		/// <summary>The response of a refused purchase: 1 cancelled by the user (-1003: the signature failed verification).</summary>
		public static int refusal = 1;
		public static string price = "$0.99";

		/// <summary>Raises queryInventorySucceededEvent: the owned products among skus, and every sku on sale.</summary>
		public static void queryInventory(string[] skus)
		{
			List<GooglePurchase> purchases = new List<GooglePurchase>();
			List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
			foreach (string sku in skus)
			{
				infos.Add(new GoogleSkuInfo { productId = sku, price = price });
				if (owned.Contains(sku)) purchases.Add(new GooglePurchase { productId = sku });
			}
			GoogleIABManager.QueryInventorySucceeded(purchases, infos);
		}

		/// <summary>Raises purchaseFailedEvent (response 7: already owned, else refusal),
		/// or, when paying, owns the product and raises purchaseSucceededEvent.</summary>
		public static void purchaseProduct(string sku)
		{
			if (owned.Contains(sku)) GoogleIABManager.PurchaseFailed("Item already owned", 7);
			else if (!paying) GoogleIABManager.PurchaseFailed("Purchase refused", refusal);
			else
			{
				owned.Add(sku);
				GoogleIABManager.PurchaseSucceeded(new GooglePurchase { productId = sku });
			}
		}

		/// <summary>Uses up an owned product (consumePurchaseSucceededEvent), else consumePurchaseFailedEvent.</summary>
		public static void consumeProduct(string sku)
		{
			if (owned.Remove(sku)) GoogleIABManager.ConsumeSucceeded(new GooglePurchase { productId = sku });
			else GoogleIABManager.ConsumeFailed("Item not owned");
		}
	}
}
