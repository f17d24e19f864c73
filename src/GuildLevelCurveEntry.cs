using System.Collections.Generic;

/// <summary>
/// One guild level: the aether needed to reach it and the grants it rewards.
/// </summary>
[System.Serializable]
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
		entry.LevelRewards.AddRange(data.LoadList("LevelRewards", Grant.CreateFromData));
		return entry;
	}
}
