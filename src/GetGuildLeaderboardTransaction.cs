/*
 * Builds a BattleService request for guild leaderboard scores, picking the full-board method if
 * the player has a guild when the transaction is created. When the reply's result is NotInGuild,
 * onComplete returns before base.onComplete runs; otherwise it completes through the base class.
 */
using System.Collections.Generic;

public class GetGuildLeaderboardTransaction : BaseTransaction
{
	public GetGuildLeaderboardTransaction()
	{
		Service = "BattleService";
		if (GameState.Player.Guild != null)
			Method = "getFullGuildLeaderBoardScores";
		else
			Method = "getGuildLeaderBoardScores";
	}

	public override void onComplete()
	{
		if (ResultsRaw.ContainsKey ("result") && ResultsRaw ["result"] as string == "NotInGuild")
			return;

		var rankedList = ResultsRaw ["targets"] as List<object>;
		var neighborsList = ResultsRaw ["neighbors"] as List<object>;
		var guildDigests = ResultsRaw.GetSubtree("guildDigests");
		base.onComplete ();
	}

}
