using System;
using System.Collections.Generic;

/// <summary>
/// The event a building belongs to and the loot rolled from it (loot table id to count).
/// </summary>
public class EventStateData : BaseComponentPersistentData
{
	public string EventId;
	public Dictionary<string, int> LootRolls;

	public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
	{
		EventId = componentData.SafeGetString("EventId", null);
		LootRolls = null;
		Dictionary<string, object> rolls = componentData.GetSubtree("LootRolls");
		if (rolls != null)
		{
			LootRolls = new Dictionary<string, int>();
			foreach (KeyValuePair<string, object> kvp in rolls)
			{
				LootRolls[kvp.Key] = Convert.ToInt32(kvp.Value);
			}
		}
		Data = bag;
	}
}
