/*
 * Requests leaderboard scores from BattleService: getFullLeaderBoardScores when the player's
 * screen name is neither null nor empty, otherwise getLeaderBoardScores; completion reads the
 * targets, neighbors and socialBlobs parts of the reply.
 */
using System.Collections.Generic;

public class GetLeaderboardTransaction : BaseTransaction {
	
	public GetLeaderboardTransaction() {
		Service = "BattleService";
		if (GameState.Authentication.ScreenName != null && GameState.Authentication.ScreenName != string.Empty)
			Method = "getFullLeaderBoardScores";
		else 
			Method = "getLeaderBoardScores";
	}
	
	public override void onComplete() {
		List<object> targets = ResultsRaw["targets"] as List<object>;
		List<object> neighbors = ResultsRaw["neighbors"] as List<object>;
		Dictionary<string, object> socialBlobs = ResultsRaw.GetSubtree("socialBlobs");
		base.onComplete();
	}
}
