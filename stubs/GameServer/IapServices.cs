// Stands in for the game's server: the in-app purchases' calls (IapService), answered from the packs' templates and
// the player state kept.
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>
		/// IAPConfirmAndroidTransaction (AndroidIAPManager): the store's receipt (receiptData, the purchase's JSON;
		/// receiptSignature, its id) for the pack whose InAppPurchase template has that SkuName on Android. A new
		/// receipt grants the pack's Contents (its GrantResource actions, which the client grants too) and is kept in
		/// the PurchaseHistory the client reads back; the answer then carries "success", which onComplete reads. A
		/// receipt already kept grants nothing again and the answer has no "success".
		/// </summary>
		[Answers("IapService/VerifyAndroidPurchase")]
		private JsonObject VerifyAndroidPurchase(Call call)
		{
			string signature = Protocol.Text(call.Args, "receiptSignature");
			JsonObject receipt;
			try
			{
				receipt = JsonNode.Parse(Protocol.Text(call.Args, "receiptData")) as JsonObject;
			}
			catch (System.Text.Json.JsonException)
			{
				receipt = null;
			}
			string sku = Protocol.Text(receipt, "productId");
			string pack = null;
			foreach (string name in Templates.Names())
			{
				JsonObject iap = Templates.Component(name, "InAppPurchase");
				if (iap != null && sku != "" && Protocol.Text(iap, "SkuName") == sku && Protocol.Text(iap, "Platform") == "Android")
				{
					pack = name;
				}
			}
			if (pack == null || signature == "")
			{
				return Error(ERROR_OPERATION_FAILED, "No Android pack for the receipt " + sku, false);
			}

			JsonArray history = call.Player["PurchaseHistory"] as JsonArray;
			if (history == null)
			{
				call.Player["PurchaseHistory"] = history = new JsonArray();
			}
			foreach (JsonNode order in history)
			{
				if (Protocol.Text(order as JsonObject, "TransactionId") == signature)
				{
					Console.WriteLine("IapService/VerifyAndroidPurchase: receipt " + signature + " already granted");
					return new JsonObject { ["duplicate"] = true };
				}
			}

			JsonObject wallet = Child(call.Player, "Wallet");
			JsonArray contents = Templates.Component(pack, "InAppPurchase")["Contents"] as JsonArray ?? new JsonArray();
			foreach (JsonNode action in contents)
			{
				if (Protocol.Text(action as JsonObject, "ActionType") == "GrantResource")
				{
					string resource = Protocol.Text((JsonObject)action, "ActionKey");
					wallet[resource] = Templates.Number(wallet[resource]) + Templates.Number(action["ActionQuantity"]);
				}
				else if (Protocol.Text(action as JsonObject, "ActionType") == "GrantSubscription")
				{
					// Started now, its first claim made at the start as the client counts it.
					string subscription = Protocol.Text((JsonObject)action, "ActionKey");
					JsonArray subscriptions = call.Player["Subscriptions"] as JsonArray;
					if (subscriptions == null)
					{
						call.Player["Subscriptions"] = subscriptions = new JsonArray();
					}
					subscriptions.Add(new JsonObject
					{
						["SubscriptionId"] = signature,
						["EntityTemplateId"] = subscription,
						["StartTime"] = call.Now / 1000,
						["LastClaimTime"] = call.Now / 1000,
						["NumClaims"] = 1
					});
					ClaimSubscription(subscription, wallet);
				}
			}
			history.Add(new JsonObject { ["TransactionId"] = signature, ["Sku"] = sku, ["verified"] = true, ["Date"] = call.Now / 1000 });
			Console.WriteLine("IapService/VerifyAndroidPurchase: " + pack + " granted for receipt " + signature);
			return new JsonObject { ["success"] = true };
		}

		/// <summary>
		/// RecordLTOViewTransaction (LtoManager.RecordLTOOffered): the offer first shown now, kept in LtoOfferHistory in
		/// seconds as the client keeps it (its TimeSinceInitialOfferRequirement counts from there), and LastLTOOffered.
		/// </summary>
		[Answers("IapService/RecordLTOViewed")]
		private JsonObject RecordLTOViewed(Call call)
		{
			string offer = Protocol.Text(call.Args, "entityTemplateId");
			if (Templates.Component(offer, "LimitedTimeOffer") == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No limited-time offer " + offer, false);
			}
			JsonObject history = Child(call.Player, "LtoOfferHistory");
			if (history[offer] == null)
			{
				history[offer] = call.Now / 1000;
			}
			call.Player["LastLTOOffered"] = offer;
			return new JsonObject();
		}

		/// <summary>
		/// CheckSubscriptionsTransaction (SubscriptionShopItemEntry, once an interval has passed): each of the player's
		/// Subscriptions claims every Interval that has passed since its last claim before it ends (its Duration from
		/// StartTime), and one that has ended is dropped, as the client drops it.
		/// </summary>
		[Answers("UserService/CheckSubscriptions")]
		private JsonObject CheckSubscriptions(Call call)
		{
			JsonArray subscriptions = call.Player["Subscriptions"] as JsonArray ?? new JsonArray();
			JsonObject wallet = Child(call.Player, "Wallet");
			double now = call.Now / 1000d;
			for (int i = subscriptions.Count - 1; i >= 0; i--)
			{
				JsonObject sub = subscriptions[i] as JsonObject;
				JsonObject template = Templates.Component(Protocol.Text(sub, "EntityTemplateId"), "Subscription");
				if (template == null)
				{
					continue;
				}
				double end = Templates.Number(sub["StartTime"]) + Templates.Number(template["Duration"]);
				double interval = Templates.Number(template["Interval"]);
				double last = Templates.Number(sub["LastClaimTime"]);
				while (interval > 0 && last + interval <= now && last + interval < end)
				{
					last += interval;
					sub["NumClaims"] = Templates.Number(sub["NumClaims"]) + 1;
					ClaimSubscription(Protocol.Text(sub, "EntityTemplateId"), wallet);
				}
				sub["LastClaimTime"] = last;
				if (now > end)
				{
					subscriptions.RemoveAt(i);
				}
			}
			return new JsonObject();
		}

		/// <summary>
		/// A claim of the subscription: its Trigger's OnClaim SendResource actions, which the client tells are sent to
		/// the inbox; the batch answer carries no inbox messages, so they are kept in the wallet the next login reads.
		/// </summary>
		private static void ClaimSubscription(string subscription, JsonObject wallet)
		{
			foreach (JsonNode action in Templates.Component(subscription, "Trigger")?["OnClaim"] as JsonArray ?? new JsonArray())
			{
				if (Protocol.Text(action as JsonObject, "ActionType") == "SendResource")
				{
					string resource = Protocol.Text((JsonObject)action, "ActionKey");
					wallet[resource] = Templates.Number(wallet[resource]) + Templates.Number(action["ActionQuantity"]);
				}
			}
		}
	}
}
