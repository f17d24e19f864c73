/*
 * Compares the player's scratch-card Scratches count with Value under CheckType, and Delta is
 * Value minus Scratches. An unknown CheckType yields false, and the message is a generic undefined
 * text.
 */
using System;

[Serializable]
public class ScratchCardRequirement : Requirement {
	public static double Delta(Requirement req) {
		double currAmount = GameState.Player.ScratchCard.Scratches;
		double reqAmount = req.Value;
		
		return (reqAmount - currAmount);
	}
	
	public static bool Check(Requirement req) {
		bool retVal = false;
		
		double currAmount = GameState.Player.ScratchCard.Scratches;
		double reqAmount = req.Value;
		
		// E.g. Value 5 with 3 scratches fails ">" and gives a Delta of 2.
		switch (req.CheckType) {
			case ">":
				retVal = (currAmount > reqAmount);
				break;
			case "<":
				retVal = (currAmount < reqAmount);
				break;
			case CHECK_TYPE_EQ:
				retVal = (currAmount == reqAmount);
				break;
			case CHECK_TYPE_GTE:
				retVal = (currAmount >= reqAmount);
				break;
			case CHECK_TYPE_LTE:
				retVal = (currAmount <= reqAmount);
				break;
		}
		return retVal;
	}

	public static string GetLocalizedString(Requirement req) {
		return JB.Loc("requirement_undefined");
	}
}
