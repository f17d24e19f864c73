/*
 * Spend threshold requirement: Check compares LifetimeSpendUSD against req.Value, while Delta
 * measures the gap from getTotalSpend.
 */
using System;
using UnityEngine;

[Serializable]
public class TotalSpendRequirement : Requirement
{

	public static double Delta( Requirement req )
	{
		double currentSpend = GameState.Player.getTotalSpend();
		double requiredSpend = req.Value;

		// Amount still needed: a Value of 20 with 15 spent gives 5, and the result is negative
		// once the threshold is exceeded.
		return requiredSpend - currentSpend;
	}

	public static bool Check( Requirement req )
	{
		bool result = false;
		double currentSpend = GameState.Player.LifetimeSpendUSD;

		// Any other check type returns false.
		switch (req.CheckType)
		{
			case ">":
				result = (currentSpend > req.Value);
				break;
			case "<":
				result = (currentSpend < req.Value);
				break;
			case Requirement.CHECK_TYPE_EQ:
				result = (currentSpend == req.Value);
				break;
			case Requirement.CHECK_TYPE_GTE:
				result = (currentSpend >= req.Value);
				break;
			case Requirement.CHECK_TYPE_LTE:
				result = (currentSpend <= req.Value);
				break;
		}

		return result;
	}

	public static string GetLocalizedString( Requirement req )
	{
		return string.Empty;
	}
}
