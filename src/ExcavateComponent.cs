using System.Collections.Generic;

/// <summary>
/// Debris the player clears: the "Excavate" requirements are the cost.
/// </summary>
public class ExcavateComponent : BaseComponent
{
	public RequirementCollection ExcavateRequirements;

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		ExcavateRequirements = new RequirementCollection();
		if (componentData.ContainsKey("ExcavateRequirements"))
		{
			ExcavateRequirements.Initialize(componentData["ExcavateRequirements"] as Dictionary<string, object>);
		}

		base.InitializeComponent(entityName, componentData);
	}
}
