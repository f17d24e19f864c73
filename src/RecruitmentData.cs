/*
 * Holds the saved state of one recruitment: the two hero ids in use, the previous pair, the start
 * time, an optional duration override and the resulting hero's data. Init clears a finished run
 * while remembering its heroes.
 */
using UnityEngine;
using System.Collections.Generic;

public class RecruitmentData : BaseComponentPersistentData {
	
	public string Hero0;	//Instance Ids of plugp heroes used in recruitment
	public string Hero1;
	public string LastHero0;
	public string LastHero1;
	public double RecruitmentStartTime;
	public int DurationOverride = -1;
	
	public EntityPersistentData HeroResult;	//The finished, fully formed hero

	public RecruitmentData() : base() {
	}
	
	public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag) {
		Hero0 = componentData.SafeGetString("Hero0", null);
		
		Hero1 = componentData.SafeGetString("Hero1", null);

		LastHero0 = componentData.SafeGetString("LastHero0", null);

		LastHero1 = componentData.SafeGetString("LastHero1", null);

		RecruitmentStartTime = componentData.SafeGetDouble("RecruitmentStartTime", -1);

		DurationOverride = componentData.SafeGetInt("DurationOverride", -1);
		
		// HeroResult is read without a presence check. Its id comes from InstanceId and its
		// template from Name.
		Dictionary<string, object> heroResult = componentData.GetSubtree("HeroResult");
		string entityId = heroResult["InstanceId"].ToString();
		EntityPersistentData newItem = new EntityPersistentData();
		newItem.Load(heroResult["PersistentData"] as Dictionary<string, object>);
		newItem.EntityId = entityId;
		newItem.EntityTemplateId = heroResult["Name"].ToString();
		HeroResult = newItem;
		
		Data = bag;
	}

	/// <summary>
	/// With a start of 1, the end time is only 1 plus the duration, far below the current server
	/// time in seconds, so the remaining time goes negative.
	/// </summary>
	public void RushRecruitment() {
		RecruitmentStartTime = 1;
	}

	/// <summary>
	/// Clearing HeroResult makes HasRecruit false. The hero ids become empty strings, whereas a
	/// load with missing keys leaves them null.
	/// </summary>
	public void Init() {
		LastHero0 = Hero0;
		LastHero1 = Hero1;
		Hero0 = string.Empty;
		Hero1 = string.Empty;
		RecruitmentStartTime = 0;
		HeroResult = null;
		DurationOverride = -1;
	}

	public string GetRecruiterClassNamesAsString()
	{
		// Both hero ids must be keys in the player's hero map.
		string recruiter0Class = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.Heroes[Hero0].EntityTemplateId).GetComponent<StatisticsComponent>().Class;
		string recruiter1Class = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.Heroes[Hero1].EntityTemplateId).GetComponent<StatisticsComponent>().Class;
		return recruiter0Class + "," + recruiter1Class;
	}

	public bool HasRecruit()
	{
		return HeroResult != null && !string.IsNullOrEmpty(HeroResult.EntityTemplateId);
	}
}
