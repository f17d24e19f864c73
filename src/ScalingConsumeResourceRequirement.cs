/*
 * Consumes a resource whose cost grows with ExtraData["Level"] as Value + ValueGrowth * Level.
 * Check, Process and the message cap that cost at 100000, while Delta does not. Process subtracts
 * the cost through a negative grant and tracks it as a Spend event.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ScalingConsumeResourceRequirement : Requirement {
	public static double Delta(Requirement req, Dictionary<string, object> ExtraData) {
		double currAmount = GameState.Player.GetResourceValue(req.CounterName);
		// Uncapped, so Delta can exceed what Check and Process use: Value 90000, growth 5000 and
		// Level 4 give a required amount of 110000, but the charged cost is 100000.
		double reqAmount = req.Value + req.ValueGrowth * (int)ExtraData["Level"];
		return (reqAmount - currAmount);
	}

	public static bool Check(Requirement req, Dictionary<string, object> ExtraData) {
		bool retVal = false;
		
		double currAmount = GameState.Player.GetResourceValue(req.CounterName);
		// The cast unboxes, so ExtraData must hold "Level" as a boxed int.
		double values = Math.Min(100000, req.Value + req.ValueGrowth * (int)ExtraData["Level"]);

		
		switch (req.CheckType) {
			case ">":
				retVal = (currAmount > values);
				break;
			case "<":
				retVal = (currAmount < values);
				break;
			case CHECK_TYPE_EQ:
				retVal = (currAmount == values);
				break;
			case CHECK_TYPE_GTE:
				retVal = (currAmount >= values);
				break;
			case CHECK_TYPE_LTE:
				retVal = (currAmount <= values);
				break;
		}

		return retVal;
	}

	public static void Process(Requirement req, Dictionary<string, object> ExtraData) {

		double values = Math.Min(100000, req.Value + req.ValueGrowth * (int)ExtraData["Level"]);

		// The tracked amount is truncated to int.
		GameState.Player.GrantResource(req.CounterName, (values * -1));
		// Track the consumption event
		ServiceLocator.EventManager.Track(req.CounterName, (int)(values * -1), "Spend");
	}

	public static string GetLocalizedString(Requirement req, Dictionary<string, object> ExtraData) {
		double values = Math.Min(100000, req.Value + req.ValueGrowth * (int)ExtraData["Level"]);
		
		return JB.LocWithParams("requirement_resources", Hash.Create("resource", GameObjectExtensions.FormatResourceAmount(req.CounterName, Convert.ToInt32(values))));
	}
}
