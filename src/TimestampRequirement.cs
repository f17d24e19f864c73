/*
 * Compares projected server time with a fixed timestamp given in req.Value as seconds, which is
 * scaled to milliseconds before comparing.
 */
using System;
using UnityEngine;

[Serializable]
public class TimestampRequirement : Requirement
{
	
	public static double Delta( Requirement req )
	{
		double currentTimestampInMillis = ServiceLocator.time.projectedServerTimeInMilliseconds;
		double timestampInMillis = req.Value * 1000;

		// Seconds left until the timestamp, negative once it has passed: a Value of 1000 at
		// 995,000 ms gives 5.
		return (timestampInMillis - currentTimestampInMillis) / 1000;
	}

	public static bool Check( Requirement req )
	{
		bool result = false;
		double currentTimestampInMillis = ServiceLocator.time.projectedServerTimeInMilliseconds;
		double timestampInMillis = req.Value * 1000;

		// An unrecognised check type leaves the result false.
		switch ( req.CheckType )
		{
			case ">":
				result = (currentTimestampInMillis > timestampInMillis);
				break;
			case "<":
				result = (currentTimestampInMillis < timestampInMillis);
				break;
			case Requirement.CHECK_TYPE_EQ:
				result = (currentTimestampInMillis == timestampInMillis);
				break;
			case Requirement.CHECK_TYPE_GTE:
				result = (currentTimestampInMillis >= timestampInMillis);
				break;
			case Requirement.CHECK_TYPE_LTE:
				result = (currentTimestampInMillis <= timestampInMillis);
				break;
		}

		return result;
	}

	public static string GetLocalizedString( Requirement req )
	{
		return string.Empty;
	}
}
