using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A research a lab can run: it takes DurationSeconds and improves the unit
/// RelatedEntityTemplateId. Its requirements hold the price ("Costs"), the rush price ("Rush")
/// and when it is closed ("Locked").
/// </summary>
public class ResearchComponent : BaseComponent
{
	public string RelatedEntityTemplateId;
	public int DurationSeconds;
	public RequirementCollection Requirements;

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		Requirements = ReadRequirements(componentData);

		base.InitializeComponent(entityName, componentData);
	}

	public RequirementSet Costs
	{
		get
		{
			RequirementSet costs = Requirements.GetRequirementSetByName("Costs");
			if (costs == null)
			{
				costs = new RequirementSet();
				costs.RequirementName = "Costs";
				costs.Requirements = new Requirement[0];
			}
			return costs;
		}
	}

	/// <summary>
	/// Closed while its "Locked" requirements are not met.
	/// </summary>
	public bool IsLocked
	{
		get { return Requirements.HasRequirements("Locked") && !Requirements.Check("Locked").Success; }
	}

	/// <summary>
	/// The level the related unit has reached (1 before any research), read from the player's
	/// "&lt;unit&gt;_level" counter as the crafting screens do.
	/// </summary>
	public int InferLevel()
	{
		string unit = !string.IsNullOrEmpty(RelatedEntityTemplateId) ? RelatedEntityTemplateId : GetEntityTemplateId();
		return (int)GameState.Player.GetCounterValue(unit + "_level") + 1;
	}

	/// <summary>
	/// Starts this research in the lab now and tells the server; the caller pays the costs.
	/// </summary>
	public void BeginResearch(EntityPersistentData building)
	{
		string researchId = GetEntityTemplateId();
		building.Research.ActiveResearch[researchId] = (int)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);

		StartResearchTransaction transaction = new StartResearchTransaction(building.EntityId, researchId);
		transaction.queue();
	}
}
