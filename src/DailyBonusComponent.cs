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

		Schedule = componentData.LoadList("Schedule", DailyBonusElement.Load).ToArray();
	}
}
