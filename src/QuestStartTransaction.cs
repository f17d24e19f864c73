/*
 * Starts a quest with the chosen heroes and writes the server's rolled outcomes into the player's
 * local quest record, keyed by entity id. It then asks the quest manager to check for a deferred
 * completion. Loot rolls, injury levels, hero results and creature results replace the stored
 * values when present, while mission loot rolls add to existing counts. Hero ids go out as a
 * string array, and the request is flushed immediately.
 */
using System.Collections.Generic;

public class QuestStartTransaction : BaseTransaction
{
	private string QuestId;

	public QuestStartTransaction(string entityTemplateId, string entityId, string[] heroes)
	{
		Service = "QuestService";
		Method = "StartQuest";
		Args["entityTemplateId"] = entityTemplateId;
		Args["entityId"] = entityId;
		// Lookup key into GameState.Player.Quests; that quest must exist locally when the reply
		// arrives.
		QuestId = entityId;
		Args["heroIds"] = heroes;
		FlushImmediately = true;
	}

	public override void onComplete()
	{
		if (ResultsRaw.ContainsKey("lootRolls"))
		{
			// Replaced outright; each value must be a boxed int for the (int) unboxing to succeed.
			GameState.Player.Quests[QuestId].Quest.LootRolls = new Dictionary<string, int>();
			Dictionary<string, object> obj = ResultsRaw["lootRolls"] as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> item in obj)
			{
				GameState.Player.Quests[QuestId].Quest.LootRolls[item.Key] = (int)item.Value;
			}
		}
		if (ResultsRaw.ContainsKey("missionLootRolls"))
		{
			// The map is created only when missing, so mission rolls already stored survive and
			// are added to.
			if (GameState.Player.Quests[QuestId].Quest.MissionLootRolls == null)
			{
				GameState.Player.Quests[QuestId].Quest.MissionLootRolls = new Dictionary<string, int>();
			}
			Dictionary<string, object> obj2 = ResultsRaw["missionLootRolls"] as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> item2 in obj2)
			{
				// For example, stored {"a":2} and reply {"a":3,"b":1} give {"a":5,"b":1}.
				if (!GameState.Player.Quests[QuestId].Quest.MissionLootRolls.ContainsKey(item2.Key))
				{
					GameState.Player.Quests[QuestId].Quest.MissionLootRolls[item2.Key] = (int)item2.Value;
				}
				else
				{
					GameState.Player.Quests[QuestId].Quest.MissionLootRolls[item2.Key] += (int)item2.Value;
				}
			}
		}
		if (ResultsRaw.ContainsKey("successLevel"))
		{
			GameState.Player.Quests[QuestId].Quest.SuccessLevel = ResultsRaw["successLevel"].ToString();
		}
		if (ResultsRaw.ContainsKey("injuryLevels"))
		{
			// Injury entries are stored as strings, in reply order.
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
			// Null entries are skipped, and every other entry needs PersistentData and Name keys.
			// The map key is set as the entity id after Load.
			foreach (KeyValuePair<string, object> item4 in obj3)
			{
				if (item4.Value != null)
				{
					Dictionary<string, object> dictionary = item4.Value as Dictionary<string, object>;
					EntityPersistentData entityPersistentData = new EntityPersistentData();
					entityPersistentData.Load(dictionary["PersistentData"] as Dictionary<string, object>);
					entityPersistentData.EntityId = item4.Key;
					GameState.Player.Quests[QuestId].Quest.HeroResults[item4.Key] = entityPersistentData;
					GameState.Player.Quests[QuestId].Quest.HeroResults[item4.Key].EntityTemplateId = dictionary["Name"].ToString();
				}
			}
		}
		if (ResultsRaw.ContainsKey("CreatureResults"))
		{
			// Creature results are parsed the same way as hero results, without asset prefetching.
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
		// Runs last, so the manager sees the updated rolls and results. It runs even when the
		// reply has none of these keys.
		ServiceLocator.QuestManager.CheckForDeferredComplete(QuestId);
	}
}
