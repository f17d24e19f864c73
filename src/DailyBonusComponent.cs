using System.Collections.Generic;

/// <summary>
/// A month's daily bonus schedule ("Month" is the month's name as the device spells it, or
/// "Default" for the first schedule a player gets).
/// </summary>
public class DailyBonusComponent : BaseComponent
{
	public string Month;
	public DailyBonusElement[] Schedule = new DailyBonusElement[0];

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		List<DailyBonusElement> schedule = new List<DailyBonusElement>();
		List<object> raw = componentData.ContainsKey("Schedule") ? componentData["Schedule"] as List<object> : null;
		if (raw != null)
		{
			foreach (object entry in raw)
			{
				Dictionary<string, object> data = entry as Dictionary<string, object>;
				if (data != null)
				{
					schedule.Add(DailyBonusElement.Load(data));
				}
			}
		}
		Schedule = schedule.ToArray();
	}
}
