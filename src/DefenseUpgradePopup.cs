/*
 * Fills the defense upgrade popup with health and attack, each with its gain at the next level,
 * plus the next level's trait icon. Gatehouses also get troop and leader slot counts. Init creates
 * temporary entities for the current and next templates so their stats can be computed, reads base
 * values from them, and destroys both before signalling readiness. Gatehouse status decides which
 * rows are visible and whether slot counts are read at all.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class DefenseUpgradePopup : UpgradePopup
{
	public UILabel StructureLabel;
	public UILabel DamageLabel;
	public GameObject TraitIconContainer;
	public GameObject StructureRootContainerGO;
	public GameObject MaxTroopsGO;
	public GameObject MaxGeneralSlotsGO;

	public UILabel MaxTroopsLabel;
	public UILabel MaxGeneralLabel;

	public override void Init(Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		base.Init(Costs, entityTemplate, persistentData, interaction);

		var combatAIComp = entityTemplate.GetComponent<CombatAIComponent>();
		var upgradeComp = entityTemplate.GetComponent<UpgradeComponent>();
		var defComp = entityTemplate.GetComponent<CombatAIComponent>();

		var isGatehouse = false;
		// Gatehouses are recognised by their inherited base template name. Other defenses hide the
		// two slot rows and move the structure block into the general-slot row's position.
		if (entityTemplate.Inherits() == "e_building_gatehouse_base")
		{
			isGatehouse = true;
			MaxTroopsGO.SetActive(true);
			MaxGeneralSlotsGO.SetActive(true);
		}
		else
		{
			StructureRootContainerGO.transform.localPosition = MaxGeneralSlotsGO.transform.localPosition;
			MaxTroopsGO.SetActive(false);
			MaxGeneralSlotsGO.SetActive(false);
		}
		// All values default to 0, so anything not read stays 0 and produces no increment.
		int currentTroopCount = 0;
		int currentLeaderCount = 0;
		int currentAttack = 0;
		int currentHealth = 0;

		int upgradedTroopCount = 0;
		int upgradedLeaderCount = 0;
		int upgradedAttack = 0;
		int upgradedHealth = 0;

		GameObject upgradeableDefenseTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(upgradeComp.UpgradeEntityTemplateId);
		CombatAIComponent upgradedCombatAIComp = upgradeableDefenseTemplate.GetComponent<CombatAIComponent>();

		// A real entity is built and initialized because display stats are computed from the
		// instance's data.
		var currentDefenseEntity = ServiceLocator.EntityTemplates.createEntityByName(entityTemplate.GetEntityTemplateId(), false);
		currentDefenseEntity.GetData().Initialize(currentDefenseEntity);
		if (currentDefenseEntity.GetComponent<StatisticsComponent>() != null)
		{
			Dictionary<string, Dictionary<string, float>> stats = entityTemplate.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(currentDefenseEntity.GetData().Stats);
			// Attack is physical by default and switches to magic power when the primary attribute
			// is Intellect. Values are truncated to int, so 87.9 becomes 87.
			currentAttack = (int)stats["PhysicalAttack"]["base"];
			if (currentDefenseEntity.GetComponent<StatisticsComponent>().PrimaryAttribute == "Intellect")
			{
				currentAttack = (int)stats["MagicPower"]["base"];
			}
			currentHealth = (int)stats["MaxHitPoints"]["base"];
		}

		var upgradedDefenseEntity = ServiceLocator.EntityTemplates.createEntityByName(upgradeComp.UpgradeEntityTemplateId, false);
		upgradedDefenseEntity.GetData().Initialize(upgradedDefenseEntity);
		if (upgradedDefenseEntity.GetComponent<StatisticsComponent>() != null)
		{
			Dictionary<string, Dictionary<string, float>> upStats = upgradeableDefenseTemplate.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(upgradedDefenseEntity.GetData().Stats);
			upgradedAttack = (int)upStats["PhysicalAttack"]["base"];
			if (upgradedDefenseEntity.GetComponent<StatisticsComponent>().PrimaryAttribute == "Intellect")
			{
				upgradedAttack = (int)upStats["MagicPower"]["base"];
			}
			upgradedHealth = (int)upStats["MaxHitPoints"]["base"];
		}

		// These differences drive the increment text: health rising from 1,200 to 1,500 gives a
		// gain of 300.
		int dmgDiff = upgradedAttack - currentAttack;
		int hpDiff = upgradedHealth - currentHealth;

		// Slot counts come straight from each template's defensive component and are read only for
		// gatehouses. Elsewhere they stay 0.
		if (isGatehouse)
		{
			DefensiveComponent aiComp = entityTemplate.GetComponent<DefensiveComponent>();
			if (aiComp != null)
			{
				currentLeaderCount = aiComp.LeaderCount;
				currentTroopCount = aiComp.DefenderCount;
			}

			DefensiveComponent upAiComp = upgradeableDefenseTemplate.GetComponent<DefensiveComponent>();
			if (upAiComp != null)
			{
				upgradedLeaderCount = upAiComp.LeaderCount;
				upgradedTroopCount = upAiComp.DefenderCount;
			}
		}

		int troopDiff = upgradedTroopCount - currentTroopCount;
		int leaderDiff = upgradedLeaderCount - currentLeaderCount;

		string incrementText = string.Empty;
		// Each row adds increment text only for a positive gain. A zero or negative difference
		// shows the current value alone.
		if (hpDiff > 0)
		{
			incrementText = " [22FF8E]+ " + hpDiff.ToString("N0");
		}
		StructureLabel.text = JB.LocWithParams("building_hp", "Buildings", Hash.Create("number", currentHealth.ToString("N0"), "incrementText", incrementText));

		incrementText = string.Empty;
		if (dmgDiff > 0)
		{
			incrementText = " [22FF8E]+ " + dmgDiff.ToString("N0");
		}
		DamageLabel.text = JB.LocWithParams("attack_amount", "Buildings", Hash.Create("number", currentAttack.ToString("N0"), "incrementText", incrementText));

		incrementText = string.Empty;
		if (troopDiff > 0)
		{
			incrementText = " [22FF8E]+ " + troopDiff.ToString("N0");
		}
		MaxTroopsLabel.text = JB.LocWithParams("max_troop_slots", "Buildings", Hash.Create("number", currentTroopCount.ToString("N0"), "incrementText", incrementText));

		incrementText = string.Empty;
		if (leaderDiff > 0)
		{
			incrementText = " [22FF8E]+ " + leaderDiff.ToString("N0");
		}
		MaxGeneralLabel.text = JB.LocWithParams("max_general_slots", "Buildings", Hash.Create("number", currentLeaderCount.ToString("N0"), "incrementText", incrementText));

		// Only the first actionable trait of the next level is shown; an empty list shows no icon.
		string traitTemplateId = upgradedCombatAIComp.ActionableTraits.FirstOrDefault();
		var traitTemplate = traitTemplateId != null ? ServiceLocator.EntityTemplates.getEntityTemplateByName(traitTemplateId) : null;
		AssetComponent traitAssetComp = traitTemplate != null ? traitTemplate.GetComponent<AssetComponent>() : null;
		if (traitAssetComp != null)
		{
			// The icon loads asynchronously. The callback parents it under the trait container,
			// resets its position and scale, and sets a fixed 60 by 60 size at depth 10 after
			// MakePixelPerfect.
			ServiceLocator.ResourceCache.Create(traitAssetComp.Icon, CurrentContainer, delegate (GameObject go)
			{
				if (go != null)
				{
					this.TraitIconContainer.AddChild(go);
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;

					UIWidget widget = go.GetComponent<UIWidget>();
					widget.MakePixelPerfect();
					widget.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
					widget.width = 60;
					widget.height = 60;
					widget.depth = 10;
				}
			});
		}

		// The temporary entities serve only for reading stats and are destroyed once the labels
		// are set.
		Object.Destroy(currentDefenseEntity);
		Object.Destroy(upgradedDefenseEntity);

		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
