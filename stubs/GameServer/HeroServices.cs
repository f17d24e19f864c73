// Stands in for the game's server: the heroes' calls (HeroService): recruiting in the portal (the recruit rolled
// from the hero templates), the oath building, naming, selling and the roster, kept in the player's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		private static readonly Random s_HeroRandom = new Random();

		private static JsonObject Node(JsonObject parent, string name)
		{
			if (!(parent[name] is JsonObject))
			{
				parent[name] = new JsonObject();
			}
			return (JsonObject)parent[name];
		}

		/// <summary>The fixture's PersistentData, null when the map has no such fixture.</summary>
		private static JsonObject FixtureData(Call call, string entityId)
		{
			JsonObject fixture = entityId == null ? null : (call.Map["Fixtures"] as JsonObject)?[entityId] as JsonObject;
			return fixture == null ? null : Node(fixture, "PersistentData");
		}

		private static JsonObject PlayerHero(Call call, string heroId)
		{
			return heroId == null ? null : (call.Player["Heroes"] as JsonObject)?[heroId] as JsonObject;
		}

		private static double Number(JsonNode node, double fallback = 0)
		{
			return node == null ? fallback : double.Parse(node.ToJsonString().Trim('"'), CultureInfo.InvariantCulture);
		}

		private static void AddCounter(Call call, string name, double amount)
		{
			JsonObject counters = Node(call.Player, "Counters");
			counters[name] = Number(counters[name]) + amount;
		}

		/// <summary>The recruitment block of a portal with no recruit (RecruitmentData.Init), keeping the last pair.</summary>
		private static JsonObject EmptyRecruitment(JsonObject old)
		{
			return new JsonObject
			{
				["Hero0"] = "",
				["Hero1"] = "",
				["LastHero0"] = old?["Hero0"]?.DeepClone() ?? "",
				["LastHero1"] = old?["Hero1"]?.DeepClone() ?? "",
				["RecruitmentStartTime"] = 0,
				["DurationOverride"] = -1,
				["HeroResult"] = new JsonObject { ["InstanceId"] = "", ["Name"] = "", ["PersistentData"] = new JsonObject() }
			};
		}

		private static List<string> Labels(string heroTemplate)
		{
			List<string> labels = new List<string>();
			if (Store.TemplateComponent(heroTemplate, "Statistics")?["Labels"] is JsonArray array)
			{
				foreach (JsonNode label in array)
				{
					labels.Add(label.GetValue<string>());
				}
			}
			return labels;
		}

		/// <summary>
		/// The gems a rush of that many seconds costs (PremiumCurrencyManager.GetGemCostForResource for
		/// e_resource_time_seconds): free up to the master tuning's FreeTimeSeconds, else the exchange table of
		/// e_master_gem_exchange_rates (an exact key, the first key's gems below it, floored interpolation between
		/// keys, the last key's rate above them); preventFree (a war college's rush) skips the free time.
		/// </summary>
		internal static int GemsForSeconds(int seconds, bool preventFree = false)
		{
			if (seconds <= 0 || (!preventFree && seconds <= Number(Store.TemplateComponent("e_master_tuning", "MasterTuning")?["FreeTimeSeconds"])))
			{
				return 0;
			}
			JsonObject table = (Store.TemplateComponent("e_master_gem_exchange_rates", "MasterTuning")?["ExchangeRates"] as JsonObject)?["e_resource_time_seconds"] as JsonObject;
			double prevKey = 0, prevGems = 0;
			int count = 0;
			foreach (KeyValuePair<string, JsonNode> pair in table ?? new JsonObject())
			{
				double key = double.Parse(pair.Key, CultureInfo.InvariantCulture);
				double gems = Number(pair.Value);
				if (key == seconds)
				{
					return (int)gems;
				}
				if (key > seconds)
				{
					return count == 0 ? (int)gems : (int)Math.Floor((seconds - prevKey) / ((key - prevKey) / (gems - prevGems)) + prevGems);
				}
				prevKey = key;
				prevGems = gems;
				count++;
			}
			return count > 0 ? (int)Math.Floor(seconds / (prevKey / prevGems)) : 0;
		}

		private static void PayGems(Call call, int gems)
		{
			JsonObject wallet = Node(call.Player, "Wallet");
			wallet["e_resource_premium"] = Number(wallet["e_resource_premium"]) - gems;
		}

		/// <summary>
		/// The recruit of two heroes, as the portal's outcome table shows it (RecruitmentTableComponent): the table of
		/// the pair's sexes (e_recruitment_mm/ff/mf), the heroes whose labels the pair holds between them, one drawn
		/// by the table's weights.
		/// </summary>
		internal static string RollRecruit(string template0, string template1)
		{
			string sex0 = Protocol.Text(Store.TemplateComponent(template0, "Statistics"), "Sex");
			string sex1 = Protocol.Text(Store.TemplateComponent(template1, "Statistics"), "Sex");
			string table = sex0 == "Male" && sex1 == "Male" ? "e_recruitment_mm" : sex0 == "Female" && sex1 == "Female" ? "e_recruitment_ff" : "e_recruitment_mf";
			List<string> pair = Labels(template0);
			pair.AddRange(Labels(template1));
			List<KeyValuePair<string, double>> outcomes = new List<KeyValuePair<string, double>>();
			double total = 0;
			JsonObject data = Store.TemplateComponent(table, "RecruitmentTable")?["RecruitData"] as JsonObject;
			foreach (KeyValuePair<string, JsonNode> item in data ?? new JsonObject())
			{
				if (Store.Template(item.Key) == null || !Labels(item.Key).TrueForAll(pair.Contains))
				{
					continue;
				}
				outcomes.Add(new KeyValuePair<string, double>(item.Key, Number(item.Value)));
				total += Number(item.Value);
			}
			double roll = s_HeroRandom.NextDouble() * total;
			foreach (KeyValuePair<string, double> outcome in outcomes)
			{
				roll -= outcome.Value;
				if (roll < 0)
				{
					return outcome.Key;
				}
			}
			return outcomes.Count > 0 ? outcomes[outcomes.Count - 1].Key : null;
		}

		/// <summary>
		/// StartRecruitingTransaction: the portal sends its two heroes; the answer is the recruit ("heroResult": Name,
		/// InstanceId, PersistentData) and the portal ("eId"), kept on the portal with the start time.
		/// </summary>
		[Answers("HeroService/StartRecruit")]
		private JsonObject StartRecruit(Call call)
		{
			string entityId = Protocol.Text(call.Args, "entityId");
			string id0 = Protocol.Text(call.Args, "id0");
			string id1 = Protocol.Text(call.Args, "id1");
			JsonObject portal = FixtureData(call, entityId);
			JsonObject hero0 = PlayerHero(call, id0);
			JsonObject hero1 = PlayerHero(call, id1);
			if (portal == null || hero0 == null || hero1 == null || id0 == id1)
			{
				return Error(ERROR_OPERATION_FAILED, "Cannot recruit in " + entityId + " with " + id0 + " and " + id1, false);
			}
			string recruit = RollRecruit(Protocol.Text(hero0, "Name"), Protocol.Text(hero1, "Name"));
			if (recruit == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No recruit for " + Protocol.Text(hero0, "Name") + " and " + Protocol.Text(hero1, "Name"), false);
			}
			// A new hero starts at level 1 with its first trait (the template's equipment level 0), as the client's
			// EntityPersistentData.Initialize makes one.
			JsonObject traits = new JsonObject();
			string firstTrait = Protocol.Text(Store.TemplateComponent(recruit, "Statistics")?["Equipment"]?["0"] as JsonObject, "TraitUnlock");
			if (firstTrait != "")
			{
				traits[firstTrait] = 1;
			}
			JsonObject heroResult = new JsonObject
			{
				["Name"] = recruit,
				["InstanceId"] = Guid.NewGuid().ToString(),
				["PersistentData"] = new JsonObject { ["Statistics"] = new JsonObject { ["XP"] = 0, ["EvolveLevel"] = 1, ["HairType"] = 1, ["Traits"] = traits } }
			};
			portal["Recruitment"] = new JsonObject
			{
				["Hero0"] = id0,
				["Hero1"] = id1,
				["LastHero0"] = id0,
				["LastHero1"] = id1,
				["RecruitmentStartTime"] = call.Now / 1000.0,
				["DurationOverride"] = -1,
				["HeroResult"] = heroResult.DeepClone()
			};
			call.Player["LastRecruiterA"] = id0;
			call.Player["LastRecruiterB"] = id1;
			AddCounter(call, "RecruitStarted", 1);
			return new JsonObject { ["heroResult"] = heroResult, ["eId"] = entityId };
		}

		/// <summary>RushRecruitTransaction: the portal's recruit is ready now (RecruitmentData.RushRecruitment).</summary>
		[Answers("HeroService/RushRecruit", "HeroService/FinishRecruit")]
		private JsonObject RushRecruit(Call call)
		{
			string entityId = Protocol.Text(call.Args, "entityId");
			JsonObject recruitment = FixtureData(call, entityId)?["Recruitment"] as JsonObject;
			if (recruitment == null || Protocol.Text(recruitment["HeroResult"] as JsonObject, "Name") == "")
			{
				return Error(ERROR_OPERATION_FAILED, "No recruit in " + entityId, false);
			}
			// Paid once the free rushes (the master tuning's FreeHeroRushes) are used up, for the time still left.
			JsonObject hero = recruitment["HeroResult"] as JsonObject;
			double end = Number(recruitment["RecruitmentStartTime"]) + Number(Store.TemplateComponent(Protocol.Text(hero, "Name"), "Statistics")?["RecruitmentTime"]);
			double finished = Number((call.Player["Counters"] as JsonObject)?["RecruitFinished"]);
			if (finished >= Number(Store.TemplateComponent("e_master_tuning", "MasterTuning")?["FreeHeroRushes"]))
			{
				PayGems(call, GemsForSeconds((int)(end - call.Now / 1000.0)));
			}
			recruitment["RecruitmentStartTime"] = 1;
			return new JsonObject();
		}

		/// <summary>SellRecruitTransaction: the recruit waiting in the portal (or the oath building) is let go.</summary>
		[Answers("HeroService/SellRecruit")]
		private JsonObject SellRecruit(Call call)
		{
			string buildingId = Protocol.Text(call.Args, "buildingId");
			JsonObject building = FixtureData(call, buildingId);
			if (building == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No building " + buildingId, false);
			}
			string residentId = Protocol.Text(call.Args, "residentId");
			JsonObject recruitment = building["Recruitment"] as JsonObject;
			JsonObject resident = recruitment != null ? recruitment["HeroResult"] as JsonObject : TakeResident(building, residentId);
			if (resident == null || Protocol.Text(resident, "InstanceId") != residentId)
			{
				return Error(ERROR_OPERATION_FAILED, "No recruit " + residentId + " in " + buildingId, false);
			}
			if (recruitment != null)
			{
				building["Recruitment"] = EmptyRecruitment(recruitment);
				AddCounter(call, "RecruitFinished", 1);
			}
			else
			{
				AddCounter(call, "ProcessingFinished", 1);
			}
			GrantOnSell(call, Protocol.Text(resident, "Name"));
			return new JsonObject();
		}

		/// <summary>The resident of the building's Processing block, removed with its start time.</summary>
		private static JsonObject TakeResident(JsonObject building, string residentId)
		{
			JsonObject processing = building["Processing"] as JsonObject;
			JsonArray residents = processing?["Residents"] as JsonArray;
			JsonArray starts = processing?["ProcessingStartTime"] as JsonArray;
			for (int i = 0; residents != null && i < residents.Count; i++)
			{
				JsonObject resident = residents[i] as JsonObject;
				if (Protocol.Text(resident, "InstanceId") == residentId)
				{
					residents.RemoveAt(i);
					if (starts != null && i < starts.Count)
					{
						starts.RemoveAt(i);
					}
					return resident;
				}
			}
			return null;
		}

		/// <summary>StartProcessingHeroTransaction: the portal's recruit goes into the oath building, starting now.</summary>
		[Answers("HeroService/StartProcessingHero")]
		private JsonObject StartProcessingHero(Call call)
		{
			JsonObject dest = FixtureData(call, Protocol.Text(call.Args, "destBuildingId"));
			JsonObject source = FixtureData(call, Protocol.Text(call.Args, "sourceBuildingId"));
			JsonObject recruitment = source?["Recruitment"] as JsonObject;
			JsonObject hero = recruitment?["HeroResult"] as JsonObject;
			if (dest == null || hero == null || Protocol.Text(hero, "InstanceId") != Protocol.Text(call.Args, "residentId"))
			{
				return Error(ERROR_OPERATION_FAILED, "No recruit " + Protocol.Text(call.Args, "residentId") + " to process", false);
			}
			JsonObject processing = Node(dest, "Processing");
			if (!(processing["Residents"] is JsonArray))
			{
				processing["Residents"] = new JsonArray();
			}
			if (!(processing["ProcessingStartTime"] is JsonArray))
			{
				processing["ProcessingStartTime"] = new JsonArray();
			}
			((JsonArray)processing["Residents"]).Add(hero.DeepClone());
			((JsonArray)processing["ProcessingStartTime"]).Add(call.Now / 1000.0);
			source["Recruitment"] = EmptyRecruitment(recruitment);
			AddCounter(call, "RecruitFinished", 1);
			AddCounter(call, "ProcessStarted", 1);
			return new JsonObject();
		}

		/// <summary>NameHeroTransaction: the resident of the building (its recruit or oath taker) gets the name.</summary>
		[Answers("HeroService/NameHero")]
		private JsonObject NameHero(Call call)
		{
			JsonObject building = FixtureData(call, Protocol.Text(call.Args, "buildingId"));
			string residentId = Protocol.Text(call.Args, "residentId");
			string name = Protocol.Text(call.Args, "customName");
			JsonObject hero = null;
			foreach (JsonNode resident in (building?["Processing"] as JsonObject)?["Residents"] as JsonArray ?? new JsonArray())
			{
				if (Protocol.Text(resident as JsonObject, "InstanceId") == residentId)
				{
					hero = (JsonObject)resident;
				}
			}
			JsonObject recruit = (building?["Recruitment"] as JsonObject)?["HeroResult"] as JsonObject;
			if (hero == null && Protocol.Text(recruit, "InstanceId") == residentId)
			{
				hero = recruit;
			}
			if (hero == null || name.Trim() == "")
			{
				return Error(ERROR_OPERATION_FAILED, "Cannot name " + residentId, false);
			}
			Node(Node(hero, "PersistentData"), "Statistics")["CustomName"] = name;
			return new JsonObject();
		}

		/// <summary>AcceptHeroTransaction: the oath taker joins the player's heroes, stored now.</summary>
		[Answers("HeroService/AcceptHero")]
		private JsonObject AcceptHero(Call call)
		{
			JsonObject building = FixtureData(call, Protocol.Text(call.Args, "buildingId"));
			JsonObject hero = building == null ? null : TakeResident(building, Protocol.Text(call.Args, "residentId"));
			if (hero == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No resident " + Protocol.Text(call.Args, "residentId"), false);
			}
			Node(Node(hero, "PersistentData"), "Statistics")["StorageTimestamp"] = call.Now / 1000;
			Node(call.Player, "Heroes")[Protocol.Text(hero, "InstanceId")] = hero;
			AddCounter(call, "ProcessingFinished", 1);
			AddCounter(call, "StoredHero", 1);
			return new JsonObject();
		}

		/// <summary>What the hero template's OnSell trigger grants (GrantResource actions), added to the player's wallet.</summary>
		private static void GrantOnSell(Call call, string heroTemplate)
		{
			JsonArray actions = (Store.Template(heroTemplate)?["Components"] as JsonObject)?["Trigger"]?["OnSell"] as JsonArray;
			JsonObject wallet = Node(call.Player, "Wallet");
			foreach (JsonNode action in actions ?? new JsonArray())
			{
				if (Protocol.Text(action as JsonObject, "ActionType") == "GrantResource")
				{
					string resource = Protocol.Text(action as JsonObject, "ActionKey");
					wallet[resource] = Number(wallet[resource]) + Number(action["ActionQuantity"]);
				}
			}
		}

		/// <summary>RenameHeroTransaction: the player's hero gets the name.</summary>
		[Answers("HeroService/RenameHero")]
		private JsonObject RenameHero(Call call)
		{
			JsonObject hero = PlayerHero(call, Protocol.Text(call.Args, "heroId"));
			string name = Protocol.Text(call.Args, "customName").Trim();
			if (hero == null || name.Length < 2)
			{
				return Error(ERROR_OPERATION_FAILED, "Cannot rename " + Protocol.Text(call.Args, "heroId") + " to '" + name + "'", false);
			}
			Node(Node(hero, "PersistentData"), "Statistics")["CustomName"] = name;
			return new JsonObject();
		}

		/// <summary>SellHeroTransaction: the hero leaves the player's heroes, for what its template's OnSell grants.</summary>
		[Answers("HeroService/SellHero")]
		private JsonObject SellHero(Call call)
		{
			string heroId = Protocol.Text(call.Args, "heroId");
			JsonObject hero = PlayerHero(call, heroId);
			if (hero == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No hero " + heroId, false);
			}
			((JsonObject)call.Player["Heroes"]).Remove(heroId);
			GrantOnSell(call, Protocol.Text(hero, "Name"));
			return new JsonObject();
		}

		/// <summary>
		/// EvolveHeroTransaction: the hero's next star (EvolveLevel + 1), paid with what its level's Evolve requirements
		/// consume (ConsumeResourceRequirement) from the wallet, as the client paid it.
		/// </summary>
		[Answers("HeroService/EvolveHero")]
		private JsonObject EvolveHero(Call call)
		{
			string heroId = Protocol.Text(call.Args, "id");
			JsonObject hero = PlayerHero(call, heroId);
			JsonObject stats = hero == null ? null : Node(Node(hero, "PersistentData"), "Statistics");
			int level = stats == null ? 0 : (int)Number(stats["EvolveLevel"], 1);
			JsonObject levels = Store.TemplateComponent(Protocol.Text(hero, "Name"), "Statistics")?["AttributeEvolveLevels"] as JsonObject;
			JsonArray evolve = (levels?[level.ToString()] as JsonObject)?["Requirements"]?["Evolve"] as JsonArray;
			if (evolve == null || levels[(level + 1).ToString()] == null)
			{
				return Error(ERROR_OPERATION_FAILED, "Hero " + heroId + " cannot evolve past " + level, false);
			}
			JsonObject wallet = Node(call.Player, "Wallet");
			foreach (JsonNode requirement in evolve)
			{
				if (Protocol.Text(requirement as JsonObject, "Type") == "ConsumeResourceRequirement")
				{
					string resource = Protocol.Text(requirement as JsonObject, "CounterName");
					wallet[resource] = Number(wallet[resource]) - Number(requirement["Value"]);
				}
			}
			stats["EvolveLevel"] = level + 1;
			return new JsonObject();
		}

		/// <summary>The XP at which the hero level starts (e_level_hero's LevelCurve), -1 for a level past the curve.</summary>
		private static int HeroLevelXP(int level)
		{
			foreach (JsonNode point in Store.TemplateComponent("e_level_hero", "LevelCurve")?["CurveData"] as JsonArray ?? new JsonArray())
			{
				if ((int)Number(point["Level"]) == level)
				{
					return (int)Number(point["XP"]);
				}
			}
			return -1;
		}

		/// <summary>
		/// AddHeroXPTransaction (TrainingPopup.OnTrainClicked): the hero gains the XP between its level's start and the
		/// next one's, paid with as many materials, as the client did.
		/// </summary>
		[Answers("HeroService/AddHeroXP")]
		private JsonObject AddHeroXP(Call call)
		{
			string heroId = Protocol.Text(call.Args, "heroId");
			JsonObject hero = PlayerHero(call, heroId);
			JsonObject stats = hero == null ? null : Node(Node(hero, "PersistentData"), "Statistics");
			JsonObject wallet = Node(call.Player, "Wallet");
			double xp = Number(stats?["XP"]);
			int level = 0;
			while (HeroLevelXP(level + 1) >= 0 && xp >= HeroLevelXP(level + 1))
			{
				level++;
			}
			int needed = HeroLevelXP(level + 1) - HeroLevelXP(level);
			if (stats == null || HeroLevelXP(level + 1) < 0 || Number(wallet["e_resource_upgradematerials"]) < needed)
			{
				return Error(ERROR_OPERATION_FAILED, "Hero " + heroId + " cannot train past level " + level, false);
			}
			stats["XP"] = xp + needed;
			wallet["e_resource_upgradematerials"] = Number(wallet["e_resource_upgradematerials"]) - needed;
			return new JsonObject();
		}

		/// <summary>
		/// StoreInitialHeroTransaction (Map.UpgradePersistentData): the first hero moves into the building its upgrade made
		/// a home for it, stored now.
		/// </summary>
		[Answers("HeroService/StoreInitialHero")]
		private JsonObject StoreInitialHero(Call call)
		{
			string heroId = Protocol.Text(call.Args, "heroId");
			JsonObject building = FixtureData(call, Protocol.Text(call.Args, "destBuildingId"));
			JsonObject hero = PlayerHero(call, heroId);
			if (building == null || hero == null || heroId != Protocol.Text(call.Player, "InitialHero"))
			{
				return Error(ERROR_OPERATION_FAILED, "Cannot store " + heroId + " in " + Protocol.Text(call.Args, "destBuildingId"), false);
			}
			JsonObject storage = Node(building, "Storage");
			if (!(storage["Residents"] is JsonArray))
			{
				storage["Residents"] = new JsonArray();
			}
			((JsonArray)storage["Residents"]).Add(heroId);
			Node(Node(hero, "PersistentData"), "Statistics")["StorageTimestamp"] = call.Now / 1000;
			return new JsonObject();
		}
	}
}
