using System.Collections.Generic;

/// <summary>
/// One item of a black market event: what is sold, how many, the per-player limit, the evolve
/// and promote level shown on a hero card, and the purchase requirements (the price).
/// </summary>
[System.Serializable]
public class BlackMarketEventCollectionItem
{
	public string EntityTemplateId;
	public double Quantity = 1;
	public double Limit;
	public double Evolve;
	public double Promote;
	public RequirementSet Purchase;

	public static BlackMarketEventCollectionItem Load(Dictionary<string, object> data)
	{
		BlackMarketEventCollectionItem item = new BlackMarketEventCollectionItem();
		item.EntityTemplateId = data.SafeGetString("EntityTemplateId", null);
		item.Quantity = data.SafeGetDouble("Quantity", 1);
		item.Limit = data.SafeGetDouble("Limit", 0);
		item.Evolve = data.SafeGetDouble("Evolve", 0);
		item.Promote = data.SafeGetDouble("Promote", 0);

		item.Purchase = new RequirementSet();
		item.Purchase.RequirementName = "Purchase";
		List<object> purchase = data.ContainsKey("Purchase") ? data["Purchase"] as List<object> : null;
		item.Purchase.Initialize(purchase ?? new List<object>());
		return item;
	}
}
