using System.Collections.Generic;

/// <summary>
/// The purchases made from one set of black market offers, the set shown after RefreshCount
/// refreshes that day.
/// </summary>
public class BlackMarketOfferSet
{
	public int RefreshCount;
	public List<BlackMarketPurchaseSlot> Purchases = new List<BlackMarketPurchaseSlot>();

	public BlackMarketOfferSet()
	{
	}

	/// <summary>
	/// Reads "RefreshCount" and "Purchases".
	/// </summary>
	public void loadFromServerData(Dictionary<string, object> data)
	{
		RefreshCount = data.SafeGetInt("RefreshCount", 0);
		Purchases = new List<BlackMarketPurchaseSlot>();
		List<object> purchases = data.ContainsKey("Purchases") ? data["Purchases"] as List<object> : null;
		if (purchases == null)
		{
			return;
		}
		foreach (object raw in purchases)
		{
			Dictionary<string, object> slotData = raw as Dictionary<string, object>;
			if (slotData != null)
			{
				BlackMarketPurchaseSlot slot = new BlackMarketPurchaseSlot();
				slot.loadFromServerData(slotData);
				Purchases.Add(slot);
			}
		}
	}
}
