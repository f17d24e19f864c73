using System.Collections.Generic;

/// <summary>
/// What the player bought at black market events, one log an event; the current event's log is
/// kept last.
/// </summary>
public class BlackMarketEventHistory
{
	public List<BlackMarketEventPurchaseLog> PurchaseLogs = new List<BlackMarketEventPurchaseLog>();

	public BlackMarketEventHistory()
	{
	}

	/// <summary>
	/// Reads "PurchaseLogs".
	/// </summary>
	public void loadFromServerData(Dictionary<string, object> data)
	{
		PurchaseLogs = data.LoadList("PurchaseLogs", delegate(Dictionary<string, object> logData)
		{
			BlackMarketEventPurchaseLog log = new BlackMarketEventPurchaseLog();
			log.loadFromServerData(logData);
			return log;
		});
	}
}
