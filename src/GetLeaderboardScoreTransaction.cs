/*
 * Requests the player's leaderboard score from BattleService; a result of fail is logged as a
 * warning, and base completion runs in either case.
 */
using System;

public class GetLeaderboardScoreTransaction : BaseTransaction {
	
	public GetLeaderboardScoreTransaction() {
		Service = "BattleService";
		Method = "getPlayerLeaderboardScore";
		FlushImmediately = true;
	}

	public override void onComplete() {
		if (ResultsRaw.ContainsKey("result") && ResultsRaw["result"].ToString() == "fail") {
			GameLog.warn("Error on get score");
		} else {
			int currentScore = ResultsRaw.ContainsKey("currentScore") ? Convert.ToInt32(ResultsRaw["currentScore"]) : 0;
		}
		base.onComplete();
	}
}
