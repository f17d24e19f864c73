/*
 * Asks GuildService to level the guild up to nextLevel; a result of OK sets LevelUpSuccessful, and
 * any other result becomes ErrorMessage and is logged.
 */
using UnityEngine;

public class GuildLevelUpTransaction : BaseTransaction {

	public bool LevelUpSuccessful = false;
	public int LevelUpCost = 0;
	public string ErrorMessage = "No Error";
	
	public GuildLevelUpTransaction(int nextLevel) {
		Service = "GuildService";
		Method = "levelUp";
		Args["nextLevel"] = nextLevel;
		FlushImmediately = true;
	}
	
	public override void onComplete() {
		// A result that is not a string becomes null and counts as a failure.
		string result = ResultsRaw["result"] as string;
		if (result == "OK") {
			LevelUpSuccessful = true;
		} else {
			LevelUpSuccessful = false;
			ErrorMessage = result;
			GameLog.warn(ErrorMessage);
		}
	}
}
