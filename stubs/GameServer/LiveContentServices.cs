// Stands in for the game's server: the seasons of time-limited content it runs (liveContent), the scores of the
// events they bring (EventService) and the calls of their black market events (BlackMarketEventService). The seasons are kept in the server's data folder, in
// livecontent.json: {seasonId: {StartTime, EndTime (server seconds), type, contents: {name: entity template}}};
// without that file the server runs no seasons.
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>The seasons kept in the data folder that have not ended by now (server seconds).</summary>
		private JsonObject RunningSeasons(long nowSeconds)
		{
			string file = Path.Combine(m_Settings.DataDir, "livecontent.json");
			JsonObject seasons = File.Exists(file)
				? JsonNode.Parse(File.ReadAllText(file), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }) as JsonObject
				: new JsonObject();
			JsonObject running = new JsonObject();
			foreach (System.Collections.Generic.KeyValuePair<string, JsonNode> season in seasons)
			{
				if (Templates.Number(season.Value?["EndTime"]) >= nowSeconds)
				{
					running[season.Key] = season.Value.DeepClone();
				}
			}
			return running;
		}

		/// <summary>The entity a running season brings under that name, or null.</summary>
		private JsonObject SeasonEntity(string name, long nowSeconds)
		{
			foreach (System.Collections.Generic.KeyValuePair<string, JsonNode> season in RunningSeasons(nowSeconds))
			{
				if (season.Value["contents"]?[name] is JsonObject entity)
				{
					return entity;
				}
			}
			return null;
		}

		/// <summary>
		/// The running events (season contents with an Event component) as EventManager keys them: the event's name and
		/// its season's StartTime (GetEventPlayerKey), with the Event component.
		/// </summary>
		private System.Collections.Generic.List<(string Key, JsonObject Event)> RunningEvents(long nowSeconds)
		{
			System.Collections.Generic.List<(string, JsonObject)> events = new System.Collections.Generic.List<(string, JsonObject)>();
			foreach (System.Collections.Generic.KeyValuePair<string, JsonNode> season in RunningSeasons(nowSeconds))
			{
				foreach (System.Collections.Generic.KeyValuePair<string, JsonNode> entity in season.Value["contents"] as JsonObject ?? new JsonObject())
				{
					if (entity.Value?["Components"]?["Event"] is JsonObject component && nowSeconds >= Templates.Number(season.Value["StartTime"]))
					{
						events.Add((entity.Key + (long)Templates.Number(season.Value["StartTime"]), component));
					}
				}
			}
			return events;
		}

		/// <summary>
		/// What EventManager.Track scores on the client, kept for the leaderboards: a change of resource by delta from
		/// source, scored in each running event whose action matches it (an empty Key or Source matches any), into the
		/// player's EventWallet under "eventKey_resource".
		/// </summary>
		internal void TrackEvents(Call call, string resource, double delta, string source)
		{
			foreach ((string key, JsonObject component) in RunningEvents(call.Now / 1000))
			{
				foreach (JsonNode action in component["Actions"] as JsonArray ?? new JsonArray())
				{
					string actionKey = Protocol.Text(action as JsonObject, "Key"), actionSource = Protocol.Text(action as JsonObject, "Source"), type = Protocol.Text(action as JsonObject, "Type");
					if ((actionKey != "" || actionSource != "") && (actionKey == "" || actionKey == resource) && (actionSource == "" || actionSource == source)
						&& ((type == "Increment" && delta > 0) || (type == "Decrement" && delta < 0) || type == "Delta"))
					{
						JsonObject wallet = Child(call.Player, "EventWallet");
						string name = key + "_" + Protocol.Text(component, "Resource");
						double multiplier = action["Multiplier"] != null ? Templates.Number(action["Multiplier"]) : 1;
						wallet[name] = System.Math.Max(0, System.Math.Floor(Templates.Number(wallet[name]) + delta * multiplier));
					}
				}
			}
		}

		/// <summary>
		/// ROGetEventLeaderboardTransaction: for each running event, the players this server keeps ranked by their score
		/// in it (most first): the top ("lbTop"), the player's neighbours ("lbNeighbors") from the zero-based rank
		/// "topNeighborRank" on, and how many scored ("lbPopulation"), each player as PlayerSocial reads it with
		/// EventScores.
		/// </summary>
		[Answers("EventService/GetLeaderboardEntries")]
		private JsonObject GetEventLeaderboardEntries(Call call)
		{
			JsonObject top = new JsonObject(), neighbors = new JsonObject(), ranks = new JsonObject(), populations = new JsonObject();
			string self = Protocol.Text(call.Account, "PlatformUserId");
			foreach ((string key, JsonObject component) in RunningEvents(call.Now / 1000))
			{
				string name = key + "_" + Protocol.Text(component, "Resource");
				System.Collections.Generic.List<(double Score, JsonObject Social)> ranked = new System.Collections.Generic.List<(double, JsonObject)>();
				foreach (System.Collections.Generic.KeyValuePair<string, JsonObject> entry in m_Store.PlayerStates())
				{
					JsonObject player = entry.Value["player"] as JsonObject;
					double score = Templates.Number(player?["EventWallet"]?[name]);
					if (score > 0)
					{
						JsonObject social = PvpSocial(entry.Key, player);
						social["EventScores"] = new JsonObject { [key] = score };
						ranked.Add((score, social));
					}
				}
				ranked.Sort((a, b) => b.Score.CompareTo(a.Score));
				int selfRank = ranked.FindIndex(r => Protocol.Text(r.Social, "PlayerId") == self);
				int first = System.Math.Max(0, selfRank - LEADERBOARD_NEIGHBORS);
				JsonArray topList = new JsonArray(), neighborList = new JsonArray();
				for (int i = 0; i < ranked.Count && i < LEADERBOARD_TOP; i++)
				{
					topList.Add(ranked[i].Social.DeepClone());
				}
				for (int i = first; selfRank >= 0 && i < ranked.Count && i <= selfRank + LEADERBOARD_NEIGHBORS; i++)
				{
					neighborList.Add(ranked[i].Social.DeepClone());
				}
				top[key] = topList;
				neighbors[key] = neighborList;
				ranks[key] = first;
				populations[key] = ranked.Count;
			}
			return new JsonObject { ["lbTop"] = top, ["lbNeighbors"] = neighbors, ["topNeighborRank"] = ranks, ["lbPopulation"] = populations };
		}

		/// <summary>
		/// BuyBlackMarketEventItemTransaction(EventEtID, ItemIndex): the event's item at that index, while the event's
		/// window (EventStartTime..EventEndTime) holds and its Limit is not reached: its Purchase requirements' resources
		/// taken, the item granted as BlackMarketEventManager.BuyItem shows it (gold and stone to the inbox, other
		/// resources to the wallet; this stand-in's seasons sell no heroes), and the purchase counted in BlackMarketEventHistory as the client keeps it.
		/// </summary>
		[Answers("BlackMarketEventService/BuyBlackMarketEventItem")]
		private JsonObject BuyBlackMarketEventItem(Call call)
		{
			string eventId = Protocol.Text(call.Args, "EventEtID");
			int index = (int)Templates.Number(call.Args["ItemIndex"]);
			JsonObject collection = SeasonEntity(eventId, call.Now / 1000)?["Components"]?["BlackMarketEventCollection"] as JsonObject;
			JsonArray items = collection?["BlackMarketEventCollectionItems"] as JsonArray;
			double now = call.Now / 1000d;
			if (items == null || index < 0 || index >= items.Count || now < Templates.Number(collection["EventStartTime"]) || now > Templates.Number(collection["EventEndTime"]))
			{
				return Error(ERROR_OPERATION_FAILED, "No black market event item " + eventId + "/" + index + " on sale", false);
			}
			JsonObject item = (JsonObject)items[index];

			JsonObject history = Child(call.Player, "BlackMarketEventHistory");
			if (!(history["PurchaseLogs"] is JsonArray))
			{
				history["PurchaseLogs"] = new JsonArray();
			}
			JsonObject log = null;
			foreach (JsonNode node in (JsonArray)history["PurchaseLogs"])
			{
				log = Protocol.Text(node as JsonObject, "EventEntityTemplateID") == eventId ? (JsonObject)node : log;
			}
			if (log == null)
			{
				((JsonArray)history["PurchaseLogs"]).Add(log = new JsonObject { ["EventEntityTemplateID"] = eventId, ["PurchaseSlots"] = new JsonArray() });
			}
			JsonObject slot = null;
			foreach (JsonNode node in (JsonArray)log["PurchaseSlots"])
			{
				slot = (int)Templates.Number(node["SlotNumber"]) == index ? (JsonObject)node : slot;
			}
			int limit = (int)Templates.Number(item["Limit"]);
			if (slot != null && Templates.Number(slot["Purchased"]) >= Templates.Number(slot["Limit"]))
			{
				return Error(ERROR_OPERATION_FAILED, "Black market event item " + eventId + "/" + index + " bought up to its limit", false);
			}

			JsonArray purchase = item["Purchase"] as JsonArray ?? new JsonArray();
			foreach (JsonNode cost in purchase)
			{
				if (Protocol.Text(cost as JsonObject, "Type") == "ConsumeResourceRequirement" && WalletValue(call.Player, Protocol.Text(cost as JsonObject, "CounterName")) < Templates.Number(cost["Value"]))
				{
					return Error(ERROR_OPERATION_FAILED, "Not enough " + Protocol.Text(cost as JsonObject, "CounterName") + " for " + eventId + "/" + index, false);
				}
			}
			foreach (JsonNode cost in purchase)
			{
				if (Protocol.Text(cost as JsonObject, "Type") == "ConsumeResourceRequirement")
				{
					AddToWallet(call.Player, Protocol.Text(cost as JsonObject, "CounterName"), -Templates.Number(cost["Value"]));
				}
			}

			string key = Protocol.Text(item, "EntityTemplateId");
			double quantity = item["Quantity"] != null ? Templates.Number(item["Quantity"]) : 1;
			if (key == "e_resource_coin" || key == "e_resource_upgradematerials")
			{
				AddMessage(call, null, "ResourceGrant", new JsonObject { ["Resource"] = key, ["Quantity"] = quantity.ToString(System.Globalization.CultureInfo.InvariantCulture) }, null, false);
			}
			else
			{
				AddToWallet(call.Player, key, quantity);
			}
			if (slot == null)
			{
				((JsonArray)log["PurchaseSlots"]).Add(slot = new JsonObject
				{
					["SlotNumber"] = index,
					["EntityTemplateOffered"] = key,
					["PurchaseQuantity"] = quantity,
					["PurchaseRequirements"] = purchase.DeepClone(),
					["Limit"] = limit,
					["Purchased"] = 0
				});
			}
			slot["Purchased"] = Templates.Number(slot["Purchased"]) + 1;
			System.Console.WriteLine("BlackMarketEventService/BuyBlackMarketEventItem: " + quantity + " " + key + " from " + eventId);
			return new JsonObject();
		}
	}
}
