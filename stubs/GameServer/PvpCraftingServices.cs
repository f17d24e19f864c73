// Stands in for the game's server: the war college's calls (PvpService crafting): troops ordered, paid with what their
// Shop "Purchase" requirements consume, trained one after another for their ProcessTime, claimed into the college's
// stored units, rushed for gems or refunded, kept in the college's PvpCrafting block.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>The college's PvpCrafting block (CurrentProductions, StoredUnits), null when no such fixture.</summary>
		private static JsonObject Crafting(Call call)
		{
			JsonObject fixture = FixtureData(call, Protocol.Text(call.Args, "buildingId"));
			if (fixture == null)
			{
				return null;
			}
			JsonObject crafting = Node(fixture, "PvpCrafting");
			if (!(crafting["CurrentProductions"] is JsonArray))
			{
				crafting["CurrentProductions"] = new JsonArray();
			}
			Node(crafting, "StoredUnits");
			return crafting;
		}

		private static double ProcessTime(string troop)
		{
			return Number(Store.TemplateComponent(troop, "Shop")?["ProcessTime"]);
		}

		/// <summary>
		/// One unit of the troop leaves the queue (PvpCraftingComponent.RemoveCraftingItem); when it was the active one
		/// and its entry is gone, the next entry starts at the given time. False when none is queued.
		/// </summary>
		private static bool TakeFromProduction(JsonObject crafting, string troop, double now, double nextStart)
		{
			JsonArray productions = (JsonArray)crafting["CurrentProductions"];
			for (int i = 0; i < productions.Count; i++)
			{
				JsonObject entry = (JsonObject)productions[i];
				if (Protocol.Text(entry, "ItemName") != troop)
				{
					continue;
				}
				if (Number(entry["NumCrafting"]) > 1)
				{
					entry["NumCrafting"] = (int)Number(entry["NumCrafting"]) - 1;
					entry["CraftStartTime"] = now;
				}
				else
				{
					productions.RemoveAt(i);
					if (i == 0 && productions.Count > 0)
					{
						productions[0]["CraftStartTime"] = nextStart;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>StartPvpCraftingTransaction: craftQty units of the troop queued (one entry a troop), paid now.</summary>
		[Answers("PvpService/StartPvpCrafting")]
		private JsonObject StartPvpCrafting(Call call)
		{
			JsonObject crafting = Crafting(call);
			string troop = Protocol.Text(call.Args, "craftId");
			int quantity = (int)Number(call.Args["craftQty"], 1);
			JsonObject shop = Store.TemplateComponent(troop, "Shop");
			if (crafting == null || shop == null || quantity < 1)
			{
				return Error(ERROR_OPERATION_FAILED, "Cannot craft " + troop + " in " + Protocol.Text(call.Args, "buildingId"), false);
			}
			Spend(call, TownTemplates.Consumed(shop, "ShopRequirements", "Purchase"), quantity);
			JsonArray productions = (JsonArray)crafting["CurrentProductions"];
			foreach (JsonNode entry in productions)
			{
				if (Protocol.Text(entry as JsonObject, "ItemName") == troop)
				{
					entry["NumCrafting"] = (int)Number(entry["NumCrafting"]) + quantity;
					return new JsonObject();
				}
			}
			double now = call.Now / 1000.0;
			productions.Add(new JsonObject { ["ItemName"] = troop, ["SortTime"] = now, ["CraftStartTime"] = now, ["NumCrafting"] = quantity });
			return new JsonObject();
		}

		/// <summary>ClaimPvpCraftingTransaction: the finished unit joins the stored units under the id the client gave it.</summary>
		[Answers("PvpService/ClaimPvpCrafting")]
		private JsonObject ClaimPvpCrafting(Call call)
		{
			JsonObject crafting = Crafting(call);
			string troop = Protocol.Text(call.Args, "craftEtId");
			JsonObject active = (crafting?["CurrentProductions"] as JsonArray)?.Count > 0 ? (JsonObject)crafting["CurrentProductions"][0] : null;
			double done = Number(active?["CraftStartTime"]) + ProcessTime(troop);
			if (active == null || Protocol.Text(active, "ItemName") != troop || done > call.Now / 1000.0 + 1)
			{
				return Error(ERROR_OPERATION_FAILED, "No finished " + troop + " in " + Protocol.Text(call.Args, "buildingId"), false);
			}
			TakeFromProduction(crafting, troop, done, done);
			crafting["StoredUnits"][Protocol.Text(call.Args, "craftId")] = new JsonObject { ["Name"] = troop, ["PersistentData"] = new JsonObject() };
			return new JsonObject();
		}

		/// <summary>
		/// RushPvpCraftingTransaction: the target troop's units (every queued unit when none is named) are stored now
		/// under the ids the client gave them, for the gems the time left costs.
		/// </summary>
		[Answers("PvpService/RushPvpCrafting")]
		private JsonObject RushPvpCrafting(Call call)
		{
			JsonObject crafting = Crafting(call);
			string target = Protocol.Text(call.Args, "targetItemEtId");
			JsonArray ids = call.Args["craftIds"] as JsonArray;
			if (crafting == null || ids == null)
			{
				return Error(ERROR_OPERATION_FAILED, "Nothing to rush in " + Protocol.Text(call.Args, "buildingId"), false);
			}
			JsonArray productions = (JsonArray)crafting["CurrentProductions"];
			double now = call.Now / 1000.0, left = 0;
			int next = 0;
			for (int i = 0; i < productions.Count; i++)
			{
				JsonObject entry = (JsonObject)productions[i];
				string troop = Protocol.Text(entry, "ItemName");
				double start = i == 0 ? Number(entry["CraftStartTime"]) : now;
				left += start + ProcessTime(troop) * Number(entry["NumCrafting"]) - now;
				if (target != "" && troop != target)
				{
					continue;
				}
				for (int n = 0; n < Number(entry["NumCrafting"]) && next < ids.Count; n++)
				{
					crafting["StoredUnits"][ids[next++].GetValue<string>()] = new JsonObject { ["Name"] = troop, ["PersistentData"] = new JsonObject() };
				}
				productions.RemoveAt(i--);
			}
			PayGems(call, GemsForSeconds((int)left, true));
			if (productions.Count > 0)
			{
				productions[0]["CraftStartTime"] = now;
			}
			return new JsonObject();
		}

		/// <summary>RefundPvpCraftingTransaction: one queued unit of the troop taken back, its materials returned.</summary>
		[Answers("PvpService/RefundPvpCrafting")]
		private JsonObject RefundPvpCrafting(Call call)
		{
			JsonObject crafting = Crafting(call);
			string troop = Protocol.Text(call.Args, "craftId");
			double now = call.Now / 1000.0;
			if (crafting == null || !TakeFromProduction(crafting, troop, now, now))
			{
				return Error(ERROR_OPERATION_FAILED, "No " + troop + " queued in " + Protocol.Text(call.Args, "buildingId"), false);
			}
			double materials = TownTemplates.Consumed(Store.TemplateComponent(troop, "Shop"), "ShopRequirements", "Purchase").GetValueOrDefault("e_resource_upgradematerials");
			JsonObject wallet = Node(call.Player, "Wallet");
			wallet["e_resource_upgradematerials"] = Number(wallet["e_resource_upgradematerials"]) + materials;
			return new JsonObject();
		}
	}
}
