// Stand-in for the Amazon In-App Purchasing plug-in: no Amazon store on this machine, so item data requests fail and purchases are cancelled.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AmazonIAP
{
	public static void kickIt()
	{
		// No Amazon store service to start on this machine: the requests below answer as it would without one.
	}

	public static void initiateItemDataRequest(string[] skus)
	{
		PluginCallbacks.Post(() => AmazonIAPManager.RaiseItemDataRequestFailed());
	}

	/// <summary>No Amazon account on the device: the answer carries an empty user id.</summary>
	public static void initiateGetUserIdRequest()
	{
		PluginCallbacks.Post(() => AmazonIAPManager.RaiseGetUserIdResponse(string.Empty));
	}

	public static void initiatePurchaseRequest(string sku)
	{
		PluginCallbacks.Post(() => AmazonIAPManager.RaisePurchaseFailed("cancelled: " + sku));
	}
}

public class AmazonIAPManager : MonoBehaviour
{
	public static event Action itemDataRequestFailedEvent;
	public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
	public static event Action<string> onGetUserIdResponseEvent;

	internal static void RaiseItemDataRequestFailed()
	{
		if (itemDataRequestFailedEvent != null) itemDataRequestFailedEvent();
	}

	internal static void RaiseGetUserIdResponse(string userId)
	{
		if (onGetUserIdResponseEvent != null) onGetUserIdResponseEvent(userId);
	}

	internal static void RaisePurchaseFailed(string reason)
	{
		if (purchaseFailedEvent != null) purchaseFailedEvent(reason);
	}
}

public class AmazonItem
{
	public string sku;
	public string title;
	public string price;

	public override string ToString()
	{
		return string.Format("<AmazonItem> sku: {0}, title: {1}, price: {2}", sku, title, price);
	}
}

public class AmazonReceipt
{
	public string token;
}
