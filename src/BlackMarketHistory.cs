using System.Collections.Generic;

/// <summary>
/// What the player bought at the black market, one log a day.
/// </summary>
public class BlackMarketHistory
{
	public List<BlackMarketDailyPurchaseLog> Days = new List<BlackMarketDailyPurchaseLog>();

	public BlackMarketHistory()
	{
	}

	/// <summary>
	/// Reads "Days", a list of daily logs.
	/// </summary>
	public void loadFromServerData(Dictionary<string, object> data)
	{
		Days = data.LoadList("Days", delegate(Dictionary<string, object> dayData)
		{
			BlackMarketDailyPurchaseLog day = new BlackMarketDailyPurchaseLog();
			day.loadFromServerData(dayData);
			return day;
		});
	}
}
