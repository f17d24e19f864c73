using System;
using UnityEngine;

/// <summary>
/// Requirement comparing the Monday-based week of the stored ticker timestamp with the week of the
/// projected server time, counted across years.
/// </summary>
[Serializable]
public class TickerWeekRequirement : Requirement
{
	/// <summary>
	/// Ticks (100 ns units) from 0001-01-01 to 1970-01-01, so millisecond epoch times become
	/// DateTime ticks: ms * 10000 + this constant.
	/// </summary>
	public const double EPOCH_1970_1_1 = 621355968000000000.0;

	/// <summary>
	/// Returns stored week minus current week, so a ticker set in week 10 checked in week 12 gives
	/// -2. Throws if the ticker key is absent.
	/// </summary>
	public static double Delta( Requirement req )
	{
		double currentTimestampInMillis = ServiceLocator.time.projectedServerTimeInMilliseconds;
		double timestampInMillis = GameState.Player.Tickers[req.CounterName];

		int currentWeekNumber = GetWeekIndex( currentTimestampInMillis );
		int weekNumber = GetWeekIndex( timestampInMillis );
		double timeDifference = weekNumber - currentWeekNumber;

		return timeDifference;
	}

	public static bool Check( Requirement req )
	{
		bool result = false;
		// Seeds a missing ticker with 0 so the lookups below cannot throw; this writes into the
		// player's tickers as a side effect.
		if (!GameState.Player.Tickers.ContainsKey(req.CounterName))
		{
			GameState.Player.Tickers[req.CounterName] = 0;
		}
		if (GameState.Player.Tickers[req.CounterName] == 0) // a value of 0 isn't valid
		{
			// A zero ticker counts as "never set": only ">" and ">=" pass, so a first-time weekly
			// check succeeds.
			return (req.CheckType == ">" || req.CheckType == CHECK_TYPE_GTE);
		}

		double currentTimestampInMillis = ServiceLocator.time.projectedServerTimeInMilliseconds;
		double timestampInMillis = GameState.Player.Tickers[req.CounterName];

		int currentWeekNumber = GetWeekIndex( currentTimestampInMillis );
		int weekNumber = GetWeekIndex( timestampInMillis );

		switch ( req.CheckType )
		{
			case ">":
				result = (currentWeekNumber > weekNumber);
				break;
			case "<":
				result = (currentWeekNumber < weekNumber);
				break;
			case Requirement.CHECK_TYPE_EQ:
				result = (currentWeekNumber == weekNumber);
				break;
			case Requirement.CHECK_TYPE_GTE:
				result = (currentWeekNumber >= weekNumber);
				break;
			case Requirement.CHECK_TYPE_LTE:
				result = (currentWeekNumber <= weekNumber);
				break;
		}

		return result;
	}

	/// <summary>
	/// ISO week number from an epoch time in milliseconds. Weeks belong to the year of their
	/// Thursday, so late December can give week 1.
	/// </summary>
	public static int GetWeekNumber( double timestamp )
	{
		// see here for source: https://en.wikipedia.org/wiki/ISO_week_date#Calculation
		DateTime srcTime = new DateTime( ( long )(timestamp * 10000 + EPOCH_1970_1_1) );

		// make monday the first day of the week
		int dayOfWeek = ((( int )srcTime.DayOfWeek) + 6) % 7;

		// thursday of the current week
		DateTime start = srcTime.AddDays( 3 - dayOfWeek );

		// get year of interest
		int year = start.Year;

		// get start of year
		DateTime yearStart = new DateTime( year, 1, 1 );

		// days since the start of that year
		TimeSpan diff = start.Subtract( yearStart );

		// Thursday on 1 January gives 0 days, week 1; Thursday on 15 January gives 14 days, week
		// 3.
		return 1 + diff.Days / 7;
	}

	/// <summary>
	/// Count of Monday-based weeks since 0001-01-01 (a Monday) for an epoch time in milliseconds,
	/// so weeks compare correctly across year boundaries.
	/// </summary>
	private static int GetWeekIndex( double timestamp )
	{
		DateTime srcTime = new DateTime( ( long )(timestamp * 10000 + EPOCH_1970_1_1) );
		return ( int )(srcTime.Ticks / TimeSpan.TicksPerDay / 7);
	}

	/// <summary>
	/// True only when a ticker already exists; Check seeds missing ones with 0.
	/// </summary>
	public static bool CheckPossible( Requirement req )
	{
		return GameState.Player.Tickers.ContainsKey(req.CounterName);
	}

	public static string GetLocalizedString( Requirement req )
	{
		return string.Empty;
	}
}
