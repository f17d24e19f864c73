using System.Collections.Generic;

/// <summary>
/// One black market offer slot that was bought: what it offered and how many, and what it cost.
/// </summary>
public class BlackMarketPurchaseSlot
{
	public int SlotNumber;
	public string EntityTemplateOffered;
	public bool Purchased;
	public int PurchaseQuantity;
	public string CostEntityTemplateId;
	public int CostAmount;

	public BlackMarketPurchaseSlot()
	{
	}

	public void loadFromServerData(Dictionary<string, object> data)
	{
		SlotNumber = data.SafeGetInt("SlotNumber", 0);
		EntityTemplateOffered = data.SafeGetString("EntityTemplateOffered", null);
		Purchased = data.SafeGetBool("Purchased", false);
		PurchaseQuantity = data.SafeGetInt("PurchaseQuantity", 0);
		CostEntityTemplateId = data.SafeGetString("CostEntityTemplateId", null);
		CostAmount = data.SafeGetInt("CostAmount", 0);
	}
}
