using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A hospital: how many beds it has and what rushing a heal costs ("HealRequirements"). Which
/// hero lies in which bed, and since when (server seconds), is kept in HospitalData.
/// </summary>
public class HospitalComponent : BaseComponent
{
	public int TotalBeds;
	public RequirementCollection HealRequirements;

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		HealRequirements = ReadRequirements(componentData, "HealRequirements");

		base.InitializeComponent(entityName, componentData);
	}

	public bool HasHero(EntityPersistentData hospital, string heroEntityId)
	{
		return hospital != null && hospital.Hospital != null && hospital.Hospital.HospitalBeds != null
			&& heroEntityId != null && hospital.Hospital.HospitalBeds.ContainsKey(heroEntityId);
	}

	/// <summary>
	/// Whole seconds until the hero in this hospital is healed: the injury's duration less the
	/// time in bed; 0 when healed or not here.
	/// </summary>
	public int GetTimeRemaining(EntityPersistentData hospital, EntityPersistentData hero)
	{
		if (hero == null || !HasHero(hospital, hero.EntityId))
		{
			return 0;
		}
		double inBed = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d - hospital.Hospital.HospitalBeds[hero.EntityId];
		double remaining = hero.Stats.InjuryDuration - inBed;
		return remaining > 0 ? (int)Math.Ceiling(remaining) : 0;
	}
}
