/*
 * Loads a guild leaderboard from GuildService and, when the reply has lbTop, hands the top list
 * and the neighbor list with its starting rank to the Guilds service, records the load time and
 * refreshes the town HUD.
 */
using System;
using System.Collections.Generic;

public class GuildGetLeaderboardTransaction : BaseTransaction {

	public Dictionary<string, GuildDigest> LoadedResults;

	public GuildGetLeaderboardTransaction(string guildId) {
		Service = "GuildService";
		Method = "GetGuildLeaderboardEntries";
		Args["guildId"] = guildId;
		FlushImmediately = true;
	}
	
	public override void onComplete() {
		if (ResultsRaw.ContainsKey("lbTop")) {
			List<object> lbTop = ResultsRaw["lbTop"] as List<object>;
			List<object> lbNeighbors = ResultsRaw["lbNeighbors"] as List<object>;
			int neighborRank = Convert.ToInt32(ResultsRaw["topNeighborRank"]);
			// Stored in seconds: projected server time in milliseconds divided by 1000, so 1500000
			// ms becomes 1500.
			ServiceLocator.Guilds.LastLeaderBoardLoadedTime = ServiceLocator.time.projectedServerTimeInMilliseconds/1000;
			ServiceLocator.Guilds.LeaderboardDirty = false;
			ServiceLocator.Guilds.SetLbTop(lbTop);
			ServiceLocator.Guilds.SetLbNeighbors(neighborRank, lbNeighbors);
			if (ServiceLocator.UIManager.TownHUD != null) {
				ServiceLocator.UIManager.TownHUD.SyncHUD();
			}
		}
	}
}
