// Stands in for the game's server: the day's scratch card (ScratchCardService), kept in the player's state as
// ScratchCard.loadFromServerData reads it: the card (a template with a ScratchCard component), its start (server
// seconds; a card lasts a day), its 15 chests' rolled rewards (inbox items, null while closed) and the chests
// opened, in order.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		private const int SCRATCH_CHESTS = 15;

		/// <summary>
		/// ScratchCardResetTransaction: a new card when the player has none running (none dealt, its day over or its
		/// master tuning's BaseScratches used): "scratch" its template, "startTime" now.
		/// </summary>
		[Answers("ScratchCardService/ResetScratchCard")]
		private JsonObject ResetScratchCard(Call call)
		{
			long now = call.Now / 1000;
			int baseScratches = (int)Templates.Number(Templates.Component("e_master_tuning", "MasterTuning")?["BaseScratches"]);
			JsonObject card = call.Player["ScratchCard"] as JsonObject;
			if (card != null && Protocol.Text(card, "ScratchCardETID") != "" && now < Templates.Number(card["StartTime"]) + 86400 && Templates.Number(card["Scratches"]) < baseScratches)
			{
				return Error(ERROR_OPERATION_FAILED, "The scratch card is still running", false);
			}
			string name = null;
			foreach (string template in Templates.Names())
			{
				name = name ?? (Templates.Component(template, "ScratchCard") != null ? template : null);
			}
			if (name == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No scratch card to deal", false);
			}
			JsonArray rolled = new JsonArray(), scratched = new JsonArray();
			for (int i = 0; i < SCRATCH_CHESTS; i++)
			{
				rolled.Add(null);
			}
			for (int i = 0; i < baseScratches; i++)
			{
				scratched.Add(-1);
			}
			call.Player["ScratchCard"] = new JsonObject { ["ScratchCardETID"] = name, ["Scratches"] = 0, ["StartTime"] = now, ["RolledRewards"] = rolled, ["ScratchedIndices"] = scratched };
			return new JsonObject { ["scratch"] = name, ["startTime"] = now };
		}

		/// <summary>
		/// ScratchCardRollTransaction(scratchIndex): a closed chest of the running card opened for the card's Purchase
		/// (its keys): a reward drawn from the loot table its OnSuccess GrantLoot trigger names, sent to the inbox, its
		/// message kept as the chest's rolled reward; "results"/"resultsRaw" as a shop purchase tells them,
		/// "rolledRewards" the chests.
		/// </summary>
		[Answers("ScratchCardService/RollReward")]
		private JsonObject RollScratchReward(Call call)
		{
			JsonObject card = call.Player["ScratchCard"] as JsonObject;
			int index = (int)Templates.Number(call.Args["scratchIndex"]);
			JsonArray rolled = card?["RolledRewards"] as JsonArray;
			string name = Protocol.Text(card, "ScratchCardETID");
			if (rolled == null || name == "" || call.Now / 1000d >= Templates.Number(card["StartTime"]) + 86400 || index < 0 || index >= rolled.Count || rolled[index] != null)
			{
				return Error(ERROR_OPERATION_FAILED, "No closed chest " + index + " on a running scratch card", false);
			}
			JsonArray costs = Templates.Component(name, "ScratchCard")?["Requirements"]?["Purchase"] as JsonArray ?? new JsonArray();
			foreach (JsonNode cost in costs)
			{
				if (WalletValue(call.Player, Protocol.Text(cost as JsonObject, "CounterName")) < Templates.Number(cost["Value"]))
				{
					return Error(ERROR_OPERATION_FAILED, "Not enough " + Protocol.Text(cost as JsonObject, "CounterName") + " to open a chest", false);
				}
			}
			string loot = null;
			foreach (JsonNode trigger in Templates.Component(name, "Trigger")?["OnSuccess"] as JsonArray ?? new JsonArray())
			{
				loot = loot ?? (Protocol.Text(trigger as JsonObject, "ActionType") == "GrantLoot" ? Protocol.Text(trigger as JsonObject, "ActionKey") : null);
			}
			JsonArray contents = new JsonArray();
			foreach (JsonNode table in Templates.Component(loot ?? "", "Roll")?["RollTables"] as JsonArray ?? new JsonArray())
			{
				foreach (JsonNode content in table?["Contents"] as JsonArray ?? new JsonArray())
				{
					if (Protocol.Text(content as JsonObject, "Type") == "ResourceGrant")
					{
						contents.Add(content.DeepClone());
					}
				}
			}
			if (contents.Count == 0)
			{
				return Error(ERROR_OPERATION_FAILED, "Scratch card " + name + " has no prizes", false);
			}
			foreach (JsonNode cost in costs)
			{
				AddToWallet(call.Player, Protocol.Text(cost as JsonObject, "CounterName"), -Templates.Number(cost["Value"]));
			}
			JsonNode prize = contents[s_LootRandom.Next(contents.Count)];
			string resource = Protocol.Text(prize as JsonObject, "Key");
			int quantity = prize["Quantity"] != null ? (int)Templates.Number(prize["Quantity"]) : 1;
			rolled[index] = AddMessage(call, null, "ResourceGrant", new JsonObject { ["Resource"] = resource, ["Quantity"] = quantity }, null, false).DeepClone();
			int scratches = (int)Templates.Number(card["Scratches"]);
			if (card["ScratchedIndices"] is JsonArray scratched && scratches < scratched.Count)
			{
				scratched[scratches] = index;
			}
			card["Scratches"] = scratches + 1;
			System.Console.WriteLine("ScratchCardService/RollReward: chest " + index + " of " + name + " holds " + quantity + " " + resource);
			return new JsonObject
			{
				["success"] = true,
				["results"] = new JsonObject { [resource] = quantity },
				["resultsRaw"] = new JsonArray { new JsonObject { [resource] = quantity } },
				["rolledRewards"] = rolled.DeepClone()
			};
		}
	}
}
