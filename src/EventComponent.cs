using System.Collections.Generic;

/// <summary>
/// An event: its type, the resource it scores in and the actions that score it, its end and
/// reward times (server seconds), prize bands, and the texts and links its screens show in place
/// of the localized defaults.
/// </summary>
public class EventComponent : BaseComponent
{
	public string EventType;
	public string Resource;
	public string EventTicket;
	public string EventBuildingResource1;
	public string EventBuildingResource2;
	public string EventBuildingResource3;
	public bool IsGuildEvent;
	public double EventEndTime;
	public double EventRewardTime;
	public string ChaseEntity;
	public string LTOPackage;
	public string DeepLink;
	public string DeepLinkIconName = string.Empty;
	public string DeepLinkTextOverride;
	public string DescribeTextOverride;
	public string DescribeSubTextOverride;
	public string EventTitleOverride;
	public string PrizeBannerLabel;

	public List<EventAction> Actions = new List<EventAction>();
	public List<EventReward> Rewards = new List<EventReward>();

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		Actions = componentData.LoadList("Actions", EventAction.Load);
		Rewards = componentData.LoadList("Rewards", EventReward.Load);
	}
}
