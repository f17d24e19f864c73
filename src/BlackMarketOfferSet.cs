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
		Purchases = data.LoadList("Purchases", delegate(Dictionary<string, object> slotData)
		{
			BlackMarketPurchaseSlot slot = new BlackMarketPurchaseSlot();
			slot.loadFromServerData(slotData);
			return slot;
		});
	}
}
