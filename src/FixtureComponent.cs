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
		FixtureRequirements = new RequirementCollection();
		if (componentData.ContainsKey("FixtureRequirements"))
		{
			FixtureRequirements.Initialize(componentData["FixtureRequirements"] as Dictionary<string, object>);
		}

		base.InitializeComponent(entityName, componentData);
	}
}
