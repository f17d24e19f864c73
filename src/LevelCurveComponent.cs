using System.Collections.Generic;

/// <summary>
/// A level curve (account or hero): its levels in order of rising XP, from "CurveData".
/// </summary>
public class LevelCurveComponent : BaseComponent
{
	public LevelCurveEntry[] CurveData = new LevelCurveEntry[0];

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		CurveData = componentData.LoadList("CurveData", LevelCurveEntry.Load).ToArray();
	}
}
