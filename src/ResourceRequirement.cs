/*
 * Compares how much of the resource named by CounterName the player holds against the
 * requirement's Value, with Delta giving the shortfall and GetLocalizedString the formatted
 * amount.
 */
using System;

[Serializable]
public class ResourceRequirement : Requirement {
	public static double Delta(Requirement req) {
		double currAmount = GameState.Player.GetResourceValue(req.CounterName);
		double reqAmount = req.Value;
		
		// E.g. Value 100 with 30 held gives 70; a negative result means a surplus.
		return (reqAmount - currAmount);
	}
	
	public static bool Check(Requirement req) {
		bool retVal = false;

		double currAmount = GameState.Player.GetResourceValue(req.CounterName);
		
		// An unrecognised CheckType leaves the result false.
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
		return JB.LocWithParams("requirement_resources", Hash.Create("resource", GameObjectExtensions.FormatResourceAmount(req.CounterName, Convert.ToInt32(req.Value))));
	}
}
