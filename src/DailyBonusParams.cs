using System.Collections.Generic;

/// <summary>
/// How a hero given as a daily bonus arrives: its evolve and equipment level and its starting
/// level.
/// </summary>
[System.Serializable]
public class DailyBonusParams
{
	public int EvolveLevel = 1;
	public int EquipmentLevel = 1;
	public int StartingLevel = 1;

	public static DailyBonusParams Load(Dictionary<string, object> data)
	{
		DailyBonusParams result = new DailyBonusParams();
		if (data != null)
		{
			result.EvolveLevel = data.SafeGetInt("EvolveLevel", 1);
			result.EquipmentLevel = data.SafeGetInt("EquipmentLevel", 1);
			result.StartingLevel = data.SafeGetInt("StartingLevel", 1);
		}
		return result;
	}
}
