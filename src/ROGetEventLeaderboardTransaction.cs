/*
 * Fetches event leaderboards and loads up to three families into the event manager: player, guild
 * and guild member boards. A family is read only when its top key is present, and then its
 * neighbors and top-neighbor-rank maps are read as well. Its population map is optional and
 * defaults to empty. PopulateLeaderboards applies the same steps to each family, per map key. If
 * any family loads, the load time and dirty flag are updated and the town HUD is resynced once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ROGetEventLeaderboardTransaction : BaseTransaction
{
	public Dictionary<string, GuildDigest> LoadedResults;

	public ROGetEventLeaderboardTransaction()
	{
		Service = "EventService";
		Method = "GetLeaderboardEntries";
		FlushImmediately = true;
	}

	public override void onComplete()
	{
		// Records whether any family loaded, so the timestamp and HUD sync happen once, after all
		// three checks.
		bool flag = false;
		if (ResultsRaw.ContainsKey("lbTop"))
		{
			Dictionary<string, object> lbTop = ResultsRaw["lbTop"] as Dictionary<string, object>;
			Dictionary<string, object> lbNeighbors = ResultsRaw["lbNeighbors"] as Dictionary<string, object>;
			Dictionary<string, object> topNeighborRanks = ResultsRaw["topNeighborRank"] as Dictionary<string, object>;
			// An empty default lets PopulateLeaderboards call ContainsKey when the reply has no
			// population map.
			Dictionary<string, object> lbPopulations = new Dictionary<string, object>();
			if (ResultsRaw.ContainsKey("lbPopulation"))
			{
				lbPopulations = (ResultsRaw["lbPopulation"] as Dictionary<string, object>);
			}
			PopulateLeaderboards(lbTop, lbNeighbors, topNeighborRanks, lbPopulations);
			flag = true;
		}
		if (ResultsRaw.ContainsKey("guildLbTop"))
		{
			Dictionary<string, object> lbTop2 = ResultsRaw["guildLbTop"] as Dictionary<string, object>;
			Dictionary<string, object> lbNeighbors2 = ResultsRaw["guildLbNeighbors"] as Dictionary<string, object>;
			Dictionary<string, object> topNeighborRanks2 = ResultsRaw["guildTopNeighborRank"] as Dictionary<string, object>;
			Dictionary<string, object> lbPopulations2 = new Dictionary<string, object>();
			if (ResultsRaw.ContainsKey("guildLbPopulation"))
			{
				lbPopulations2 = (ResultsRaw["guildLbPopulation"] as Dictionary<string, object>);
			}
			PopulateLeaderboards(lbTop2, lbNeighbors2, topNeighborRanks2, lbPopulations2);
			flag = true;
		}
		if (ResultsRaw.ContainsKey("guildMemberLbTop"))
		{
			Dictionary<string, object> lbTop3 = ResultsRaw["guildMemberLbTop"] as Dictionary<string, object>;
			Dictionary<string, object> lbNeighbors3 = ResultsRaw["guildMemberLbNeighbors"] as Dictionary<string, object>;
			Dictionary<string, object> topNeighborRanks3 = ResultsRaw["guildMemberTopNeighborRank"] as Dictionary<string, object>;
			Dictionary<string, object> lbPopulations3 = new Dictionary<string, object>();
			if (ResultsRaw.ContainsKey("guildMemberLbPopulation"))
			{
				lbPopulations3 = (ResultsRaw["guildMemberLbPopulation"] as Dictionary<string, object>);
			}
			PopulateLeaderboards(lbTop3, lbNeighbors3, topNeighborRanks3, lbPopulations3);
			flag = true;
		}
		if (flag)
		{
			// realtimeSinceStartup counts seconds since app start and is unaffected by time scale.
			ServiceLocator.EventManager.LastLeaderboardsLoadedTime = Time.realtimeSinceStartup;
			ServiceLocator.EventManager.LeaderboardDirty = false;
			// The HUD may not exist yet, for example outside town, so it is synced only when
			// present.
			if (ServiceLocator.UIManager.TownHUD != null)
			{
				ServiceLocator.UIManager.TownHUD.SyncHUD(false);
			}
		}
	}

	/// <summary>
	/// For each key in lbTop that also appears in lbNeighbors, this stores the top list, then the
	/// neighbor list with its rank, then the population if one is given. The rank map must contain
	/// every such key. For example, with top keys e1 and e2 and neighbors only for e1, only e1 is
	/// stored and e2 is skipped entirely.
	/// </summary>
	public void PopulateLeaderboards(Dictionary<string, object> lbTop, Dictionary<string, object> lbNeighbors, Dictionary<string, object> topNeighborRanks, Dictionary<string, object> lbPopulations)
	{
		foreach (KeyValuePair<string, object> item in lbTop)
		{
			if (lbNeighbors.ContainsKey(item.Key) && lbTop.ContainsKey(item.Key))
			{
				List<object> nextScores = item.Value as List<object>;
				ServiceLocator.EventManager.SetEventTopLB(item.Key, nextScores);
				// Rank value the server gives for this key's neighbor list, passed with that list
				// to SetEventNeighborLB.
				int num = Convert.ToInt32(topNeighborRanks[item.Key]);
				List<object> nextTargets = lbNeighbors[item.Key] as List<object>;
				ServiceLocator.EventManager.SetEventNeighborLB(item.Key, num, nextTargets);
				if (lbPopulations.ContainsKey(item.Key))
				{
					ServiceLocator.EventManager.EventPopulations[item.Key] = Convert.ToInt32(lbPopulations[item.Key]);
				}
			}
		}
	}
}
