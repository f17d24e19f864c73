/*
 * Compares projected server time in milliseconds with a per-counter timestamp stored in the
 * player's Tickers. Delta reports the seconds remaining until the stored time.
 */
using System;

[Serializable]
public class TickerRequirement : Requirement {
	public static double Delta(Requirement req) {
		double currAmount = ServiceLocator.time.projectedServerTimeInMilliseconds;
		// Indexes directly, so a counter missing from Tickers throws. E.g. a stored 65000 with a
		// current time of 5000 gives 60 seconds.
		double reqAmount = GameState.Player.Tickers[req.CounterName];
		
		return (reqAmount - currAmount) / 1000;
	}
	
	public static bool Check(Requirement req) {
		bool retVal = false;

		// Check creates a missing ticker at 0 as a side effect. A zero ticker passes only for ">"
		// and the GTE check type, with no time comparison.
		if (!GameState.Player.Tickers.ContainsKey(req.CounterName)) {
			GameState.Player.Tickers[req.CounterName] = 0;
		}
		if (GameState.Player.Tickers[req.CounterName] == 0) {
			return (req.CheckType == ">" || req.CheckType == CHECK_TYPE_GTE);
		}
		double currAmount = ServiceLocator.time.projectedServerTimeInMilliseconds;
		double reqAmount = GameState.Player.Tickers[req.CounterName];
		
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

	/// <summary>
	/// Only asks whether the ticker exists, so it becomes true after Check has run once for that
	/// counter.
	/// </summary>
	public static bool CheckPossible(Requirement req) {
		return GameState.Player.Tickers.ContainsKey(req.CounterName);
	}

	public static string GetLocalizedString(Requirement req) {
		return string.Empty;
	}
}
