using UnityEngine;
using System.Collections.Generic;

public class QuestData : BaseComponentPersistentData {
	
	public List<string> QuestHeroes;
	/// <summary>
	/// Index: Requirement.RequirementIndex
	/// value of -1: Quest ingredient requirement; if this is not here, the hero will not go on a quest.
	/// value of 0: Uninited; At this stage the only thing initiating a quest is setting a 1 to a 2.
	/// value of 1: Requirement needs action; requirements at 1 are waiting for action from player and will not produce mission field updates until then.
	/// value of 2: Requirement is met; requirements at 2 will contribute to the field updates if they have any.
	/// </summary>
	public Dictionary<string, int> QuestProgress;
	public int StartTime;
	public string SuccessLevel;
	
	/// <summary>
	/// Persistent clones of Creatures that will be returned upon Quest completion dependent on failure
	/// </summary>
	public Dictionary<string, EntityPersistentData> CreatureResults;
	public Dictionary<string, EntityPersistentData> HeroResults;

	public List<string> InjuryLevels;

	public Dictionary<string, int> LootRolls;
	public Dictionary<string, int> MissionLootRolls;

	public QuestData() : base() {}
	
	/// <summary>
	/// Every collection is created even when its key is absent, so callers get empty containers,
	/// never null.
	/// </summary>
	public override void LoadPersistentData(System.Collections.Generic.Dictionary<string, object> componentData, EntityPersistentData bag) {
		QuestHeroes = new List<string>();
		
		if (componentData.ContainsKey("QuestHeroes")) {
			List<object> JSONItems = componentData["QuestHeroes"] as List<object>;
			foreach (object item in JSONItems) {
				QuestHeroes.Add(item.ToString());
			}
		}
		
		QuestProgress = new Dictionary<string, int>();

		if (componentData.ContainsKey("QuestProgress"))
		{
			Dictionary<string, object> jsonItems = componentData["QuestProgress"] as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> pair in jsonItems)
			{
				// A direct cast, so every progress value must already be a boxed int.
				QuestProgress[pair.Key] = (int)pair.Value;
			}
		}

		// A missing StartTime reads as 0 and a missing SuccessLevel as empty.
		StartTime = componentData.SafeGetInt("StartTime", 0);
		
		SuccessLevel = componentData.SafeGetString("SuccessLevel", string.Empty);

		CreatureResults = new Dictionary<string, EntityPersistentData>();

		// Each result entry needs "PersistentData" and "Name"; null entries are skipped and the
		// key becomes the entity id.
		if (componentData.ContainsKey("CreatureResults") && componentData["CreatureResults"] != null) {
			Dictionary<string, object> jsonItems = componentData["CreatureResults"] as Dictionary<string, object>;
			
			foreach (KeyValuePair<string, object> pair in jsonItems) {
				if (pair.Value != null) {
					Dictionary<string, object> itemVals = pair.Value as Dictionary<string, object>;
					EntityPersistentData newItem = new EntityPersistentData();
					newItem.Load(itemVals["PersistentData"] as Dictionary<string, object>);
					newItem.EntityId = pair.Key;
					CreatureResults[pair.Key] = newItem;
					CreatureResults[pair.Key].EntityTemplateId = itemVals["Name"].ToString();
				}
			}
		}

		HeroResults = new Dictionary<string, EntityPersistentData>();
		
		if (componentData.ContainsKey("HeroResults") && componentData["HeroResults"] != null) {
			Dictionary<string, object> jsonItems = componentData["HeroResults"] as Dictionary<string, object>;
			
			foreach (KeyValuePair<string, object> pair in jsonItems) {
				if (pair.Value != null) {
					Dictionary<string, object> itemVals = pair.Value as Dictionary<string, object>;
					EntityPersistentData newItem = new EntityPersistentData();
					newItem.Load(itemVals["PersistentData"] as Dictionary<string, object>);
					newItem.EntityId = pair.Key;
					HeroResults[pair.Key] = newItem;
					HeroResults[pair.Key].EntityTemplateId = itemVals["Name"].ToString();
				}
			}
		}

		LootRolls = new Dictionary<string, int>();
		
		if (componentData.ContainsKey("LootRolls") && componentData["LootRolls"] != null) {
			Dictionary<string, object> jsonItems = componentData["LootRolls"] as Dictionary<string, object>;
			
			foreach (KeyValuePair<string, object> pair in jsonItems) {
				// Loot values are cast directly and must be boxed ints. These two loops, unlike
				// the result loops, do not skip null values.
				LootRolls[pair.Key] = (int)pair.Value;
			}
		}
		
		MissionLootRolls = new Dictionary<string, int>();
		
		if (componentData.ContainsKey("MissionLootRolls") && componentData["MissionLootRolls"] != null) {
			Dictionary<string, object> jsonItems = componentData["MissionLootRolls"] as Dictionary<string, object>;
			
			foreach (KeyValuePair<string, object> pair in jsonItems) {
				MissionLootRolls[pair.Key] = (int)pair.Value;
			}
		}

		InjuryLevels = new List<string>();

		if (componentData.ContainsKey("InjuryLevels") && componentData["InjuryLevels"] != null) {
			var jsonItems = componentData["InjuryLevels"] as List<object>;
			
			foreach (object item in jsonItems) {
				InjuryLevels.Add(item.ToString());
			}
		}

		Data = bag;
	}
}
