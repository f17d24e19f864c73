using System.Collections.Generic;

/// <summary>
/// The forge: the job groups (entity template ids) it offers.
/// </summary>
public class ForgeComponent : BaseComponent
{
	public List<string> JobGroups = new List<string>();

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		JobGroups = componentData.GetStrings("JobGroups");
	}
}
