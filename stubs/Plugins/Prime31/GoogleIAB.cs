// Stand-in for the Prime31 Google In-App Billing plug-in: billing is supported, the store lists each product the game
// queries (its title the SKU, priced at Google Play's price tiers in the order queried), and a purchase is cancelled unless a test turns purchases on (then it is owned until consumed and an inventory query finds it).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GoogleIAB
{
	/// <summary>Set only by tests: purchases then go through instead of being cancelled.</summary>
	public static bool TestPurchasesSucceed;

	/// <summary>Purchases owned and not yet consumed.</summary>
	static readonly List<GooglePurchase> s_Owned = new List<GooglePurchase>();
	static int s_NextOrder = 1;
	static readonly string[] s_PriceTiers = { "$0.99", "$4.99", "$9.99", "$19.99", "$49.99", "$99.99" };

	/// <summary>
	/// The key is ignored and billing is always reported supported here; the plug-in itself binds
	/// to the Play billing service and can raise billingNotSupportedEvent instead.
	/// </summary>
	public static void init(string publicKey)
	{
		PluginCallbacks.Post(() => GoogleIABManager.RaiseBillingSupported());
	}

	public static void queryInventory(string[] skus)
	{
		List<string> wanted = new List<string>(skus ?? new string[0]);
		List<GoogleSkuInfo> found = new List<GoogleSkuInfo>();
		// Every SKU asked for is listed here, unknown ones included, and priced by its place in
		// the query; Google Play returns only the products set up for the app, with their own
		// titles and prices.
		for (int i = 0; i < wanted.Count; i++)
		{
			GoogleSkuInfo listed = new GoogleSkuInfo();
			listed.productId = wanted[i];
			listed.title = wanted[i] + " (" + Application.identifier + ")";
			listed.description = string.Empty;
			listed.price = s_PriceTiers[Math.Min(i, s_PriceTiers.Length - 1)];
			found.Add(listed);
		}
		List<GooglePurchase> owned = s_Owned.FindAll(p => wanted.Contains(p.productId));
		PluginCallbacks.Post(() => GoogleIABManager.RaiseQueryInventorySucceeded(owned, found));
	}

	public static void purchaseProduct(string sku)
	{
		if (!TestPurchasesSucceed)
		{
			PluginCallbacks.Post(() => GoogleIABManager.RaisePurchaseFailed("User canceled. (response: -1005:User cancelled)"));
			return;
		}
		string purchaseToken = Guid.NewGuid().ToString("N");
		GooglePurchase purchase = new GooglePurchase();
		purchase.productId = sku;
		purchase.packageName = Application.identifier;
		purchase.purchaseState = GooglePurchase.GooglePurchaseState.Purchased;
		purchase.originalJson = MiniJSON.Json.Serialize(new Dictionary<string, object>
		{
			{ "orderId", "test-order-" + (s_NextOrder++) },
			{ "packageName", purchase.packageName },
			{ "productId", purchase.productId },
			{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
			{ "purchaseState", 0 },
			{ "purchaseToken", purchaseToken },
		});
		purchase.signature = "test-signature-" + purchaseToken;
		// An owned, unconsumed SKU is not checked for here, so buying it again adds a second
		// entry; Google Play refuses to sell a managed product that is still owned.
		s_Owned.Add(purchase);
		PluginCallbacks.Post(() =>
		{
			GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(purchase.originalJson, purchase.signature);
			GoogleIABManager.RaisePurchaseSucceeded(purchase);
		});
	}

	/// <summary>
	/// Every owned entry of the SKU is removed and no event is raised here; the plug-in reports the
	/// consume outcome through its manager's consume events.
	/// </summary>
	public static void consumeProduct(string sku)
	{
		s_Owned.RemoveAll(p => p.productId == sku);
	}
}

public class GoogleIABManager : MonoBehaviour
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;

	internal static void RaiseBillingSupported()
	{
		if (billingSupportedEvent != null) billingSupportedEvent();
	}

	internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
	}

	internal static void RaisePurchaseCompleteAwaitingVerification(string purchaseData, string signature)
	{
		if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(purchaseData, signature);
	}

	internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
	{
		if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
	}

	internal static void RaisePurchaseFailed(string error)
	{
		if (purchaseFailedEvent != null) purchaseFailedEvent(error);
	}
}

public class GooglePurchase
{
	public enum GooglePurchaseState
	{
		Purchased
	}

	public string packageName;
	public string productId;
	public GooglePurchaseState purchaseState;
	public string signature;
	public string originalJson;
}

public class GoogleSkuInfo
{
	public string title;
	public string price;
	public string description;
	public string productId;

	public override string ToString()
	{
		return string.Format("<GoogleSkuInfo> productId: {0}, title: {1}, price: {2}", productId, title, price);
	}
}
