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

		BlackMarketEventCollectionItems = componentData.LoadList("BlackMarketEventCollectionItems", BlackMarketEventCollectionItem.Load).ToArray();

		if (EventResourceItems == null)
		{
			EventResourceItems = new string[0];
		}
	}
}
