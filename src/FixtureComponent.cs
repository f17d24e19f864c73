using System.Collections.Generic;

/// <summary>
/// Something placed on the town map: its footprint in tiles (XSize by YSize), whether it sorts
/// by depth, the sound of a tap, and its placement requirements ("Place"...).
/// </summary>
public class FixtureComponent : BaseComponent
{
	public int XSize = 1;
	public int YSize = 1;
	public bool DepthSort;
	public string TapSound;
	public RequirementCollection FixtureRequirements;

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		FixtureRequirements = ReadRequirements(componentData, "FixtureRequirements");

		base.InitializeComponent(entityName, componentData);
	}
}
