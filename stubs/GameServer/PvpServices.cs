// Stands in for the game's server: the PvP calls, answered from the players this server keeps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		// How many players the top of the PvP leaderboard lists, and how many on each side of the player.
		private const int LEADERBOARD_TOP = 50;
		private const int LEADERBOARD_NEIGHBORS = 5;

		// How long a beaten defender is shielded from further attacks.
		private const int DEFEAT_SHIELD_SECONDS = 4 * 3600;

		private static readonly Random s_PvpRandom = new Random();

		/// <summary>
		/// ROGetPvpLeaderboardTransaction: the players registered for PvP ranked by trophies (most first): the top
		/// ("lbTop"), and the player's neighbours ("lbNeighbors") from the zero-based rank "topNeighborRank" on,
		/// each as PlayerSocial reads it.
		/// </summary>
		[Answers("PvpService/GetPvpLeaderboardEntries")]
		private JsonObject GetPvpLeaderboardEntries(Call call)
		{
			List<JsonObject> ranked = new List<JsonObject>();
			foreach (KeyValuePair<string, JsonObject> entry in m_Store.PlayerStates())
			{
				JsonObject player = entry.Value["player"] as JsonObject;
				if (player != null && PvpFigure(player["Counters"], "registered_for_pvp") > 0)
				{
					ranked.Add(PvpSocial(entry.Key, player));
				}
			}
			ranked.Sort((a, b) => PvpFigure(b, "Trophies").CompareTo(PvpFigure(a, "Trophies")));

			string self = Protocol.Text(call.Account, "PlatformUserId");
			int selfRank = ranked.FindIndex(s => Protocol.Text(s, "PlayerId") == self);
			int first = Math.Max(0, selfRank - LEADERBOARD_NEIGHBORS);
			JsonArray top = new JsonArray(), neighbors = new JsonArray();
			for (int i = 0; i < ranked.Count && i < LEADERBOARD_TOP; i++)
			{
				top.Add(ranked[i].DeepClone());
			}
			for (int i = first; selfRank >= 0 && i < ranked.Count && i <= selfRank + LEADERBOARD_NEIGHBORS; i++)
			{
				neighbors.Add(ranked[i].DeepClone());
			}
			return new JsonObject { ["lbTop"] = top, ["lbNeighbors"] = neighbors, ["topNeighborRank"] = first };
		}

		/// <summary>
		/// StartDefendingTransaction: the heroes posted at the player's master defense building, leaders first, as
		/// the next InitUser (DefenseLeaders, DefenseTroops, the building's Defensive HeroIds) and an attacker's
		/// matchmaking read them, and their power ("defensePower") as the player's power that others are shown.
		/// </summary>
		[Answers("PvpService/StartDefendingRevised")]
		private JsonObject StartDefending(Call call)
		{
			JsonObject fixture = (call.Map["Fixtures"] as JsonObject)?[Protocol.Text(call.Args, "buildingId")] as JsonObject;
			JsonObject defensive = fixture == null ? null : GameTemplates.Component(Protocol.Text(fixture, "Name"), "Defensive");
			JsonArray leaders = call.Args["leaderIds"] as JsonArray ?? new JsonArray();
			JsonArray troops = call.Args["troopIds"] as JsonArray ?? new JsonArray();
			if (defensive == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No defense building " + Protocol.Text(call.Args, "buildingId"), false);
			}
			if (leaders.Count > PvpFigure(defensive, "LeaderCount") || troops.Count > PvpFigure(defensive, "DefenderCount"))
			{
				return Error(ERROR_OPERATION_FAILED, "More defenders than the building holds", false);
			}
			JsonArray all = new JsonArray();
			foreach (JsonNode id in leaders.Concat(troops))
			{
				if (PlayerHero(call, id?.GetValue<string>()) == null)
				{
					return Error(ERROR_OPERATION_FAILED, "No hero " + id, false);
				}
				all.Add(id.DeepClone());
			}
			call.Player["DefenseLeaders"] = leaders.DeepClone();
			call.Player["DefenseTroops"] = troops.DeepClone();
			call.Player["Power"] = PvpFigure(call.Args, "defensePower");
			Node(Node(fixture, "PersistentData"), "Defensive")["HeroIds"] = all;
			return new JsonObject();
		}

		/// <summary>
		/// RecordPreferredAttackConfiguration, RecordPreferredDefenseConfiguration: the line-up the player chose last,
		/// handed back at the next InitUser ("PreferredAttack", "PreferredDefense": leaders, troops).
		/// </summary>
		[Answers("UserService/RecordPreferredAttackConfiguration")]
		private JsonObject RecordPreferredAttack(Call call)
		{
			return RecordPreferred(call, "PreferredAttack");
		}

		[Answers("UserService/RecordPreferredDefenseConfiguration")]
		private JsonObject RecordPreferredDefense(Call call)
		{
			return RecordPreferred(call, "PreferredDefense");
		}

		private static JsonObject RecordPreferred(Call call, string name)
		{
			call.Player[name] = new JsonObject
			{
				["leaders"] = call.Args["leaders"]?.DeepClone() ?? new JsonArray(),
				["troops"] = call.Args["troops"]?.DeepClone() ?? new JsonArray()
			};
			return new JsonObject();
		}

		/// <summary>
		/// MatchmakingInspectTransaction, PvpManager.HandleOpponentData: another player registered for PvP, unshielded,
		/// with defenders posted (the one asked for, for a revenge; else the nearest in trophies, not the last one when
		/// there is another): their town, defending heroes, the coin and materials an attacker may take (what their
		/// ResourceProtection leaves), the trophies at stake. The search costs the coins of the master tuning's
		/// FindOpponentCosts at the attacker's guild hall level, as the client charges them. "inspectMessage" when
		/// there is no one to fight. The PvP tutorial's first search (FakeInspectOpponent, before used_fake_pvp) is
		/// answered the same way.
		/// </summary>
		[Answers("PvpService/InspectOpponent", "PvpService/InspectSingleOpponent", "PvpService/FakeInspectOpponent")]
		private JsonObject InspectOpponent(Call call)
		{
			string self = Protocol.Text(call.Account, "PlatformUserId");
			string wanted = Protocol.Text(call.Args, "opponentId");
			string last = Protocol.Text(call.Player["PvpMatch"] as JsonObject, "opponentId");
			double trophies = PvpFigure(call.Player["Wallet"], "e_resource_pvp_trophy");
			string opponentId = null;
			JsonObject opponent = null, opponentMap = null;
			double bestGap = double.MaxValue;
			foreach (KeyValuePair<string, JsonObject> entry in m_Store.PlayerStates())
			{
				JsonObject player = entry.Value["player"] as JsonObject;
				bool defended = player != null && ((player["DefenseLeaders"] as JsonArray)?.Count ?? 0) + ((player["DefenseTroops"] as JsonArray)?.Count ?? 0) > 0;
				if (entry.Key == self || !defended || (wanted != "" && entry.Key != wanted)
					|| PvpFigure(player["Counters"], "registered_for_pvp") <= 0 || PvpFigure(player, "ShieldEndTime") > call.Now)
				{
					continue;
				}
				double gap = Math.Abs(PvpFigure(player["Wallet"], "e_resource_pvp_trophy") - trophies) + (entry.Key == last && wanted == "" ? 1e9 : 0);
				if (gap < bestGap)
				{
					bestGap = gap;
					opponentId = entry.Key;
					opponent = player;
					opponentMap = entry.Value["map"] as JsonObject;
				}
			}
			int seed = s_PvpRandom.Next();
			if (opponent == null)
			{
				return new JsonObject { ["inspectMessage"] = "No opponent to fight", ["randSeed"] = seed };
			}

			JsonObject fixtures = (opponentMap?["Fixtures"] as JsonObject ?? new JsonObject()).DeepClone().AsObject();
			double protectedCoins = 0, protectedMaterials = 0;
			foreach (KeyValuePair<string, JsonNode> fixture in fixtures)
			{
				JsonObject protection = GameTemplates.Component(Protocol.Text(fixture.Value as JsonObject, "Name"), "ResourceProtection");
				protectedCoins = Math.Max(protectedCoins, PvpFigure(protection, "CoinProtected"));
				protectedMaterials = Math.Max(protectedMaterials, PvpFigure(protection, "MaterialsProtected"));
			}
			JsonObject heroes = new JsonObject();
			foreach (JsonNode id in ((JsonArray)opponent["DefenseLeaders"] ?? new JsonArray()).Concat((JsonArray)opponent["DefenseTroops"] ?? new JsonArray()))
			{
				heroes[id.GetValue<string>()] = (opponent["Heroes"] as JsonObject)?[id.GetValue<string>()]?.DeepClone();
			}
			double theirTrophies = PvpFigure(opponent["Wallet"], "e_resource_pvp_trophy");
			int win = (int)Math.Clamp(20 + (theirTrophies - trophies) / 10, 5, 40);
			int lose = (int)Math.Clamp(20 - (theirTrophies - trophies) / 10, 5, 40);
			JsonObject loot = new JsonObject
			{
				["e_resource_coin"] = Math.Floor(PvpFigure(opponent["Wallet"], "e_resource_coin") * (1 - protectedCoins)),
				["e_resource_upgradematerials"] = Math.Floor(PvpFigure(opponent["Wallet"], "e_resource_upgradematerials") * (1 - protectedMaterials))
			};

			JsonArray costs = GameTemplates.Component("e_master_tuning", "MasterTuning")?["FindOpponentCosts"] as JsonArray;
			int level = (int)PvpFigure(call.Player["Counters"], "GuildhallLevel");
			if (costs != null && level >= 1 && level <= costs.Count)
			{
				Spend(call, new Dictionary<string, double> { ["e_resource_coin"] = Templates.Number(costs[level - 1]) });
			}
			call.Player["PvpMatch"] = new JsonObject
			{
				["opponentId"] = opponentId, ["winTrophy"] = win, ["loseTrophy"] = lose, ["loot"] = loot.DeepClone(), ["randSeed"] = seed
			};
			return new JsonObject
			{
				["opponentId"] = opponentId,
				["opponentScreenName"] = Protocol.Text(opponent, "ScreenName"),
				["opponentHeroes"] = heroes,
				["opponentFixtures"] = fixtures,
				["opponentResources"] = loot,
				["counters"] = opponent["Counters"]?.DeepClone() ?? new JsonObject(),
				["opponentLastLogin"] = PvpFigure(opponent, "LastLoginDate"),
				["opponentLastLogout"] = PvpFigure(opponent, "LastLogoutDate"),
				["opponentTrophyCount"] = theirTrophies,
				["winTrophy"] = win,
				["loseTrophy"] = lose,
				["randSeed"] = seed
			};
		}

		/// <summary>
		/// StartCombatTransaction: the fight against the opponent matchmaking handed out begins. Its food is paid (the
		/// master tuning's OpponentFoodCosts at the garrison level, as the client pays it) and its replay is kept: the
		/// attacker's heroes sent (leaders as the attack popup last recorded them), town and counters, the defender's
		/// town and defending heroes, the seed. The attack's power is the player's power that others are shown.
		/// </summary>
		[Answers("PvpService/StartCombat", "PvpService/StartFakeCombat")]
		private JsonObject StartCombat(Call call)
		{
			JsonObject match = call.Player["PvpMatch"] as JsonObject;
			JsonObject defender = match == null ? null : m_Store.PlayerState(Protocol.Text(match, "opponentId"));
			if (defender == null || Protocol.Text(match, "opponentId") != Protocol.Text(call.Args, "opponentId") || match["replayId"] != null)
			{
				return Error(ERROR_OPERATION_FAILED, "No opponent found for this fight", false);
			}
			JsonArray foodCosts = GameTemplates.Component("e_master_tuning", "MasterTuning")?["OpponentFoodCosts"] as JsonArray;
			int garrison = (int)PvpFigure(call.Player["Counters"], "GarrisonLevel");
			if (foodCosts != null && garrison < foodCosts.Count)
			{
				Spend(call, new Dictionary<string, double> { ["e_resource_food"] = Templates.Number(foodCosts[garrison]) });
			}
			UseHiredHero(call);

			JsonArray preferred = (call.Player["PreferredAttack"] as JsonObject)?["leaders"] as JsonArray ?? new JsonArray();
			JsonObject heroes = new JsonObject();
			JsonArray leaders = new JsonArray(), troops = new JsonArray();
			foreach (JsonNode id in call.Args["heroIds"] as JsonArray ?? new JsonArray())
			{
				heroes[id.GetValue<string>()] = PlayerHero(call, id.GetValue<string>())?.DeepClone();
				(preferred.Any(l => l?.GetValue<string>() == id.GetValue<string>()) ? leaders : troops).Add(id.DeepClone());
			}
			JsonObject defenderPlayer = (JsonObject)defender["player"];
			LockDefender(call, defenderPlayer);
			JsonObject defenseHeroes = new JsonObject();
			foreach (JsonNode id in ((JsonArray)defenderPlayer["DefenseLeaders"] ?? new JsonArray()).Concat((JsonArray)defenderPlayer["DefenseTroops"] ?? new JsonArray()))
			{
				defenseHeroes[id.GetValue<string>()] = (defenderPlayer["Heroes"] as JsonObject)?[id.GetValue<string>()]?.DeepClone();
			}
			string replayId = Guid.NewGuid().ToString("N");
			m_Store.Replays()[replayId] = new JsonObject
			{
				["OffenseHeroes"] = heroes,
				["OffenseCounters"] = call.Player["Counters"]?.DeepClone() ?? new JsonObject(),
				["OffenseFixtures"] = call.Map["Fixtures"]?.DeepClone() ?? new JsonObject(),
				["OffenseLeaders"] = leaders,
				["OffenseTroops"] = troops,
				["OffenseUnits"] = new JsonObject(),
				["DefenseFixtures"] = defender["map"]?["Fixtures"]?.DeepClone() ?? new JsonObject(),
				["DefenseHeroes"] = defenseHeroes,
				["RandomSeed"] = match["randSeed"]?.DeepClone(),
				["Timestamp"] = call.Now / 1000
			};
			match["replayId"] = replayId;
			match["power"] = PvpFigure(call.Args, "power");
			call.Player["Power"] = match["power"].DeepClone();
			// Attacking drops the attacker's own shield (the attack popup warns of it).
			call.Player["ShieldEndTime"] = 0;
			return new JsonObject();
		}

		/// <summary>
		/// FinishCombatTransaction: the fight's end as the client played it. The trophies at stake and, for a win, the
		/// loot move between the two players (neither below zero); both players' win and loss counters go up; the
		/// defender's DefenseHistory gets the battle (BattleLogPopup) and, beaten, a shield; the replay keeps the
		/// attacker's ability, targeting and forfeit times. The first fight (FinishFakeCombat) counts used_fake_pvp, as
		/// the client does.
		/// </summary>
		[Answers("PvpService/FinishCombat", "PvpService/FinishFakeCombat")]
		private JsonObject FinishCombat(Call call)
		{
			JsonObject match = call.Player["PvpMatch"] as JsonObject;
			JsonObject defender = match == null ? null : m_Store.PlayerState(Protocol.Text(match, "opponentId"));
			JsonObject replay = match == null ? null : m_Store.Replays()[Protocol.Text(match, "replayId")] as JsonObject;
			if (defender == null || replay == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No fight to finish", false);
			}
			call.Player.Remove("PvpMatch");
			replay["OffenseAbilityTimes"] = call.Args["abilityTimes"]?.DeepClone() ?? new JsonObject();
			replay["OffenseTargetingTimes"] = call.Args["targetingTimes"]?.DeepClone() ?? new JsonObject();
			replay["ForfeitTime"] = call.Args["forfeitTime"]?.DeepClone() ?? -1;

			bool won = call.Args["victory"]?.GetValue<bool>() == true;
			JsonObject defenderPlayer = (JsonObject)defender["player"];
			UnlockDefender(defenderPlayer);
			JsonObject attackerWallet = Node(call.Player, "Wallet"), defenderWallet = Node(defenderPlayer, "Wallet");
			double attackerTrophies = PvpFigure(attackerWallet, "e_resource_pvp_trophy"), defenderTrophies = PvpFigure(defenderWallet, "e_resource_pvp_trophy");
			double trophies = won ? Math.Min(PvpFigure(match, "winTrophy"), defenderTrophies) : Math.Min(PvpFigure(match, "loseTrophy"), attackerTrophies);
			attackerWallet["e_resource_pvp_trophy"] = attackerTrophies + (won ? trophies : -trophies);
			defenderWallet["e_resource_pvp_trophy"] = defenderTrophies + (won ? -trophies : trophies);
			JsonObject stolen = new JsonObject();
			foreach (string resource in new[] { "e_resource_coin", "e_resource_upgradematerials" })
			{
				double amount = won ? Math.Min(PvpFigure(match["loot"], resource), PvpFigure(defenderWallet, resource)) : 0;
				attackerWallet[resource] = PvpFigure(attackerWallet, resource) + amount;
				defenderWallet[resource] = PvpFigure(defenderWallet, resource) - amount;
				stolen[resource] = amount;
			}
			AddCounter(call, won ? "PVPAttackWins" : "PVPAttackLoss", 1);
			if (PvpFigure(call.Player["Counters"], "used_fake_pvp") < 1)
			{
				AddCounter(call, "used_fake_pvp", 1);
			}
			JsonObject defenderCounters = Node(defenderPlayer, "Counters");
			string defenseCounter = won ? "PVPDefenseLoss" : "PVPDefenseWins";
			defenderCounters[defenseCounter] = PvpFigure(defenderCounters, defenseCounter) + 1;
			if (won)
			{
				defenderPlayer["ShieldEndTime"] = Math.Max(PvpFigure(defenderPlayer, "ShieldEndTime"), call.Now) + DEFEAT_SHIELD_SECONDS * 1000.0;
			}
			if (!(defenderPlayer["DefenseHistory"] is JsonArray))
			{
				defenderPlayer["DefenseHistory"] = new JsonArray();
			}
			((JsonArray)defenderPlayer["DefenseHistory"]).Add(new JsonObject
			{
				["AttackerId"] = Protocol.Text(call.Account, "PlatformUserId"),
				["AttackerName"] = Protocol.Text(call.Player, "ScreenName"),
				["DefenderName"] = Protocol.Text(defenderPlayer, "ScreenName"),
				["AttackerTrophyDelta"] = won ? trophies : -trophies,
				["DefenderTrophyDelta"] = won ? -trophies : trophies,
				["VictoryStars"] = won ? 1 : 0,
				["TotalCoins"] = stolen["e_resource_coin"]?.DeepClone(),
				["TotalMaterials"] = stolen["e_resource_upgradematerials"]?.DeepClone(),
				["BattleTimestamp"] = call.Now / 1000,
				["LastPower"] = PvpFigure(match, "power"),
				["WasDefended"] = ((defenderPlayer["DefenseLeaders"] as JsonArray)?.Count ?? 0) > 0,
				["ReplayId"] = Protocol.Text(match, "replayId")
			});
			return new JsonObject();
		}

		/// <summary>GetReplayTransaction: the kept replay ("replayBlob"), or "replayError" (the unknown user code) when there is none.</summary>
		[Answers("PvpService/GetReplay")]
		private JsonObject GetReplay(Call call)
		{
			JsonNode replay = m_Store.Replays()[Protocol.Text(call.Args, "replayId")];
			return replay == null ? new JsonObject { ["replayError"] = ERROR_INVALID_USER_ID } : new JsonObject { ["replayBlob"] = replay.DeepClone() };
		}

		/// <summary>SendTauntTransaction: the taunt ("tauntId") goes on the opponent's log entry of the caller's last attack on them.</summary>
		[Answers("PvpService/SendTaunt")]
		private JsonObject SendTaunt(Call call)
		{
			JsonArray history = m_Store.PlayerState(Protocol.Text(call.Args, "opponentId"))?["player"]?["DefenseHistory"] as JsonArray;
			JsonObject battle = history?.OfType<JsonObject>().LastOrDefault(b => Protocol.Text(b, "AttackerId") == Protocol.Text(call.Account, "PlatformUserId"));
			if (battle == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No battle to taunt", false);
			}
			battle["TauntId"] = Protocol.Text(call.Args, "tauntId");
			return new JsonObject();
		}

		/// <summary>
		/// ROTryGetPvpOpponentInfoTransaction (revenge from the defense log): whether the attacker can be fought back
		/// ("opponentAvailable"), else the "reason" the game words: "Shield" while they are shielded.
		/// </summary>
		[Answers("PvpService/TryGetOpponent")]
		private JsonObject TryGetOpponent(Call call)
		{
			JsonObject attacker = m_Store.PlayerState(Protocol.Text(call.Args, "opponentId"))?["player"] as JsonObject;
			if (attacker == null)
			{
				return new JsonObject { ["opponentAvailable"] = false, ["reason"] = "Unknown" };
			}
			bool shielded = PvpFigure(attacker, "ShieldEndTime") > call.Now;
			return shielded ? new JsonObject { ["opponentAvailable"] = false, ["reason"] = "Shield" } : new JsonObject { ["opponentAvailable"] = true };
		}

		/// <summary>A player's public PvP figures, as PlayerSocial reads them (the account level of the XP kept, the power last reported).</summary>
		private static JsonObject PvpSocial(string userId, JsonObject player)
		{
			JsonNode counters = player["Counters"];
			return new JsonObject
			{
				["PlayerId"] = userId,
				["ScreenName"] = Protocol.Text(player, "ScreenName"),
				["Trophies"] = PvpFigure(player["Wallet"], "e_resource_pvp_trophy"),
				["PVPAttackWins"] = PvpFigure(counters, "PVPAttackWins"),
				["PVPDefenseWins"] = PvpFigure(counters, "PVPDefenseWins"),
				["LastLoginDate"] = PvpFigure(player, "LastLoginDate"),
				["LastLogoutDate"] = PvpFigure(player, "LastLogoutDate"),
				["Level"] = AccountLevel(PvpFigure(player["Wallet"], "e_resource_accountxp")),
				["Power"] = PvpFigure(player, "Power")
			};
		}

		/// <summary>The number under the name in a JSON object, 0 when there is none.</summary>
		private static double PvpFigure(JsonNode obj, string name)
		{
			JsonNode value = (obj as JsonObject)?[name];
			double number;
			return value != null && double.TryParse(value.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0;
		}
	}
}
