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
		PurchaseLogs = new List<BlackMarketEventPurchaseLog>();
		List<object> logs = data.ContainsKey("PurchaseLogs") ? data["PurchaseLogs"] as List<object> : null;
		if (logs == null)
		{
			return;
		}
		foreach (object raw in logs)
		{
			Dictionary<string, object> logData = raw as Dictionary<string, object>;
			if (logData != null)
			{
				BlackMarketEventPurchaseLog log = new BlackMarketEventPurchaseLog();
				log.loadFromServerData(logData);
				PurchaseLogs.Add(log);
			}
		}
	}
}
