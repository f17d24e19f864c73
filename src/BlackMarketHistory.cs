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
		Days = new List<BlackMarketDailyPurchaseLog>();
		List<object> days = data.ContainsKey("Days") ? data["Days"] as List<object> : null;
		if (days == null)
		{
			return;
		}
		foreach (object raw in days)
		{
			Dictionary<string, object> dayData = raw as Dictionary<string, object>;
			if (dayData != null)
			{
				BlackMarketDailyPurchaseLog day = new BlackMarketDailyPurchaseLog();
				day.loadFromServerData(dayData);
				Days.Add(day);
			}
		}
	}
}
