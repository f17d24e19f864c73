/*
 * Measures the seconds elapsed since the player's install date, using game time in milliseconds
 * divided by 1000 and treating InstallDate as seconds, and compares that with Value. Delta is the
 * number of seconds still to wait.
 */
using System;

[Serializable]
public class TenureRequirement : Requirement {
	public static double Delta(Requirement req) {
		// Delta measures seconds since install, the same quantity that Check measures.
		double currAmount = (ServiceLocator.time.gameTime / 1000d) - GameState.Player.InstallDate;
		double reqAmount = req.Value;
		
		return (reqAmount - currAmount);
	}
	
	public static bool Check(Requirement req) {
		bool retVal = false;
		double currAmount = GameState.Player.InstallDate;
		currAmount = (ServiceLocator.time.gameTime / 1000d) - currAmount;

		// E.g. Value 86400 with ">" passes once more than 86400 seconds have passed. An unknown
		// CheckType fails.
		switch (req.CheckType) {
			case ">":
				retVal = (currAmount > req.Value);
				break;
			case "<":
				retVal = (currAmount < req.Value);
				break;
			case CHECK_TYPE_EQ:
				retVal = (currAmount == req.Value);
				break;
			case CHECK_TYPE_GTE:
				retVal = (currAmount >= req.Value);
				break;
			case CHECK_TYPE_LTE:
				retVal = (currAmount <= req.Value);
				break;
		}
		return retVal;
	}

	public static string GetLocalizedString(Requirement req) {
		return string.Empty;
	}
}
