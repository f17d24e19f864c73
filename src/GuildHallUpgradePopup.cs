/*
 * Fills the stronghold upgrade popup with the population cap and the coin and material protection
 * percentages, each before and after the upgrade. The population cap starts from the player's
 * PopulationMax counter and adds the current level's PopulationMax upgrade triggers. Protection
 * values come from the current and next-level templates. OnOpen points a spotlight arrow at the
 * upgrade button at level 1, and OnUpgrade records a milestone before upgrading.
 */
using System.Collections.Generic;

using UnityEngine;

public class GuildHallUpgradePopup : UpgradePopup
{
	public UILabel ArchonProtectedLabel;

	public UILabel GoldProtectedLabel;

	public UIProgressBar CurrentArchonBar;

	public UIProgressBar UpgradeArchonBar;

	public UIProgressBar CurrentCoinBar;

	public UIProgressBar UpgradeCoinBar;

	public override void Init(Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		base.Init(Costs, entityTemplate, persistentData, interaction);

		var upgradeComp = entityTemplate.GetComponent<UpgradeComponent>();
		var upgradedGhTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(upgradeComp.UpgradeEntityTemplateId);

		double currentValue = GameState.Player.GetCounterValue("PopulationMax");
		double upgradeValue = currentValue;
		double maxValue = currentValue;
		TriggerComponent triggerComp = entityTemplate.GetComponent<TriggerComponent>();
		TriggerData[] triggers = triggerComp.GetTriggersByKey("OnUpgradeComplete");
		// Every PopulationMax trigger adds its quantity and other keys are ignored, so a cap of 40
		// with a +10 trigger gives 50.
		foreach (TriggerData data in triggers)
		{
			if (data.ActionKey == "PopulationMax")
			{
				upgradeValue += data.ActionQuantity;
			}
		}

		bool foundMyLevel = false;
		var allLevels = entityTemplate.GetAllEntityTemplatesInSeries();
		foreach (var level in allLevels)
		{
			if (!foundMyLevel)
			{
				if (level.GetEntityTemplateId() == entityTemplate.GetEntityTemplateId())
				{
					foundMyLevel = true;
				}
				continue;
			}

			if (level.HasComponent<TriggerComponent>())
			{
				TriggerComponent otherTriggerComp = level.GetComponent<TriggerComponent>();
				TriggerData[] otherTriggers = otherTriggerComp.GetTriggersByKey("OnUpgradeComplete");
				foreach (TriggerData data in otherTriggers)
				{
					if (data.ActionKey == "PopulationMax")
					{
						maxValue += data.ActionQuantity;
					}
				}
			}
		}
		// The population bar's maximum is the next level's cap.
		maxValue = upgradeValue;

		this.SetProgressBar(this.CurrentCapacityBar, this.UpgradeCapacityBar, currentValue, upgradeValue, maxValue);
		this.SetUpgradeLabel(this.Capacity, JB.LocWithParams("info_pop_cap", Hash.Create("cap", currentValue.ToString("N0"))), currentValue, upgradeValue);

		var currentProtectionTrigger = entityTemplate.GetComponent<ResourceProtectionComponent>();
		var upgradeProtectionTrigger = upgradedGhTemplate.GetComponent<ResourceProtectionComponent>();

		var currentCoinProtected = currentProtectionTrigger.CoinProtected;
		var currentArchonProtected = currentProtectionTrigger.MaterialsProtected;
		// These values are scales from 0-1. Multiply by 100 for the purposes of localization and progress bars
		currentArchonProtected *= 100;
		currentCoinProtected *= 100;

		var upgradedCoinProtected = upgradeProtectionTrigger.CoinProtected;
		var upgradedArchonProtected = upgradeProtectionTrigger.MaterialsProtected;
		// These values are scales from 0-1. Multiply by 100 for the purposes of localization and progress bars
		upgradedArchonProtected *= 100;
		upgradedCoinProtected *= 100;

		// The bars get the percentages before the subtraction below, with the upgraded value as
		// the maximum.
		SetProgressBar(this.CurrentArchonBar, this.UpgradeArchonBar, currentArchonProtected, upgradedArchonProtected, upgradedArchonProtected);
		SetProgressBar(this.CurrentCoinBar, this.UpgradeCoinBar, currentCoinProtected, upgradedCoinProtected, upgradedCoinProtected);

		// From here the upgraded variables hold the gain, not the total: 20% rising to 35% leaves
		// 15 for the label's upgrade percentage.
		upgradedArchonProtected -= currentArchonProtected;
		upgradedCoinProtected -= currentCoinProtected;

		this.ArchonProtectedLabel.text = JB.LocWithParams("building_archon_protected_upgrade", "Buildings", Hash.Create("percentage", currentArchonProtected.ToString("N0"), "upgradePercentage", upgradedArchonProtected.ToString("N0")));
		this.GoldProtectedLabel.text = JB.LocWithParams("building_gold_protected_upgrade", "Buildings", Hash.Create("percentage", currentCoinProtected.ToString("N0"), "upgradePercentage", upgradedCoinProtected.ToString("N0")));

		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public override void OnOpen()
	{
		// This happens only at upgrade level 1 and only when nothing else is spotlighted. Setting
		// SpotlightedUI records the upgrade button as the current spotlight.
		if (this.UpData.UpgradeLevel == 1 && ServiceLocator.UIHookManager.SpotlightedUI == null)
		{
			UpgradeButton.AttachSpotlightArrow(1, true, 1, 0);
			ServiceLocator.UIHookManager.SpotlightedUI = UpgradeButton.gameObject;
		}
	}

	public override void OnUpgrade()
	{
		// The milestone is recorded on every press, before tryUpgrade runs.
		JB.Milestone("started_stronghold_upgrade");
		this.tryUpgrade();
	}

	protected string GetIconForTrigger(string key)
	{
		// Maps the three quarters counter keys to their icon prefab paths. Any other key gives
		// null.
		switch (key)
		{
			case "FighterQuartersMax":
				return "prefab:BuildingFighterQuarters01Icon";
			case "RogueQuartersMax":
				return "prefab:BuildingRogueQuarters01Icon";
			case "MagicianQuartersMax":
				return "prefab:BuildingMagicianQuarters01Icon";
		}

		return null;
	}
}
