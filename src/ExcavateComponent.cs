using System.Collections.Generic;

/// <summary>
/// Debris the player clears: the "Excavate" requirements are the cost.
/// </summary>
public class ExcavateComponent : BaseComponent
{
	public RequirementCollection ExcavateRequirements;

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		ExcavateRequirements = ReadRequirements(componentData, "ExcavateRequirements");

		base.InitializeComponent(entityName, componentData);
	}
}
