using System.Collections.Generic;

/// <summary>
/// A black market event: its window (server seconds), the items on offer and the event
/// resources whose collection is tracked.
/// </summary>
public class BlackMarketEventCollectionComponent : BaseComponent
{
	public double EventStartTime;
	public double EventEndTime;
	public string[] EventResourceItems;
	public BlackMarketEventCollectionItem[] BlackMarketEventCollectionItems;

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		List<BlackMarketEventCollectionItem> items = new List<BlackMarketEventCollectionItem>();
		List<object> rawItems = componentData.ContainsKey("BlackMarketEventCollectionItems") ? componentData["BlackMarketEventCollectionItems"] as List<object> : null;
		if (rawItems != null)
		{
			foreach (object raw in rawItems)
			{
				Dictionary<string, object> itemData = raw as Dictionary<string, object>;
				if (itemData != null)
				{
					items.Add(BlackMarketEventCollectionItem.Load(itemData));
				}
			}
		}
		BlackMarketEventCollectionItems = items.ToArray();

		if (EventResourceItems == null)
		{
			EventResourceItems = new string[0];
		}
	}
}
