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
		/// matchmaking read them.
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
			call.Player["DefensePower"] = PvpFigure(call.Args, "defensePower");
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

		/// <summary>A player's public PvP figures, as PlayerSocial reads them.</summary>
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
				["LastLogoutDate"] = PvpFigure(player, "LastLogoutDate")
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
