/*
 * Fetches the PvP leaderboard and, when the reply has lbTop, stores the top list, neighbor list
 * and top-neighbor rank on the PvP manager, stamps the load time, clears the dirty flag and
 * resyncs the town HUD.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ROGetPvpLeaderboardTransaction : BaseTransaction
{
	public Dictionary<string, GuildDigest> LoadedResults;

	public ROGetPvpLeaderboardTransaction()
	{
		Service = "PvpService";
		Method = "GetPvpLeaderboardEntries";
		FlushImmediately = true;
	}

	public override void onComplete()
	{
		// Without lbTop nothing changes, so the board stays dirty and keeps its old load time.
		if (ResultsRaw.ContainsKey("lbTop"))
		{
			List<object> lbTop = ResultsRaw["lbTop"] as List<object>;
			List<object> lbNeighbors = ResultsRaw["lbNeighbors"] as List<object>;
			// lbNeighbors and topNeighborRank are read unconditionally once lbTop is present.
			int topNeighborRank = Convert.ToInt32(ResultsRaw["topNeighborRank"]);
			ServiceLocator.PvpManager.LastLeaderBoardLoadedTime = Time.realtimeSinceStartup;
			ServiceLocator.PvpManager.LeaderboardDirty = false;
			ServiceLocator.PvpManager.SetLbTop(lbTop);
			ServiceLocator.PvpManager.SetLbNeighbors(topNeighborRank, lbNeighbors);
			if (ServiceLocator.UIManager.TownHUD != null)
			{
				ServiceLocator.UIManager.TownHUD.SyncHUD(false);
			}
		}
	}
}
