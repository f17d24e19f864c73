// Stands in for the game's server: the shop's calls (ShopService), answered from the shop items' templates and the
// player state kept.
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		private static readonly Random s_LootRandom = new Random();

		/// <summary>
		/// ValidatePurchaseTransaction (ShopManager.PurchaseItem): the item's "Purchase" cost (its Shop template's
		/// ConsumeResourceRequirements, which the client also takes when the answer comes) taken from the wallet, its
		/// loot sent to the inbox as "everythingToInbox" asks (GrantLoot), and what ShopManager.OnPurchaseItemComplete
		/// reads: success, results, resultsRaw.
		/// </summary>
		[Answers("ShopService/VerifyPurchase")]
		private JsonObject VerifyPurchase(Call call)
		{
			string entityId = Protocol.Text(call.Args, "entityId");
			JsonObject shop = Templates.Component(entityId, "Shop");
			if (shop == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No shop item " + entityId, false);
			}
			JsonObject wallet = Child(call.Player, "Wallet");
			JsonArray purchase = (shop["ShopRequirements"] as JsonObject)?["Purchase"] as JsonArray ?? new JsonArray();
			foreach (JsonNode req in purchase)
			{
				if (Protocol.Text(req as JsonObject, "Type") == "ConsumeResourceRequirement")
				{
					string resource = Protocol.Text((JsonObject)req, "CounterName");
					if (Templates.Number(wallet[resource]) < Templates.Number(req["Value"]))
					{
						return Error(ERROR_OPERATION_FAILED, "Not enough " + resource + " for " + entityId, false);
					}
				}
			}
			foreach (JsonNode req in purchase)
			{
				if (Protocol.Text(req as JsonObject, "Type") == "ConsumeResourceRequirement")
				{
					string resource = Protocol.Text((JsonObject)req, "CounterName");
					wallet[resource] = Templates.Number(wallet[resource]) - Templates.Number(req["Value"]);
				}
			}

			JsonObject results = new JsonObject();
			JsonArray resultsRaw = new JsonArray();
			GrantLoot(call, entityId, results, resultsRaw);

			// The client counts each purchase (ShopManager: "chest_purchased_" + the item).
			JsonObject counters = Child(call.Player, "Counters");
			counters["chest_purchased_" + entityId] = Templates.Number(counters["chest_purchased_" + entityId]) + 1;
			Console.WriteLine("ShopService/VerifyPurchase: " + entityId + " grants " + results.ToJsonString());
			return new JsonObject { ["success"] = true, ["results"] = results, ["resultsRaw"] = resultsRaw };
		}

		/// <summary>
		/// ValidateRegenItemsTransaction (ShopManager.OpenRegenItems): a free item (a Regen resource whose template has
		/// Loot, e.g. the free chest) opened. The free items the player has are the stored count (the Resource's
		/// InitialValue at first) plus one for each RegenDurationSecondsBase since the ticker, up to MaxQuantity, with
		/// the ticker in the player's Tickers as the client keeps it. With one there, and while a LimitedRegen item's
		/// DailyCounters entry is under MaxRegenPerDay, one is taken (the client takes it too), the day's count goes up
		/// and its loot is sent to the inbox (GrantLoot); otherwise the answer's "success" is false and nothing changes.
		/// </summary>
		[Answers("ShopService/VerifyFreeItem")]
		private JsonObject VerifyFreeItem(Call call)
		{
			string entityId = Protocol.Text(call.Args, "entityId");
			JsonObject resource = Templates.Component(entityId, "Resource");
			if (resource == null || resource["Regen"]?.GetValue<bool>() != true)
			{
				return Error(ERROR_OPERATION_FAILED, "No free item " + entityId, false);
			}
			JsonObject wallet = Child(call.Player, "Wallet");
			JsonObject tickers = Child(call.Player, "Tickers");
			JsonObject daily = DailyCounters(call);

			double max = resource["MaxQuantity"] != null ? Templates.Number(resource["MaxQuantity"]) : int.MaxValue;
			double duration = Templates.Number(resource["RegenDurationSecondsBase"]) * 1000;
			double count = wallet[entityId] != null ? Templates.Number(wallet[entityId]) : Templates.Number(resource["InitialValue"]);
			double ticker = tickers[entityId] != null ? Templates.Number(tickers[entityId]) : call.Now;
			while (count < max && duration > 0 && ticker + duration <= call.Now)
			{
				count++;
				ticker += duration;
			}
			bool limited = resource["LimitedRegen"]?.GetValue<bool>() == true;
			if (count < 1 || (limited && Templates.Number(daily[entityId]) >= Templates.Number(resource["MaxRegenPerDay"])))
			{
				Console.WriteLine("ShopService/VerifyFreeItem: no free " + entityId + " to open");
				return new JsonObject { ["success"] = false };
			}

			// Time spent full does not count towards the next one.
			tickers[entityId] = count >= max ? call.Now : ticker;
			wallet[entityId] = count - 1;
			daily[entityId] = Templates.Number(daily[entityId]) + 1;
			JsonObject results = new JsonObject();
			JsonArray resultsRaw = new JsonArray();
			GrantLoot(call, entityId, results, resultsRaw);
			Console.WriteLine("ShopService/VerifyFreeItem: " + entityId + " grants " + results.ToJsonString());
			return new JsonObject { ["success"] = true, ["results"] = results, ["resultsRaw"] = resultsRaw };
		}

		/// <summary>
		/// The player's DailyCounters, which start again each UTC day; counts of no known day belong to the day they
		/// are first used on, as the client takes them.
		/// </summary>
		private static JsonObject DailyCounters(Call call)
		{
			return TodaysChild(call, "DailyCounters");
		}

		/// <summary>The player's counts under name, emptied when a new UTC day starts (the day kept under name + "Day").</summary>
		internal static JsonObject TodaysChild(Call call, string name)
		{
			JsonObject daily = Child(call.Player, name);
			long today = call.Now / 86400000;
			if (call.Player[name + "Day"] != null && (long)Templates.Number(call.Player[name + "Day"]) != today)
			{
				daily.Clear();
			}
			call.Player[name + "Day"] = today;
			return daily;
		}

		/// <summary>
		/// One content of each of the entity's Loot rolls (a content picked at random when a roll has several), sent to
		/// the inbox as a ResourceGrant message a grant (the answer hands it to the client, who claims it from the
		/// mailbox) and told in results (amount by entity) and resultsRaw (one {entity: amount} a grant).
		/// </summary>
		private void GrantLoot(Call call, string entityId, JsonObject results, JsonArray resultsRaw)
		{
			JsonArray rolls = Templates.Component(entityId, "Loot")?["Rolls"] as JsonArray ?? new JsonArray();
			foreach (JsonNode roll in rolls)
			{
				JsonArray contents = roll?["Contents"] as JsonArray;
				if (contents == null || contents.Count == 0)
				{
					continue;
				}
				JsonNode content = contents[s_LootRandom.Next(contents.Count)];
				string granted = content is JsonValue ? content.GetValue<string>() : Protocol.Text(content["Params"] as JsonObject, "EntityTemplateId");
				int amount = content is JsonObject && content["Params"]?["Amount"] != null ? (int)Templates.Number(content["Params"]["Amount"]) : 1;
				results[granted] = (int)Templates.Number(results[granted]) + amount;
				resultsRaw.Add(new JsonObject { [granted] = amount });
				AddMessage(call, null, "ResourceGrant", new JsonObject { ["Resource"] = granted, ["Quantity"] = amount }, null, false);
			}
		}
	}
}
