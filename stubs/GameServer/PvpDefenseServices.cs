// Stands in for the game's server: the defender's side of a PvP fight: his town locked while another player's
// attack on it runs (from that attack's StartCombat to its FinishCombat), and told so at login and when it polls.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		// The client's GameConstants.USER_OUT_OF_DATE: its state is behind the server's ("Data Sync", then a restart).
		private const int ERROR_USER_OUT_OF_DATE = 6;

		// How long past the fight's time a town stays locked without the fight's result (its attacker left it).
		private const int PVP_LOCK_GRACE_SECONDS = 60;

		/// <summary>
		/// StartCombat: the defender's town is locked by the attacker (his "AttackerId", as Player reads it) until the
		/// fight's result, which is due by its time (the master tuning's PVPBattleTime); what his client holds is out of date.
		/// </summary>
		private void LockDefender(Call call, JsonObject defender)
		{
			double battleSeconds = PvpFigure(GameTemplates.Component("e_master_tuning", "MasterTuning"), "PVPBattleTime");
			defender["AttackerId"] = Protocol.Text(call.Account, "PlatformUserId");
			defender["PvpLockEnd"] = call.Now + battleSeconds * 1000;
			defender["PvpOutOfDate"] = true;
		}

		/// <summary>FinishCombat: the lock ends; the fight's result changed the defender's town under his client.</summary>
		private static void UnlockDefender(JsonObject defender)
		{
			defender.Remove("AttackerId");
			defender.Remove("PvpLockEnd");
			defender["PvpOutOfDate"] = true;
		}

		private static bool PvpLocked(JsonObject player, long now)
		{
			return player["AttackerId"] != null && PvpFigure(player, "PvpLockEnd") + PVP_LOCK_GRACE_SECONDS * 1000 > now;
		}

		/// <summary>
		/// InitUserTransaction: a town under attack is "pvpLocked", the fight due to end at "pvpLockTime" (seconds), by
		/// "pvpLockedBy" (the attacker's name): the town shows UnderAttackPopup. The client's state is the server's again.
		/// </summary>
		private void PvpLockAtLogin(JsonObject answer, JsonObject player, long now)
		{
			player.Remove("PvpOutOfDate");
			if (PvpLocked(player, now))
			{
				answer["pvpLocked"] = true;
				answer["pvpLockTime"] = (long)(PvpFigure(player, "PvpLockEnd") / 1000);
				answer["pvpLockedBy"] = Protocol.Text(m_Store.PlayerState(Protocol.Text(player, "AttackerId"))?["player"] as JsonObject, "ScreenName");
			}
		}

		/// <summary>PollPvpStatusTransaction (UnderAttackPopup every 5 seconds): whether the town is still locked.</summary>
		[Answers("UserService/PollPVPStatus")]
		private JsonObject PollPvpStatus(Call call)
		{
			return new JsonObject { ["pvpLocked"] = PvpLocked(call.Player, call.Now) };
		}

		/// <summary>
		/// A call from a player whose town an attack changed since his last login (other than the login and the lock's and
		/// the chat's polls, which read nothing of his town): refused as out of date, so his client restarts from the server's state.
		/// </summary>
		private static JsonObject PvpOutOfDate(JsonObject player, string call)
		{
			bool outOfDate = player["PvpOutOfDate"] != null && call != "UserService/InitUser" && call != "UserService/PollPVPStatus" && call != "UserService/PollForNewChatMessages";
			return outOfDate ? Error(ERROR_USER_OUT_OF_DATE, "Town changed by an attack since the last login", false) : null;
		}
	}
}
