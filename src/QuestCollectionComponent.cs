/*
 * Reads a quest collection's entry conditions and its repeatable quests with their cooldowns from
 * template data. The lookups scan that list by quest name.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class RepeatQuestElement
{
	public string Name;
	public int CoolDownInSeconds;
}

public class QuestCollectionComponent : BaseComponent {
	public const string TAG_NAME = "questcollection";
	
	public RequirementCollection Requirements;
	public List<RepeatQuestElement> RepeatQuests;
	
	public QuestCollectionComponent() {
	}
	
	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData) {		
		Requirements = new RequirementCollection();
		if (componentData.ContainsKey("Requirements")) {
			Requirements.Initialize(componentData["Requirements"] as Dictionary<string, object>);
		}
		
		RepeatQuests = new List<RepeatQuestElement>();
		if (componentData.ContainsKey("QuestNamesAndCoolDownsInSeconds"))
		{
			Dictionary<string, object> repeatQuests = componentData["QuestNamesAndCoolDownsInSeconds"] as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> kvp in repeatQuests)
			{
				RepeatQuestElement repeatQuestElement = new RepeatQuestElement();
				repeatQuestElement.Name = kvp.Key;
				repeatQuestElement.CoolDownInSeconds = System.Convert.ToInt32(kvp.Value);
				RepeatQuests.Add(repeatQuestElement);
			}
		}
		
		base.InitializeComponent(entityName, componentData);
	}
	
	public bool ContainsQuest(string questEtID)
	{
		foreach (RepeatQuestElement repeatQuestElement in RepeatQuests)
		{
			if (repeatQuestElement.Name == questEtID)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns the first matching quest's cooldown, or -1 when the name is not in the list.
	/// </summary>
	public int CoolDownInSeconds(string questEtID)
	{
		int coolDown = -1;
		
		foreach (RepeatQuestElement repeatQuestElement in RepeatQuests)
		{
			if (repeatQuestElement.Name == questEtID)
			{
				coolDown = repeatQuestElement.CoolDownInSeconds;
				break;
			}
		}
		
		return coolDown;
	}
}
