using System.Collections.Generic;

/// <summary>
/// One prize band of an event: the ranks Start..End (or the top StartPercent..EndPercent) win
/// from LootTable.
/// </summary>
[System.Serializable]
public class EventReward
{
	public string LootTable;
	public int Start;
	public int End;
	public int StartPercent;
	public int EndPercent;

	public static EventReward Load(Dictionary<string, object> data)
	{
		EventReward reward = new EventReward();
		reward.LootTable = data.SafeGetString("LootTable", null);
		reward.Start = data.SafeGetInt("Start", 0);
		reward.End = data.SafeGetInt("End", 0);
		reward.StartPercent = data.SafeGetInt("StartPercent", 0);
		reward.EndPercent = data.SafeGetInt("EndPercent", 0);
		return reward;
	}
}
