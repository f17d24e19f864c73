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
		PurchaseSlots = new List<BlackMarketEventPurchaseSlot>();
		List<object> slots = data.ContainsKey("PurchaseSlots") ? data["PurchaseSlots"] as List<object> : null;
		if (slots == null)
		{
			return;
		}
		foreach (object raw in slots)
		{
			Dictionary<string, object> slotData = raw as Dictionary<string, object>;
			if (slotData != null)
			{
				BlackMarketEventPurchaseSlot slot = new BlackMarketEventPurchaseSlot();
				slot.loadFromServerData(slotData);
				PurchaseSlots.Add(slot);
			}
		}
	}
}
