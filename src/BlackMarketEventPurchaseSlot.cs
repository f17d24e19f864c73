using System.Collections.Generic;

/// <summary>
/// One slot of a black market event that the player has bought from: what it offers and how
/// many each time, what a purchase needs, and how often it was bought against its limit.
/// </summary>
public class BlackMarketEventPurchaseSlot
{
	public int SlotNumber;
	public string EntityTemplateOffered;
	public int PurchaseQuantity;
	public RequirementSet PurchaseRequirements;
	public int Limit;
	public int Purchased;

	public BlackMarketEventPurchaseSlot()
	{
	}

	/// <summary>
	/// Reads the slot's fields; "PurchaseRequirements" is the list of requirements of the
	/// "Purchase" set.
	/// </summary>
	public void loadFromServerData(Dictionary<string, object> data)
	{
		SlotNumber = data.SafeGetInt("SlotNumber", 0);
		EntityTemplateOffered = data.SafeGetString("EntityTemplateOffered", null);
		PurchaseQuantity = data.SafeGetInt("PurchaseQuantity", 0);
		Limit = data.SafeGetInt("Limit", 0);
		Purchased = data.SafeGetInt("Purchased", 0);

		PurchaseRequirements = new RequirementSet();
		PurchaseRequirements.RequirementName = "Purchase";
		List<object> requirements = data.ContainsKey("PurchaseRequirements") ? data["PurchaseRequirements"] as List<object> : null;
		PurchaseRequirements.Initialize(requirements ?? new List<object>());
	}
}
