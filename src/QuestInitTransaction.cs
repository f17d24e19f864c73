/*
 * Initializes a quest on the quest service and copies the server's rolled outcomes onto the
 * player's local quest record. The entity id is the key into GameState.Player.Quests, so that
 * quest must already exist locally when the reply arrives. Each section is optional: loot rolls,
 * mission loot rolls, success level, injury levels, hero results and creature results replace the
 * matching field only when present, and other fields are left untouched. Hero results also start
 * prefetching reveal assets.
 */
using System.Collections.Generic;

public class QuestInitTransaction : BaseTransaction
{
	/// <summary>
	/// Entity id of the quest, used as the lookup key into the player's quest table in onComplete.
	/// </summary>
	private string QuestId;

	public QuestInitTransaction(string entityTemplateId, string entityId)
	{
		Service = "QuestService";
		Method = "InitQuest";
		Args["entityTemplateId"] = entityTemplateId;
		Args["entityId"] = entityId;
		QuestId = entityId;
	}

	public override void onComplete()
	{
		if (ResultsRaw.ContainsKey("lootRolls"))
		{
			// Replaced rather than merged, so earlier rolls are dropped. The (int) unboxing needs
			// each value to be a boxed int; a long or double would throw.
			GameState.Player.Quests[QuestId].Quest.LootRolls = new Dictionary<string, int>();
			Dictionary<string, object> obj = ResultsRaw["lootRolls"] as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> item in obj)
			{
				GameState.Player.Quests[QuestId].Quest.LootRolls[item.Key] = (int)item.Value;
			}
		}
		if (ResultsRaw.ContainsKey("missionLootRolls"))
		{
			GameState.Player.Quests[QuestId].Quest.MissionLootRolls = new Dictionary<string, int>();
			Dictionary<string, object> obj2 = ResultsRaw["missionLootRolls"] as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> item2 in obj2)
			{
				GameState.Player.Quests[QuestId].Quest.MissionLootRolls[item2.Key] = (int)item2.Value;
			}
		}
		if (ResultsRaw.ContainsKey("successLevel"))
		{
			GameState.Player.Quests[QuestId].Quest.SuccessLevel = ResultsRaw["successLevel"].ToString();
		}
		if (ResultsRaw.ContainsKey("injuryLevels"))
		{
			// Each injury entry is stored as its string form, in reply order.
			GameState.Player.Quests[QuestId].Quest.InjuryLevels = new List<string>();
			List<object> list = ResultsRaw["injuryLevels"] as List<object>;
			foreach (object item3 in list)
			{
				GameState.Player.Quests[QuestId].Quest.InjuryLevels.Add(item3.ToString());
			}
		}
		if (ResultsRaw.ContainsKey("HeroResults"))
		{
			GameState.Player.Quests[QuestId].Quest.HeroResults = new Dictionary<string, EntityPersistentData>();
			Dictionary<string, object> obj3 = ResultsRaw["HeroResults"] as Dictionary<string, object>;
			// A HeroResults value that is not a dictionary is skipped as a whole. Null entries are
			// skipped, and every other entry needs PersistentData and Name keys.
			if (obj3 != null)
			{
				foreach (KeyValuePair<string, object> item4 in obj3)
				{
					if (item4.Value != null)
					{
						Dictionary<string, object> dictionary = item4.Value as Dictionary<string, object>;
						EntityPersistentData entityPersistentData = new EntityPersistentData();
						entityPersistentData.Load(dictionary["PersistentData"] as Dictionary<string, object>);
						// The map key is set as the entity id after Load, so it overrides any id
						// Load assigned.
						entityPersistentData.EntityId = item4.Key;
						GameState.Player.Quests[QuestId].Quest.HeroResults[item4.Key] = entityPersistentData;
						GameState.Player.Quests[QuestId].Quest.HeroResults[item4.Key].EntityTemplateId = dictionary["Name"].ToString();
						// Starts asset loading for each hero as soon as its result is parsed.
						Util.PrefetchHeroRevealAssets(entityPersistentData);
					}
				}
			}
		}
		// With no creature results the method simply ends, because nothing follows that section.
		if (!ResultsRaw.ContainsKey("CreatureResults"))
		{
			return;
		}
		GameState.Player.Quests[QuestId].Quest.CreatureResults = new Dictionary<string, EntityPersistentData>();
		Dictionary<string, object> obj4 = ResultsRaw["CreatureResults"] as Dictionary<string, object>;
		foreach (KeyValuePair<string, object> item5 in obj4)
		{
			if (item5.Value != null)
			{
				Dictionary<string, object> dictionary2 = item5.Value as Dictionary<string, object>;
				EntityPersistentData entityPersistentData2 = new EntityPersistentData();
				entityPersistentData2.Load(dictionary2["PersistentData"] as Dictionary<string, object>);
				entityPersistentData2.EntityId = item5.Key;
				GameState.Player.Quests[QuestId].Quest.CreatureResults[item5.Key] = entityPersistentData2;
				GameState.Player.Quests[QuestId].Quest.CreatureResults[item5.Key].EntityTemplateId = dictionary2["Name"].ToString();
			}
		}
	}
}
