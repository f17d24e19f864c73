using System.Collections.Generic;

/// <summary>
/// A group of forge jobs (their entity template ids) and when it is shown ("Visible") and open
/// ("Locked").
/// </summary>
public class JobGroupComponent : BaseComponent
{
	public string[] Jobs = new string[0];
	public RequirementCollection Requirements;

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		Requirements = ReadRequirements(componentData);

		base.InitializeComponent(entityName, componentData);
	}
}
