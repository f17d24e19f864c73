using System.Collections.Generic;

/// <summary>
/// One guild level: the aether needed to reach it and the grants it rewards.
/// </summary>
public class GuildLevelCurveEntry
{
	public int Level;
	public int AetherDistance;
	public List<Grant> LevelRewards = new List<Grant>();

	public static GuildLevelCurveEntry Load(Dictionary<string, object> data)
	{
		GuildLevelCurveEntry entry = new GuildLevelCurveEntry();
		entry.Level = data.SafeGetInt("Level", 0);
		entry.AetherDistance = data.SafeGetInt("AetherDistance", 0);
		List<object> rewards = data.ContainsKey("LevelRewards") ? data["LevelRewards"] as List<object> : null;
		if (rewards != null)
		{
			foreach (object reward in rewards)
			{
				Dictionary<string, object> grantData = reward as Dictionary<string, object>;
				if (grantData != null)
				{
					entry.LevelRewards.Add(Grant.CreateFromData(grantData));
				}
			}
		}
		return entry;
	}
}
