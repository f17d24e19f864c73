// Stands in for the game's server: gear and enchantment calls (crafting an item from its recipe, equipping it on a
// hero, promoting the hero whose gear is complete, enchanting a slot and the material refunded), computed from the
// item, hero and master tuning templates and kept in the player's wallet, inventory and heroes.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>The inventory entry of an item (Resource Storage "inventory"), null for a wallet resource.</summary>
		private static JsonObject InventoryEntry(Call call, string resource)
		{
			if (Protocol.Text(Templates.Component(resource, "Resource"), "Storage") != "inventory")
			{
				return null;
			}
			if (!(call.Player["Inventory"] is JsonArray))
			{
				call.Player["Inventory"] = new JsonArray();
			}
			JsonArray inventory = (JsonArray)call.Player["Inventory"];
			foreach (JsonNode entry in inventory)
			{
				if (Protocol.Text(entry as JsonObject, "Name") == resource)
				{
					return Node(Node((JsonObject)entry, "PersistentData"), "Resource");
				}
			}
			JsonObject added = new JsonObject { ["InstanceId"] = Guid.NewGuid().ToString("N"), ["Name"] = resource };
			inventory.Add(added);
			return Node(Node(added, "PersistentData"), "Resource");
		}

		/// <summary>How much of a resource the player holds, an item in the inventory, anything else in the wallet.</summary>
		private static double Held(Call call, string resource)
		{
			JsonObject item = InventoryEntry(call, resource);
			return item != null ? Number(item["quantity"]) : Number(Node(call.Player, "Wallet")[resource]);
		}

		private static void Grant(Call call, string resource, double amount)
		{
			JsonObject item = InventoryEntry(call, resource);
			JsonObject holder = item ?? Node(call.Player, "Wallet");
			string key = item != null ? "quantity" : resource;
			holder[key] = Number(holder[key]) + amount;
		}

		/// <summary>Takes the costs when the player holds all of them; false (nothing taken) when something is short.</summary>
		private static bool Pay(Call call, Dictionary<string, double> costs)
		{
			foreach (KeyValuePair<string, double> cost in costs)
			{
				if (Held(call, cost.Key) < cost.Value)
				{
					return false;
				}
			}
			foreach (KeyValuePair<string, double> cost in costs)
			{
				Grant(call, cost.Key, -cost.Value);
			}
			return true;
		}

		private static JsonObject HeroStats(Call call, string heroId)
		{
			JsonObject hero = PlayerHero(call, heroId);
			return hero == null ? null : Node(Node(hero, "PersistentData"), "Statistics");
		}

		private static JsonArray Slots(JsonObject stats, string name, JsonNode empty)
		{
			JsonArray slots = stats[name] as JsonArray ?? new JsonArray();
			while (slots.Count < 6)
			{
				slots.Add(empty.DeepClone());
			}
			stats[name] = slots;
			return slots;
		}

		/// <summary>CraftResourceTransaction: the item's Recipe is paid and one of the item is added.</summary>
		[Answers("UserService/CraftResource")]
		private JsonObject CraftResource(Call call)
		{
			string item = Protocol.Text(call.Args, "resource");
			Dictionary<string, double> recipe = TownTemplates.Consumed(Templates.Component(item, "Item"), "Requirements", "Recipe");
			if (recipe.Count == 0 || !Pay(call, recipe))
			{
				return Error(ERROR_OPERATION_FAILED, "Cannot craft " + item, false);
			}
			Grant(call, item, 1);
			return new JsonObject();
		}

		/// <summary>GearEquipTransaction: one of the player's item goes into the hero's slot, its Equip costs paid.</summary>
		[Answers("HeroService/EquipGear")]
		private JsonObject EquipGear(Call call)
		{
			string gear = Protocol.Text(call.Args, "gear");
			int slot = (int)Number(call.Args["slot"]);
			JsonObject stats = HeroStats(call, Protocol.Text(call.Args, "id"));
			Dictionary<string, double> costs = TownTemplates.Consumed(Templates.Component(gear, "Item"), "Requirements", "Equip");
			costs[gear] = (costs.ContainsKey(gear) ? costs[gear] : 0) + 1;
			if (stats == null || slot < 0 || slot >= 6 || !Pay(call, costs))
			{
				return Error(ERROR_OPERATION_FAILED, "Cannot equip " + gear + " in slot " + slot, false);
			}
			Slots(stats, "CurrentEquipment", "")[slot] = gear;
			return new JsonObject();
		}

		/// <summary>
		/// GearPromoteTransaction: a hero wearing all of its next equipment level's collection is promoted: the gear's
		/// stats stay as the hero's bonuses, the level's trait is unlocked and the slots are emptied.
		/// </summary>
		[Answers("HeroService/PromoteHero")]
		private JsonObject PromoteHero(Call call)
		{
			string heroId = Protocol.Text(call.Args, "id");
			JsonObject stats = HeroStats(call, heroId);
			int level = stats == null ? 0 : (int)Number(stats["EquipmentLevel"]);
			JsonObject next = Templates.Component(Protocol.Text(PlayerHero(call, heroId), "Name"), "Statistics")?["Equipment"]?[(level + 1).ToString()] as JsonObject;
			JsonArray wanted = Templates.Component(Protocol.Text(next, "EquipmentCollection"), "Collection")?["Equipment"] as JsonArray;
			List<string> worn = new List<string>();
			foreach (JsonNode gear in stats == null ? new JsonArray() : Slots(stats, "CurrentEquipment", ""))
			{
				if (gear.GetValue<string>() != "")
				{
					worn.Add(gear.GetValue<string>());
				}
			}
			foreach (JsonNode gear in wanted ?? new JsonArray())
			{
				if (!worn.Remove(gear.GetValue<string>()))
				{
					return Error(ERROR_OPERATION_FAILED, "Hero " + heroId + " lacks gear for level " + (level + 1), false);
				}
			}
			if (wanted == null || worn.Count > 0)
			{
				return Error(ERROR_OPERATION_FAILED, "Hero " + heroId + " cannot be promoted past " + level, false);
			}
			foreach (JsonNode gear in wanted)
			{
				foreach (KeyValuePair<string, JsonNode> stat in Templates.Component(gear.GetValue<string>(), "Item"))
				{
					if (stat.Key != "Requirements" && stat.Key != "EnchantmentMaterial")
					{
						string bonus = (stat.Key == "MaxHitPoints" ? "HitPoints" : stat.Key) + "Bonus";
						stats[bonus] = Number(stats[bonus]) + Number(stat.Value);
					}
				}
			}
			stats["EquipmentLevel"] = level + 1;
			string trait = Protocol.Text(next, "TraitUnlock");
			if (trait != "")
			{
				Node(stats, "Traits")[trait] = 1;
			}
			stats["CurrentEquipment"] = new JsonArray("", "", "", "", "", "");
			return new JsonObject();
		}

		/// <summary>The master tuning's EnchantmentLevelElements entry of the level, null past the last.</summary>
		private static JsonObject EnchantmentLevel(int level)
		{
			foreach (JsonNode element in Templates.Component("e_master_tuning", "MasterTuning")?["EnchantmentLevelElements"] as JsonArray ?? new JsonArray())
			{
				if ((int)Number(element["Level"]) == level)
				{
					return (JsonObject)element;
				}
			}
			return null;
		}

		/// <summary>
		/// RefundEnchantmentMaterialTransaction (a promotion): the material every level reached on the hero's slots
		/// cost, times the master tuning's EnchantmentMaterialPromotionGrantRate, is given back and the levels reset.
		/// </summary>
		[Answers("EnchantmentService/RefundEnchantmentMaterial")]
		private JsonObject RefundEnchantmentMaterial(Call call)
		{
			JsonObject stats = HeroStats(call, Protocol.Text(call.Args, "heroID"));
			if (stats == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No hero " + Protocol.Text(call.Args, "heroID"), false);
			}
			double rate = Number(Templates.Component("e_master_tuning", "MasterTuning")["EnchantmentMaterialPromotionGrantRate"]);
			JsonArray levels = Slots(stats, "EnchantmentLevels", 0);
			double refund = 0;
			for (int slot = 0; slot < levels.Count; slot++)
			{
				for (int level = 1; level <= (int)Number(levels[slot]); level++)
				{
					refund += Number(EnchantmentLevel(level)?["EnchantmentMaterialCost"]) * rate;
				}
				levels[slot] = 0;
			}
			Grant(call, "e_resource_enchantment_material", refund);
			return new JsonObject();
		}

		/// <summary>What an enchantment modifier (catalyst or shield) adds to the attribute (its buffs' Amount), 0 for none.</summary>
		private static double ModifierBuff(string modifier, string attribute)
		{
			double amount = 0;
			foreach (KeyValuePair<string, JsonNode> context in Templates.Component(modifier, "EnchantmentModifier")?["Effects"] as JsonObject ?? new JsonObject())
			{
				foreach (JsonNode buff in context.Value as JsonArray ?? new JsonArray())
				{
					amount += Protocol.Text(buff as JsonObject, "TargetAttribute") == attribute ? Number(buff["Amount"]) : 0;
				}
			}
			return amount;
		}

		/// <summary>
		/// EnchantGearTransaction: the next level of the hero's slot is paid with enchantment material (as much as the
		/// level costs of what the player holds, the rest from the gear given up, each worth its EnchantmentMaterial
		/// Amount) and the catalyst and shield; it succeeds with the level's SuccessChance plus the catalyst's, else
		/// breaks (a level down) with its BreakChance plus the shield's, else leaves the gear as it was.
		/// </summary>
		[Answers("EnchantmentService/EnchantGear")]
		private JsonObject EnchantGear(Call call)
		{
			JsonObject stats = HeroStats(call, Protocol.Text(call.Args, "heroID"));
			int slot = (int)Number(call.Args["gearSlot"]);
			JsonArray levels = stats == null || slot < 0 || slot >= 6 ? null : Slots(stats, "EnchantmentLevels", 0);
			JsonObject next = levels == null ? null : EnchantmentLevel((int)Number(levels[slot]) + 1);
			string catalyst = Protocol.Text(call.Args, "catalystEtID");
			string shield = Protocol.Text(call.Args, "protectionEtID");
			Dictionary<string, double> costs = new Dictionary<string, double>();
			double material = 0;
			foreach (KeyValuePair<string, JsonNode> given in call.Args["selectedGearToConsume"] as JsonObject ?? new JsonObject())
			{
				costs[given.Key] = Number(given.Value);
				material += Number(Templates.Component(given.Key, "Item")?["EnchantmentMaterial"]?["Amount"]) * (int)Number(given.Value);
			}
			double cost = Number(next?["EnchantmentMaterialCost"]);
			costs["e_resource_enchantment_material"] = Math.Min(Held(call, "e_resource_enchantment_material"), cost);
			foreach (string modifier in new[] { catalyst, shield })
			{
				if (modifier != "")
				{
					costs[modifier] = 1;
				}
			}
			if (next == null || costs["e_resource_enchantment_material"] + material < cost || !Pay(call, costs))
			{
				return Error(ERROR_OPERATION_FAILED, "Cannot enchant slot " + slot + " of " + Protocol.Text(call.Args, "heroID"), false);
			}
			bool enchanted = Random.Shared.NextDouble() < Number(next["SuccessChance"]) + ModifierBuff(catalyst, "SuccessChance");
			bool broken = !enchanted && Random.Shared.NextDouble() < Number(next["BreakChance"]) + ModifierBuff(shield, "BreakChance");
			levels[slot] = Math.Max(0, (int)Number(levels[slot]) + (enchanted ? 1 : broken ? -1 : 0));
			return new JsonObject { ["enchanted"] = enchanted, ["broken"] = broken };
		}
	}
}
