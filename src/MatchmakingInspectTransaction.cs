/*
 * Requests a PvP opponent and, when the reply arrives, loads the combat random seed and any extra
 * PvP rewards. The constructor chooses between three server methods. It also shows the loading
 * screen as soon as the transaction is built. On completion, ExtraPVPLoot is reset and then filled
 * from pvpRewards, with each value converted to int.
 */
using System;
using System.Collections.Generic;

public class MatchmakingInspectTransaction : BaseTransaction
{
	public MatchmakingInspectTransaction(string targetId = null, bool isFirst = false)
	{
		Service = "PvpService";
		// A given targetId always wins. Otherwise a used_fake_pvp counter of at least 1 selects
		// the real search, and a counter below 1 selects FakeInspectOpponent.
		if (targetId != null)
		{
			Method = "InspectSingleOpponent";
			Args["opponentId"] = targetId;
		}
		else if (GameState.Player.GetCounterValue("used_fake_pvp") >= 1.0)
		{
			Method = "InspectOpponent";
			Args["isFirstSearch"] = isFirst;
		}
		else
		{
			Method = "FakeInspectOpponent";
		}
		FlushImmediately = true;
		ServiceLocator.LoadingScreen.BeginShow(null, true, true, false, true, true);
	}

	public override void onComplete()
	{
		// Cleared first, so rewards from an earlier inspect do not carry over when this reply has
		// no pvpRewards.
		ServiceLocator.PvpManager.ExtraPVPLoot = new Dictionary<string, int>();
		ServiceLocator.CombatManager.RandomSeed = Convert.ToInt32(ResultsRaw["randSeed"]);
		if (ResultsRaw.ContainsKey("pvpRewards"))
		{
			Dictionary<string, object> dictionary = ResultsRaw["pvpRewards"] as Dictionary<string, object>;
			if (dictionary != null)
			{
				foreach (KeyValuePair<string, object> item in dictionary)
				{
					ServiceLocator.PvpManager.ExtraPVPLoot[item.Key] = Convert.ToInt32(item.Value);
				}
			}
		}
		base.onComplete();
	}
}
