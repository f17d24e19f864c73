using System.Collections.Generic;

/// <summary>
/// One day of black market purchases: the day's key and, for each set of offers the day had (one
/// per refresh), what was bought from it.
/// </summary>
public class BlackMarketDailyPurchaseLog
{
	public string DayKey;
	public List<BlackMarketOfferSet> OfferSets = new List<BlackMarketOfferSet>();

	public BlackMarketDailyPurchaseLog()
	{
	}

	/// <summary>
	/// Reads "DayKey" and "OfferSets".
	/// </summary>
	public void loadFromServerData(Dictionary<string, object> data)
	{
		DayKey = data.SafeGetString("DayKey", null);
		OfferSets = data.LoadList("OfferSets", delegate(Dictionary<string, object> setData)
		{
			BlackMarketOfferSet set = new BlackMarketOfferSet();
			set.loadFromServerData(setData);
			return set;
		});
	}
}
