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

		List<GuildLevelCurveEntry> entries = new List<GuildLevelCurveEntry>();
		List<object> raw = componentData.ContainsKey("CurveData") ? componentData["CurveData"] as List<object> : null;
		if (raw != null)
		{
			foreach (object entry in raw)
			{
				Dictionary<string, object> data = entry as Dictionary<string, object>;
				if (data != null)
				{
					entries.Add(GuildLevelCurveEntry.Load(data));
				}
			}
		}
		CurveData = entries.ToArray();
	}
}
