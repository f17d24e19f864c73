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
		/// ConsumeResourceRequirements, which the client also takes when the answer comes) taken from the wallet, one
		/// content of each of its Loot rolls granted, and what ShopManager.OnPurchaseItemComplete reads: success,
		/// "results" (amount by entity) and "resultsRaw" (one {entity: amount} a grant). The batch answer carries no
		/// inbox messages, so what "everythingToInbox" would send there is kept in the wallet the next login reads.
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
			JsonObject wallet = call.Player["Wallet"] as JsonObject;
			if (wallet == null)
			{
				call.Player["Wallet"] = wallet = new JsonObject();
			}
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
				wallet[granted] = Templates.Number(wallet[granted]) + amount;
			}

			// The client counts each purchase (ShopManager: "chest_purchased_" + the item).
			JsonObject counters = call.Player["Counters"] as JsonObject;
			if (counters == null)
			{
				call.Player["Counters"] = counters = new JsonObject();
			}
			counters["chest_purchased_" + entityId] = Templates.Number(counters["chest_purchased_" + entityId]) + 1;
			Console.WriteLine("ShopService/VerifyPurchase: " + entityId + " grants " + results.ToJsonString());
			return new JsonObject { ["success"] = true, ["results"] = results, ["resultsRaw"] = resultsRaw };
		}
	}
}
