using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The repeatable quests: the quest collections (templates tagged "questcollection") open to the
/// player list the quests that can come back and their cooldowns, and the master tuning gives
/// how many may run at once for the player's level.
/// </summary>
public class QuestCollectionManager
{
	public QuestCollectionManager()
	{
	}

	/// <summary>
	/// How many repeat quests the player may hold at once: the entry of the master tuning's
	/// MaxRepeatQuestsPerLevel with the highest level not above the player's. 0 before any entry
	/// applies.
	/// </summary>
	public int MaxConcurrentQuests
	{
		get
		{
			if (GameState.Player == null || MasterTuningComponent.Instance == null || MasterTuningComponent.Instance.MaxRepeatQuestsPerLevel == null)
			{
				return 0;
			}

			int playerLevel = GameState.Player.Level;
			int bestLevel = int.MinValue;
			int max = 0;
			foreach (MaxRepeatQuestsPerLevelElement element in MasterTuningComponent.Instance.MaxRepeatQuestsPerLevel)
			{
				if (element.Level <= playerLevel && element.Level > bestLevel)
				{
					bestLevel = element.Level;
					max = element.MaxRepeatQuests;
				}
			}
			return max;
		}
	}

	public bool ContainsQuest(string questEtID)
	{
		foreach (QuestCollectionComponent collection in ActiveCollections())
		{
			if (collection.ContainsQuest(questEtID))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The cooldown in seconds of a repeat quest, from the first open collection listing it; -1
	/// when no open collection lists it.
	/// </summary>
	public int CoolDownForQuestEtID(string questEtID)
	{
		foreach (QuestCollectionComponent collection in ActiveCollections())
		{
			if (collection.ContainsQuest(questEtID))
			{
				return collection.CoolDownInSeconds(questEtID);
			}
		}
		return -1;
	}

	/// <summary>
	/// A quest drawn at random from the open collections (a quest in two collections is twice as
	/// likely); null when there is none.
	/// </summary>
	public string RandomQuestEtID()
	{
		List<string> candidates = new List<string>();
		foreach (QuestCollectionComponent collection in ActiveCollections())
		{
			if (collection.RepeatQuests == null)
			{
				continue;
			}
			foreach (RepeatQuestElement element in collection.RepeatQuests)
			{
				if (!string.IsNullOrEmpty(element.Name))
				{
					candidates.Add(element.Name);
				}
			}
		}

		if (candidates.Count == 0)
		{
			return null;
		}
		return candidates[Random.Range(0, candidates.Count)];
	}

	/// <summary>
	/// The collections whose "Visible" requirements the player meets (a collection without such
	/// requirements is always open).
	/// </summary>
	private List<QuestCollectionComponent> ActiveCollections()
	{
		List<QuestCollectionComponent> result = new List<QuestCollectionComponent>();
		if (ServiceLocator.EntityTemplates == null || ServiceLocator.EntityTemplates.Index == null)
		{
			return result;
		}

		foreach (GameObject template in ServiceLocator.EntityTemplates.Index.GetEntitiesByTag(QuestCollectionComponent.TAG_NAME))
		{
			if (template == null)
			{
				continue;
			}
			QuestCollectionComponent collection = template.GetComponent<QuestCollectionComponent>();
			if (collection == null)
			{
				continue;
			}
			if (collection.Requirements != null && collection.Requirements.HasRequirements("Visible") && !collection.Requirements.Check("Visible").Success)
			{
				continue;
			}
			result.Add(collection);
		}
		return result;
	}
}
