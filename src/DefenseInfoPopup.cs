/*
 * Builds the info popup for a defense building. The gatehouse-only rows are shown or hidden by the
 * template's parent. Health and attack come from stats worked out on a throwaway entity of the
 * template. Gatehouses also show troop and leader slots from their DefensiveComponent. The popup
 * reports ready only after every label is set.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Defense (gatehouse and towers) info popup: structure health and attack of the current level,
/// and for gatehouses the troop and leader slots.
/// </summary>
public class DefenseInfoPopup : InfoPopup
{
	public UILabel StructureLabel;
	public UILabel DamageLabel;
	public UILabel MaxTroopsLabel;
	public UILabel MaxGeneralLabel;
	public GameObject MaxTroopsGO;
	public GameObject MaxGeneralSlotsGO;

	public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
	{
		base.Init(entityId, entityTemplate, persistentData);

		bool isGatehouse = entityTemplate.Inherits() == "e_building_gatehouse_base";
		MaxTroopsGO.SetActive(isGatehouse);
		MaxGeneralSlotsGO.SetActive(isGatehouse);

		// Both stay 0 when the entity has no StatisticsComponent, and the labels then show 0.
		int attack = 0;
		int health = 0;

		// A temporary entity gives the stats of the level as initialised data; it is destroyed
		// once read.
		GameObject defenseEntity = ServiceLocator.EntityTemplates.createEntityByName(entityTemplate.GetEntityTemplateId(), false);
		defenseEntity.GetData().Initialize(defenseEntity);
		StatisticsComponent stats = defenseEntity.GetComponent<StatisticsComponent>();
		if (stats != null)
		{
			Dictionary<string, Dictionary<string, float>> display = entityTemplate.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(defenseEntity.GetData().Stats);
			attack = (int)display["PhysicalAttack"]["base"];
			// Intellect-based defenses show magic power in place of physical attack, but
			// PhysicalAttack is still read first, so both keys must be in the display table.
			if (stats.PrimaryAttribute == "Intellect")
			{
				attack = (int)display["MagicPower"]["base"];
			}
			health = (int)display["MaxHitPoints"]["base"];
		}
		Object.Destroy(defenseEntity);

		// Health feeds the base popup's current value; for gatehouses the capacity value becomes
		// the defender count below.
		currentValue = health;
		StructureLabel.text = JB.LocWithParams("building_hp", "Buildings", Hash.Create("number", health.ToString("N0"), "incrementText", string.Empty));
		DamageLabel.text = JB.LocWithParams("attack_amount", "Buildings", Hash.Create("number", attack.ToString("N0"), "incrementText", string.Empty));

		if (isGatehouse)
		{
			DefensiveComponent defensive = entityTemplate.GetComponent<DefensiveComponent>();
			// A gatehouse template without a DefensiveComponent shows 0 troop and 0 leader slots.
			int troops = defensive != null ? defensive.DefenderCount : 0;
			int leaders = defensive != null ? defensive.LeaderCount : 0;
			capacityValue = troops;
			MaxTroopsLabel.text = JB.LocWithParams("max_troop_slots", "Buildings", Hash.Create("number", troops.ToString("N0"), "incrementText", string.Empty));
			MaxGeneralLabel.text = JB.LocWithParams("max_general_slots", "Buildings", Hash.Create("number", leaders.ToString("N0"), "incrementText", string.Empty));
		}

		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
