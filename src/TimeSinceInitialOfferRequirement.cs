/*
 * Tests how many seconds have passed since the offer named by CounterName was recorded in the
 * player's offer history.
 */
using System;
using UnityEngine;

[Serializable]
public class TimeSinceInitialOfferRequirement : Requirement
{
	public static double Delta( Requirement req )
	{
		double currentSpend = GameState.Player.getTotalSpend();
		double requiredSpend = req.Value;

		return requiredSpend - currentSpend;
	}

	public static bool Check( Requirement req )
	{
		bool result = false;
		double startTime = 0;

		if (GameState.Player.LtoOfferHistory.ContainsKey(req.CounterName))
		{
			startTime = GameState.Player.LtoOfferHistory[req.CounterName];
		}
		else
		{
			// An offer with no recorded start passes, whatever the check type.
			return true;
		}

		// Game time is divided by 1000 and compared with the stored start as seconds. At 1,000,000
		// with a start of 900, elapsed is 100, so "> 60" passes. An unknown check type returns
		// false.
		double estimatedServerTime = ServiceLocator.time.gameTime / 1000;
		double elapsedTime = estimatedServerTime - startTime;	// elapsed time in seconds

		switch (req.CheckType)
		{
			case ">":
				result = (elapsedTime > req.Value);
				break;
			case "<":
				result = (elapsedTime < req.Value);
				break;
			case Requirement.CHECK_TYPE_EQ:
				result = (elapsedTime == req.Value);
				break;
			case Requirement.CHECK_TYPE_GTE:
				result = (elapsedTime >= req.Value);
				break;
			case Requirement.CHECK_TYPE_LTE:
				result = (elapsedTime <= req.Value);
				break;
		}

		return result;
	}

	public static string GetLocalizedString( Requirement req )
	{
		return string.Empty;
	}
}
