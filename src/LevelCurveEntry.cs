using System.Collections.Generic;

/// <summary>
/// One level of a level curve and the total XP needed to reach it.
/// </summary>
[System.Serializable]
public class LevelCurveEntry
{
	public int Level;
	public int XP;

	public static LevelCurveEntry Load(Dictionary<string, object> data)
	{
		LevelCurveEntry entry = new LevelCurveEntry();
		entry.Level = data.SafeGetInt("Level", 0);
		entry.XP = data.SafeGetInt("XP", 0);
		return entry;
	}
}
