/*
 * Times a two-hero recruitment whose progress lives in the entity's Recruitment data. The end time
 * comes either from an override or from the result hero's template recruitment time.
 */
using UnityEngine;
using System.Collections.Generic;

public class RecruitmentComponent : BaseComponent {
	
	public RequirementCollection RecruitRequirements;
	
	public RecruitmentComponent() : base() {
	}
	
	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData) {
		RecruitRequirements = new RequirementCollection();
		if (componentData.ContainsKey("RecruitRequirements")) {
			RecruitRequirements.Initialize(componentData["RecruitRequirements"] as Dictionary<string, object>);
		}

		base.InitializeComponent(entityName, componentData);
	}

	/// <summary>
	/// Expects at least two hero ids, and stores the start in server seconds.
	/// </summary>
	public void StartRecruiting(EntityPersistentData persistData, string[] heroes) {
		persistData.Recruitment.Hero0 = heroes[0];
		persistData.Recruitment.Hero1 = heroes[1];
		persistData.Recruitment.RecruitmentStartTime = ServiceLocator.time.projectedServerTimeInMilliseconds/1000d;
	}

	public bool HasHero(EntityPersistentData persistData, string heroId) {
		return persistData.Recruitment.Hero0 == heroId || persistData.Recruitment.Hero1 == heroId;
	}

	/// <summary>
	/// A positive DurationOverride wins: a start of 1000 with an override of 60 ends at 1060.
	/// Otherwise the result hero's RecruitmentTime is added to the start.
	/// </summary>
	public int GetEndTime(EntityPersistentData persistData) {
		if (persistData.Recruitment.DurationOverride > 0)
		{
			return (int)persistData.Recruitment.RecruitmentStartTime + persistData.Recruitment.DurationOverride;
		}

		GameObject creature = ServiceLocator.EntityTemplates.getEntityTemplateByName(persistData.Recruitment.HeroResult.EntityTemplateId);

		return (int)persistData.Recruitment.RecruitmentStartTime + creature.GetComponent<StatisticsComponent>().RecruitmentTime;
	}

	public int GetTimeRemaining(EntityPersistentData persistData) {
		return (int)(GetEndTime(persistData) - ServiceLocator.time.projectedServerTimeInMilliseconds/1000d);
	}
}
