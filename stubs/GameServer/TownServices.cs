// Stands in for the game's server: the town's calls (MapService): a building placed, its upgrade (or
// construction) started, completed, rushed or cancelled, debris excavated, a shrine blessed, a building destroyed, a
// statue base's statue rolled and raised.
// The client reads nothing back; the player's map, wallet and counters are kept as the client left them, so that
// the next InitUser and other players' views of the town show them; an upgrade whose time passed completes at login.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		private static JsonObject Fixture(Call call, out JsonObject persistent)
		{
			persistent = null;
			JsonObject fixture = (call.Map["Fixtures"] as JsonObject)?[Protocol.Text(call.Args, "entityId")] as JsonObject;
			if (fixture != null)
			{
				if (!(fixture["PersistentData"] is JsonObject))
				{
					fixture["PersistentData"] = new JsonObject();
				}
				persistent = (JsonObject)fixture["PersistentData"];
				if (!(persistent["Upgrade"] is JsonObject))
				{
					persistent["Upgrade"] = new JsonObject { ["UpgradeLevel"] = 0 };
				}
			}
			return fixture;
		}

		/// <summary>
		/// A producer's harvest starts counting now, as the client starts it (EntityPersistentData.Initialize) for a
		/// fixture placed, or upgraded from a construction level, whose template has a Harvest and no state yet.
		/// </summary>
		private static void StartHarvest(Call call, JsonObject persistent, string template)
		{
			if (persistent["Harvest"] == null && TownTemplates.Component(template, "Harvest") != null)
			{
				persistent["Harvest"] = new JsonObject { ["LastHarvestTime"] = call.Now / 1000.0 };
			}
		}

		/// <summary>The wallet less (or, negative, plus) each amount.</summary>
		private static void Spend(Call call, Dictionary<string, double> amounts, double factor = 1)
		{
			if (!(call.Player["Wallet"] is JsonObject))
			{
				call.Player["Wallet"] = new JsonObject();
			}
			JsonObject wallet = (JsonObject)call.Player["Wallet"];
			foreach (KeyValuePair<string, double> amount in amounts)
			{
				wallet[amount.Key] = Math.Max(0, TownTemplates.Number(wallet, amount.Key) - Math.Floor(amount.Value * factor));
			}
		}

		/// <summary>
		/// The counters the template's triggers of that kind raise or set (TriggerManager: IncrementCounter,
		/// SetCounter), as the client applied them: a garrison's troop slots, say.
		/// </summary>
		private static void ApplyCounterTriggers(Call call, string template, string kind)
		{
			JsonArray triggers = TownTemplates.Component(template, "Trigger")?[kind] as JsonArray;
			if (triggers == null)
			{
				return;
			}
			if (!(call.Player["Counters"] is JsonObject))
			{
				call.Player["Counters"] = new JsonObject();
			}
			JsonObject counters = (JsonObject)call.Player["Counters"];
			foreach (JsonNode node in triggers)
			{
				JsonObject trigger = node as JsonObject;
				string key = Protocol.Text(trigger, "ActionKey");
				double quantity = Math.Truncate(TownTemplates.Number(trigger, "ActionQuantity"));
				switch (Protocol.Text(trigger, "ActionType"))
				{
					case "IncrementCounter":
						counters[key] = TownTemplates.Number(counters, key) + quantity;
						break;
					case "SetCounter":
						counters[key] = quantity;
						break;
				}
			}
		}

		/// <summary>
		/// MapPlaceFixtureTransaction: a new fixture of the template at the tile, its purchase paid, its OnPlace triggers
		/// run as the client ran them.
		/// </summary>
		[Answers("MapService/PlaceFixture")]
		private JsonObject PlaceFixture(Call call)
		{
			string entityId = Protocol.Text(call.Args, "entityId");
			string template = Protocol.Text(call.Args, "entityTemplateId");
			JsonObject shop = TownTemplates.Component(template, "Shop");
			if (TownTemplates.Component(template, "Fixture") == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No building " + template, false);
			}
			if (!(call.Map["Fixtures"] is JsonObject))
			{
				call.Map["Fixtures"] = new JsonObject();
			}
			JsonObject fixtures = (JsonObject)call.Map["Fixtures"];
			if (fixtures[entityId] != null)
			{
				return Error(ERROR_OPERATION_FAILED, "Fixture " + entityId + " exists", false);
			}
			fixtures[entityId] = new JsonObject
			{
				["Name"] = template,
				["PersistentData"] = new JsonObject
				{
					["Fixture"] = new JsonObject { ["XPos"] = call.Args["tileX"]?.DeepClone(), ["YPos"] = call.Args["tileY"]?.DeepClone() },
					["Upgrade"] = new JsonObject { ["UpgradeLevel"] = 0 }
				}
			};
			StartHarvest(call, fixtures[entityId]["PersistentData"] as JsonObject, template);
			Spend(call, LessGrants(TownTemplates.Consumed(shop, "ShopRequirements", "Purchase"), template, "OnPlace"));
			ApplyCounterTriggers(call, template, "OnPlace");
			return new JsonObject();
		}

		/// <summary>UpgradeFixtureStartTransaction: the upgrade's cost paid, its completion time its template's time from now.</summary>
		[Answers("MapService/StartUpgradeFixture")]
		private JsonObject StartUpgradeFixture(Call call)
		{
			JsonObject persistent;
			JsonObject fixture = Fixture(call, out persistent);
			JsonObject upgrade = fixture == null ? null : TownTemplates.Component(Protocol.Text(fixture, "Name"), "Upgrade");
			if (upgrade == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No upgrade for " + Protocol.Text(call.Args, "entityId"), false);
			}
			Spend(call, TownTemplates.Consumed(upgrade, "UpgradeRequirements", "Upgrade"));
			persistent["Upgrade"]["UpgradeCompleteTime"] = call.Now / 1000.0 + TownTemplates.Number(upgrade, "UpgradeTime");
			return new JsonObject();
		}

		/// <summary>
		/// UpgradeFixtureCompleteTransaction and UpgradeFixtureRushTransaction: the fixture becomes its upgrade's
		/// template, a level up, its OnUpgradeComplete triggers run as the client ran them (a vault's capacity, say);
		/// a rush pays its premium cost.
		/// </summary>
		[Answers("MapService/CompleteUpgradeFixture", "MapService/RushUpgradeFixture")]
		private JsonObject CompleteUpgradeFixture(Call call)
		{
			JsonObject persistent;
			JsonObject fixture = Fixture(call, out persistent);
			JsonObject upgrade = fixture == null ? null : TownTemplates.Component(Protocol.Text(fixture, "Name"), "Upgrade");
			string next = Protocol.Text(upgrade, "UpgradeEntityTemplateId");
			if (next == "")
			{
				return Error(ERROR_OPERATION_FAILED, "No upgrade for " + Protocol.Text(call.Args, "entityId"), false);
			}
			if (call.Args["instant"] != null)
			{
				Spend(call, TownTemplates.Consumed(upgrade, "UpgradeRequirements", "Rush"));
			}
			ApplyCounterTriggers(call, Protocol.Text(fixture, "Name"), "OnUpgradeComplete");
			Spend(call, LessGrants(new Dictionary<string, double>(), Protocol.Text(fixture, "Name"), "OnUpgradeComplete"));
			fixture["Name"] = next;
			StartHarvest(call, persistent, next);
			if (persistent["Cauldron"] is JsonObject cauldron)
			{
				// Map.UpgradePersistentData: the upgraded cauldron is idle.
				cauldron["CurrentlyProducing"] = "";
				cauldron["ProductionStart"] = 0;
			}
			persistent["Upgrade"]["UpgradeLevel"] = TownTemplates.Number(persistent["Upgrade"] as JsonObject, "UpgradeLevel") + 1;
			persistent["Upgrade"]["UpgradeCompleteTime"] = 0;
			return new JsonObject();
		}

		/// <summary>
		/// At login (InitUser): each upgrade or construction whose time has passed while the player was away completes
		/// as CompleteUpgradeFixture completes it, since the client completes only the upgrades it sees run out.
		/// </summary>
		private void CompleteDueUpgrades(JsonObject account, JsonObject player, JsonObject map, long now)
		{
			foreach (KeyValuePair<string, JsonNode> fixture in new List<KeyValuePair<string, JsonNode>>(map["Fixtures"] as JsonObject ?? new JsonObject()))
			{
				double complete = TownTemplates.Number(fixture.Value?["PersistentData"]?["Upgrade"] as JsonObject, "UpgradeCompleteTime");
				if (complete > 0 && complete <= now / 1000.0)
				{
					CompleteUpgradeFixture(new Call { Account = account, Player = player, Map = map, Args = new JsonObject { ["entityId"] = fixture.Key }, Now = now });
				}
			}
		}

		/// <summary>CancelUpgradeTransaction: the upgrade stops, half its coin and materials cost back (UpgradeComponent.CancelUpgrade).</summary>
		[Answers("MapService/CancelUpgrade")]
		private JsonObject CancelUpgrade(Call call)
		{
			JsonObject persistent;
			JsonObject fixture = Fixture(call, out persistent);
			JsonObject upgrade = fixture == null ? null : TownTemplates.Component(Protocol.Text(fixture, "Name"), "Upgrade");
			if (upgrade == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No upgrade for " + Protocol.Text(call.Args, "entityId"), false);
			}
			Dictionary<string, double> refund = new Dictionary<string, double>();
			foreach (KeyValuePair<string, double> amount in TownTemplates.Consumed(upgrade, "UpgradeRequirements", "Upgrade"))
			{
				if (amount.Key == "e_resource_coin" || amount.Key == "e_resource_upgradematerials")
				{
					refund[amount.Key] = -Math.Floor(amount.Value / 2);
				}
			}
			Spend(call, refund);
			persistent["Upgrade"]["UpgradeCompleteTime"] = 0;
			return new JsonObject();
		}

		/// <summary>
		/// ExcavateFixtureTransaction: the debris leaves the town, its cost paid and its reward (its template's
		/// OnComplete GrantResource triggers) given.
		/// </summary>
		[Answers("MapService/ExcavateFixture")]
		private JsonObject ExcavateFixture(Call call)
		{
			JsonObject persistent;
			JsonObject fixture = Fixture(call, out persistent);
			string template = fixture == null ? "" : Protocol.Text(fixture, "Name");
			JsonObject excavate = TownTemplates.Component(template, "Excavate");
			if (excavate == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No debris " + Protocol.Text(call.Args, "entityId"), false);
			}
			Spend(call, LessGrants(TownTemplates.Consumed(excavate, "ExcavateRequirements", "Excavate"), template, "OnComplete"));
			(call.Map["Fixtures"] as JsonObject).Remove(Protocol.Text(call.Args, "entityId"));
			return new JsonObject();
		}

		/// <summary>The amounts less what the template's triggers of that kind grant (GrantResource), to Spend.</summary>
		private static Dictionary<string, double> LessGrants(Dictionary<string, double> amounts, string template, string kind)
		{
			JsonArray triggers = TownTemplates.Component(template, "Trigger")?[kind] as JsonArray ?? new JsonArray();
			foreach (JsonNode node in triggers)
			{
				if (Protocol.Text(node as JsonObject, "ActionType") == "GrantResource")
				{
					string resource = Protocol.Text(node as JsonObject, "ActionKey");
					amounts[resource] = (amounts.ContainsKey(resource) ? amounts[resource] : 0) - TownTemplates.Number(node as JsonObject, "ActionQuantity");
				}
			}
			return amounts;
		}

		/// <summary>BlessFixtureTransaction: the blessing paid for and begun now (BlessComponent.BeginBless).</summary>
		[Answers("MapService/BlessFixture")]
		private JsonObject BlessFixture(Call call)
		{
			JsonObject persistent;
			JsonObject fixture = Fixture(call, out persistent);
			JsonObject bless = fixture == null ? null : TownTemplates.Component(Protocol.Text(fixture, "Name"), "Bless");
			if (bless == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No blessing for " + Protocol.Text(call.Args, "entityId"), false);
			}
			Spend(call, TownTemplates.Consumed(bless, "Requirements", "Bless"));
			persistent["Blessing"] = new JsonObject { ["BlessBeginTime"] = call.Now / 1000.0 };
			return new JsonObject();
		}

		/// <summary>
		/// DestroyBuildingTransaction (a statue converted) and DestroyMorphedBuildingTransaction (a statue base converted
		/// before its statue was placed): the fixture leaves the town, and its template's OnDestroy
		/// triggers grant their refund and change their counters, as the client ran them (StatueCreatedPopup).
		/// </summary>
		[Answers("MapService/DestroyBuilding", "MapService/DestroyMorphedBuilding")]
		private JsonObject DestroyBuilding(Call call)
		{
			JsonObject persistent;
			JsonObject fixture = Fixture(call, out persistent);
			if (fixture == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No fixture " + Protocol.Text(call.Args, "entityId"), false);
			}
			(call.Map["Fixtures"] as JsonObject).Remove(Protocol.Text(call.Args, "entityId"));
			Spend(call, LessGrants(new Dictionary<string, double>(), Protocol.Text(fixture, "Name"), "OnDestroy"));
			ApplyCounterTriggers(call, Protocol.Text(fixture, "Name"), "OnDestroy");
			return new JsonObject();
		}

		/// <summary>
		/// RollForMorphedBuildingTransaction: a statue base's statue, drawn from the statues of its rarity and tier (the
		/// templates named after it, "e_building_statue_01_tier1_..."), kept on the base so that a later roll shows the same.
		/// </summary>
		[Answers("MapService/RollMorphBuildingResults")]
		private JsonObject RollMorphBuildingResults(Call call)
		{
			JsonObject persistent;
			JsonObject fixture = Fixture(call, out persistent);
			if (fixture == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No fixture " + Protocol.Text(call.Args, "entityId"), false);
			}
			if (persistent["MorphableBuilding"]?["ResultBuilding"] is JsonObject kept)
			{
				return new JsonObject { ["result"] = kept.DeepClone() };
			}
			List<string> statues = new List<string>();
			foreach (string name in Templates.Names())
			{
				if (name.StartsWith(Protocol.Text(fixture, "Name") + "_") && Templates.Component(name, "GlobalBuff") != null)
				{
					statues.Add(name);
				}
			}
			if (statues.Count == 0)
			{
				return new JsonObject();
			}
			JsonObject result = new JsonObject
			{
				["Name"] = statues[Random.Shared.Next(statues.Count)],
				["InstanceId"] = Guid.NewGuid().ToString("N"),
				["PersistentData"] = new JsonObject { ["Fixture"] = persistent["Fixture"]?.DeepClone() }
			};
			persistent["MorphableBuilding"] = new JsonObject { ["ResultBuilding"] = result };
			return new JsonObject { ["result"] = result.DeepClone() };
		}

		/// <summary>
		/// CompleteMorphedBuildingTransaction: the statue rolled stands where its base stood, the base gone; a swap
		/// (oldEntityId) also takes the clashing statue away with its refund, as the client ran its OnDestroy triggers.
		/// </summary>
		[Answers("MapService/CompleteMorphBuilding")]
		private JsonObject CompleteMorphBuilding(Call call)
		{
			JsonObject persistent;
			JsonObject fixture = Fixture(call, out persistent);
			JsonObject result = persistent?["MorphableBuilding"]?["ResultBuilding"] as JsonObject;
			if (result == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No statue rolled for " + Protocol.Text(call.Args, "entityId"), false);
			}
			JsonObject fixtures = (JsonObject)call.Map["Fixtures"];
			fixtures.Remove(Protocol.Text(call.Args, "entityId"));
			ApplyCounterTriggers(call, Protocol.Text(fixture, "Name"), "OnMorphComplete");
			string old = Protocol.Text(call.Args, "oldEntityId");
			if (old != "" && fixtures[old] is JsonObject replaced)
			{
				fixtures.Remove(old);
				Spend(call, LessGrants(new Dictionary<string, double>(), Protocol.Text(replaced, "Name"), "OnDestroy"));
				ApplyCounterTriggers(call, Protocol.Text(replaced, "Name"), "OnDestroy");
			}
			fixtures[Protocol.Text(result, "InstanceId")] = new JsonObject
			{
				["Name"] = Protocol.Text(result, "Name"),
				["PersistentData"] = result["PersistentData"].DeepClone()
			};
			ApplyCounterTriggers(call, Protocol.Text(result, "Name"), "OnPlace");
			return new JsonObject();
		}
	}
}
