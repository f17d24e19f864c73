using System.Collections.Generic;

/// <summary>
/// The guild level curve: its levels, from "CurveData".
/// </summary>
public class GuildLevelCurveComponent : BaseComponent
{
	public GuildLevelCurveEntry[] CurveData = new GuildLevelCurveEntry[0];

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		CurveData = componentData.LoadList("CurveData", GuildLevelCurveEntry.Load).ToArray();
	}
}
