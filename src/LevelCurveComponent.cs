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

		List<LevelCurveEntry> entries = new List<LevelCurveEntry>();
		List<object> raw = componentData.ContainsKey("CurveData") ? componentData["CurveData"] as List<object> : null;
		if (raw != null)
		{
			foreach (object entry in raw)
			{
				Dictionary<string, object> data = entry as Dictionary<string, object>;
				if (data != null)
				{
					entries.Add(LevelCurveEntry.Load(data));
				}
			}
		}
		CurveData = entries.ToArray();
	}
}
