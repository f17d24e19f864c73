// Stands in for the game's server: the black market's calls (BlackMarketService), its day's offers drawn from the
// offer collection's template (the template with a BlackMarketCollection component: its Roll tables' Contents), kept
// with the player state until the day or the refresh changes.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		private const int BLACK_MARKET_OFFERS = 4;

		/// <summary>
		/// The offers the black market shows now: those kept under BlackMarketOffers when they are today's and of
		/// today's refresh count (DailyCounters BlackMarketRefresh), else BLACK_MARKET_OFFERS different contents of
		/// the collection's Roll tables drawn at random and kept.
		/// </summary>
		private JsonArray BlackMarketOffers(Call call)
		{
			JsonObject daily = DailyCounters(call);
			long today = call.Now / 86400000;
			int refreshes = (int)Templates.Number(daily["BlackMarketRefresh"]);
			JsonObject kept = call.Player["BlackMarketOffers"] as JsonObject;
			if (kept != null && (long)Templates.Number(kept["Day"]) == today && (int)Templates.Number(kept["RefreshCount"]) == refreshes)
			{
				return (JsonArray)kept["Offers"];
			}

			List<JsonNode> contents = new List<JsonNode>();
			foreach (string name in Templates.Names())
			{
				if (Templates.Component(name, "BlackMarketCollection") != null)
				{
					foreach (JsonNode table in Templates.Component(name, "Roll")?["RollTables"] as JsonArray ?? new JsonArray())
					{
						foreach (JsonNode content in table?["Contents"] as JsonArray ?? new JsonArray())
						{
							contents.Add(content);
						}
					}
				}
			}
			JsonArray offers = new JsonArray();
			while (offers.Count < BLACK_MARKET_OFFERS && contents.Count > 0)
			{
				int pick = s_LootRandom.Next(contents.Count);
				offers.Add(contents[pick].DeepClone());
				contents.RemoveAt(pick);
			}
			call.Player["BlackMarketOffers"] = new JsonObject { ["Day"] = today, ["RefreshCount"] = refreshes, ["Offers"] = offers };
			return offers;
		}

		/// <summary>GetBlackMarketOffersTransaction: "offersResult", the offers RollComponent.GetRollRewards reads.</summary>
		[Answers("BlackMarketService/GetOffers")]
		private JsonObject GetBlackMarketOffers(Call call)
		{
			return new JsonObject { ["offersResult"] = BlackMarketOffers(call).DeepClone() };
		}

		/// <summary>OpenBlackMarketTransaction: the day's count of openings (DailyCounters BlackMarketOpen), one more.</summary>
		[Answers("BlackMarketService/IncrementOpenCount")]
		private JsonObject IncrementBlackMarketOpenCount(Call call)
		{
			JsonObject daily = DailyCounters(call);
			daily["BlackMarketOpen"] = Templates.Number(daily["BlackMarketOpen"]) + 1;
			return new JsonObject { ["openResult"] = (int)Templates.Number(daily["BlackMarketOpen"]) };
		}

		/// <summary>
		/// RefreshBlackMarketTransaction: the refresh the client paid for (BlackMarketManager.GetCurrentRefreshCost: the
		/// master tuning's BlackMarketRefreshCosts at the day's refresh count, the last at most) taken from
		/// the gems, the day's refresh count one more, and new offers: "refreshResult" and "refreshCount".
		/// </summary>
		[Answers("BlackMarketService/RefreshOffers")]
		private JsonObject RefreshBlackMarketOffers(Call call)
		{
			JsonObject daily = DailyCounters(call);
			JsonArray costs = Templates.Component("e_master_tuning", "MasterTuning")?["BlackMarketRefreshCosts"] as JsonArray;
			int refreshes = (int)Templates.Number(daily["BlackMarketRefresh"]);
			if (costs == null || costs.Count == 0)
			{
				return Error(ERROR_OPERATION_FAILED, "No black market refresh costs", false);
			}
			double cost = Templates.Number(costs[Math.Max(0, Math.Min(refreshes + 1, costs.Count) - 1)]);
			JsonObject wallet = Child(call.Player, "Wallet");
			if (Templates.Number(wallet["e_resource_premium"]) < cost)
			{
				return Error(ERROR_OPERATION_FAILED, "Not enough gems for a black market refresh", false);
			}
			wallet["e_resource_premium"] = Templates.Number(wallet["e_resource_premium"]) - cost;
			daily["BlackMarketRefresh"] = refreshes + 1;
			return new JsonObject { ["refreshResult"] = BlackMarketOffers(call).DeepClone(), ["refreshCount"] = refreshes + 1 };
		}

		/// <summary>
		/// BuyBlackMarketItemTransaction: the offer at itemIndex of the current set, bought once a set: its OfferCost
		/// taken, what it offers added to the wallet (the client grants gems and other resources at once and sends
		/// gold and stone to the inbox; the batch answer carries no inbox messages, so they are kept in the wallet the
		/// next login reads), and the purchase kept in BlackMarketHistory as BlackMarketManager logs it (DayKey
		/// "year_month_day" UTC, the offer set of the day's refresh count, the slot).
		/// </summary>
		[Answers("BlackMarketService/BuyBlackMarketItem")]
		private JsonObject BuyBlackMarketItem(Call call)
		{
			JsonArray offers = BlackMarketOffers(call);
			int index = (int)Templates.Number(call.Args["itemIndex"]);
			if (index < 0 || index >= offers.Count)
			{
				return Error(ERROR_OPERATION_FAILED, "No black market offer " + index, false);
			}
			JsonObject offer = (JsonObject)offers[index];
			JsonObject cost = offer["Params"]?["OfferCost"] as JsonObject;
			string costName = Protocol.Text(cost, "CounterName");
			double costValue = Templates.Number(cost?["Value"]);

			DateTime day = DateTimeOffset.FromUnixTimeMilliseconds(call.Now).UtcDateTime;
			string dayKey = day.Year + "_" + day.Month + "_" + day.Day;
			int refreshes = (int)Templates.Number(DailyCounters(call)["BlackMarketRefresh"]);
			JsonObject history = Child(call.Player, "BlackMarketHistory");
			JsonArray dayLogs = history["Days"] as JsonArray;
			if (dayLogs == null)
			{
				history["Days"] = dayLogs = new JsonArray();
			}
			JsonObject dayLog = null;
			foreach (JsonNode node in dayLogs)
			{
				dayLog = Protocol.Text(node as JsonObject, "DayKey") == dayKey ? (JsonObject)node : dayLog;
			}
			if (dayLog == null)
			{
				dayLogs.Add(dayLog = new JsonObject { ["DayKey"] = dayKey, ["OfferSets"] = new JsonArray() });
			}
			JsonObject offerSet = null;
			foreach (JsonNode node in (JsonArray)dayLog["OfferSets"])
			{
				offerSet = (int)Templates.Number(node["RefreshCount"]) == refreshes ? (JsonObject)node : offerSet;
			}
			if (offerSet == null)
			{
				((JsonArray)dayLog["OfferSets"]).Add(offerSet = new JsonObject { ["RefreshCount"] = refreshes, ["Purchases"] = new JsonArray() });
			}
			foreach (JsonNode slot in (JsonArray)offerSet["Purchases"])
			{
				if ((int)Templates.Number(slot["SlotNumber"]) == index)
				{
					return Error(ERROR_OPERATION_FAILED, "Black market offer " + index + " already bought", false);
				}
			}

			JsonObject wallet = Child(call.Player, "Wallet");
			if (costName == "" || Templates.Number(wallet[costName]) < costValue)
			{
				return Error(ERROR_OPERATION_FAILED, "Not enough " + costName + " for black market offer " + index, false);
			}
			wallet[costName] = Templates.Number(wallet[costName]) - costValue;
			string key = Protocol.Text(offer, "Key");
			int quantity = offer["Quantity"] != null ? (int)Templates.Number(offer["Quantity"]) : 1;
			wallet[key] = Templates.Number(wallet[key]) + quantity;
			((JsonArray)offerSet["Purchases"]).Add(new JsonObject
			{
				["SlotNumber"] = index,
				["EntityTemplateOffered"] = key,
				["Purchased"] = true,
				["PurchaseQuantity"] = quantity,
				["CostEntityTemplateId"] = costName,
				["CostAmount"] = (int)costValue
			});
			Console.WriteLine("BlackMarketService/BuyBlackMarketItem: " + quantity + " " + key + " for " + costValue + " " + costName);
			return new JsonObject { ["success"] = true };
		}
	}
}
