using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Represents a linked list of requirements that define a quest's criteria for success.
/// </summary>
public class QuestComponent : BaseComponent {
	public const string CATEGORY_MAIN = "QuestMain";
	public const string CATEGORY_SIDE = "QuestSide";
	public const string CATEGORY_TASK = "QuestTask";
	public const string CATEGORY_CAMPAIGN = "QuestCampaign";
	public const string CATEGORY_REPEAT = "QuestRepeat";
	
	public int QuestDuration;
	public int QuestLevel;
	public string QuestType;	//Combat, Economy, Mixed
	public string QuestCategory;	//Main, Side, Task
	
	public string QuestTitle;
	public string QuestDescription;
	
	public bool CanFail;
	public bool HideEverything;	//Locks down UI for cinematic sequences

	public string Difficulty;
	public string Location;
	public string Destination;
	public string Mission;
	public string Risk;

	public bool InjuryOverride;
	
	public RequirementSet QuestTasks;		//All the requirements for the quest itself
	public RequirementCollection Requirements;	//Things that must be met in order to offer this quest
	
	public QuestComponent() : base() {}
	
	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData) {
		Requirements = new RequirementCollection();
		if (componentData.ContainsKey("Requirements")) {
			Requirements.Initialize(componentData["Requirements"] as Dictionary<string, object>);
		}
		
		QuestTasks = new RequirementSet();
		if (componentData.ContainsKey("QuestTasks")) {
			Dictionary<string, object> questTasks = componentData["QuestTasks"] as Dictionary<string, object>;
			QuestTasks.Requirements = new Requirement[questTasks.Count];
			foreach (KeyValuePair<string, object> kvp in questTasks) {
				Requirement requirement = Requirement.Create(kvp.Value as Dictionary<string, object>);
				QuestTasks.Requirements[int.Parse(kvp.Key)] = requirement;
			}
		}

		if (componentData.ContainsKey("Injuries")) {
			InjuryOverride = true;
		}
		
		base.InitializeComponent(entityName, componentData);
	}

	/// <summary>
	/// The party size of a quest is the number of hero requirements that it has.
	/// </summary>
	public int PartySize
	{
		// Counts only requirements whose Type is exactly "HeroRequirement".
		get
		{
			int numHeroes = 0;
			foreach (Requirement r in QuestTasks.Requirements)
			{
				if (r.Type == "HeroRequirement")
				{
					numHeroes++;
				}
			}
			return numHeroes;
		}
	}
	
	/// <summary>
	/// Returns the multiplier the quest has for a given stat; currently always 1.
	/// </summary>
	/// <param name="targetStat">The stat to multiply. See StatisticsCompoenent for the list of available stats.</param>
	/// <param name="targetHero">Target hero, empty string for all</param>
	/// <param name="heroes">Temporary array used for quests that have not been initialized, instead use what UI is offering</param>
	public float GetQuestStatsModifier(string targetStat, string targetHero, string[] heroes)
	{
		float mod = 1f;

		return mod;
	}

	/// <summary>
	/// Returns the quest grants unchanged.
	/// </summary>
	public Dictionary<string, double> GetBuffedGrants( QuestData questData, Dictionary<string, double> grants )
	{
		return grants;
	}

	/// <summary>
	/// Returns the factors by which the quest grants are being buffed; currently always empty.
	/// </summary>
	public Dictionary<string, object> GetBuffFactors( QuestData questData )
	{
		Dictionary<string, object> factors = new Dictionary<string, object>();
		return factors;
	}

	/// <summary>
	/// Returns the multiplier to injuries; currently always 0.
	/// </summary>
	/// <param name="targetHero">Target hero, empty string for all</param>
	/// <param name="heroes">Temporary array used for quests that have not been initialized, instead use what UI is offering</param>
	public float GetQuestInjuryModifier(string targetHero, string[] heroes)
	{
		float mod = 0f;

		return mod;
	}

	/// <summary>
	/// Returns true if this is a story campaign quest.
	/// </summary>
	public bool IsCampaign
	{
		// The Mission template must exist and carry a MissionComponent; a non-empty SpecialFlag
		// marks a campaign.
		get
		{
			bool ret = false;
			
			if (!string.IsNullOrEmpty(Mission))
			{
				MissionComponent mission = ServiceLocator.EntityTemplates.getEntityTemplateByName(Mission, false).GetComponent<MissionComponent>();
				if (!string.IsNullOrEmpty(mission.SpecialFlag))
				{
					ret = true;
				}
			}
			
			return ret;
		}
	}

	/// <summary>
	/// Whole seconds: start 1000 plus duration 300 gives end 1300.
	/// </summary>
	public int GetEndTime(EntityPersistentData persistData) {
		return persistData.Quest.StartTime + QuestDuration;
	}

	/// <summary>
	/// Negative once the end time has passed; the fraction is truncated toward zero.
	/// </summary>
	public int GetTimeRemaining(EntityPersistentData persistData) {
		return (int)(GetEndTime(persistData) - ServiceLocator.time.projectedServerTimeInMilliseconds/1000d);
	}
}
