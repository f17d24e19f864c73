/*
 * Asks the black market service to increment its open count, then stores the returned daily count
 * in dailyOpenCount for callers to read after completion.
 */
using System;

public class OpenBlackMarketTransaction : BaseTransaction
{
	public int dailyOpenCount;

	public OpenBlackMarketTransaction()
	{
		Service = "BlackMarketService";
		Method = "IncrementOpenCount";
	}

	public override void onComplete()
	{
		// Defaults to 1 when the reply has no openResult.
		dailyOpenCount = 1;
		if (ResultsRaw.ContainsKey("openResult"))
		{
			dailyOpenCount = Convert.ToInt32(ResultsRaw["openResult"]);
		}
		base.onComplete();
	}
}
