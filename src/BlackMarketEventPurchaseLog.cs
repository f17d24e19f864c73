using System.Collections.Generic;

/// <summary>
/// The slots bought at one black market event; the slot bought last is kept last.
/// </summary>
public class BlackMarketEventPurchaseLog
{
	public string EventEntityTemplateID;
	public List<BlackMarketEventPurchaseSlot> PurchaseSlots = new List<BlackMarketEventPurchaseSlot>();

	public BlackMarketEventPurchaseLog()
	{
	}

	/// <summary>
	/// Reads "EventEntityTemplateID" and "PurchaseSlots".
	/// </summary>
	public void loadFromServerData(Dictionary<string, object> data)
	{
		EventEntityTemplateID = data.SafeGetString("EventEntityTemplateID", null);
		PurchaseSlots = data.LoadList("PurchaseSlots", delegate(Dictionary<string, object> slotData)
		{
			BlackMarketEventPurchaseSlot slot = new BlackMarketEventPurchaseSlot();
			slot.loadFromServerData(slotData);
			return slot;
		});
	}
}
