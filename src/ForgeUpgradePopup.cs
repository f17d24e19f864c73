/*
 * Fills the forge upgrade popup with two pairs of bars and labels, one for production rate per
 * hour and one for storage capacity, each with its gain at the next level. It also lists the job
 * groups the next level adds. All values come from the energy and forge components of the current
 * and next-level templates.
 */
using System;
using System.Linq;

using UnityEngine;

public class ForgeUpgradePopup : UpgradePopup
{
	public UIProgressBar CurrentRateBar;

	public UIProgressBar UpgradeRateBar;

	public UILabel UnlockLabel;

	public UILabel RateLabel;

	public GameObject UnlockRoot;

	public override void Init(System.Collections.Generic.Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		base.Init(Costs, entityTemplate, persistentData, interaction);

		var mine = entityTemplate.GetComponent<BuildingEnergyComponent>();
		var upgradeComp = entityTemplate.GetComponent<UpgradeComponent>();
		var upgradeBuildingTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(upgradeComp.UpgradeEntityTemplateId);
		var nextLevelMine = upgradeBuildingTemplate.GetComponent<BuildingEnergyComponent>();
		var lastMine = entityTemplate.GetAllEntityTemplatesInSeries().Last();
		var maxMine = lastMine.GetComponent<BuildingEnergyComponent>();

		// Rate is stored per second and shown per hour, so 0.5 per second becomes 1,800.
		var ratePerHour = 60.0 * 60.0;
		currentValue = mine.Rate * ratePerHour;
		upgradeValue = nextLevelMine.Rate * ratePerHour;
		// The rate bars scale to the next level's value rather than to a series maximum.
		maxValue = upgradeValue;

		var increment = string.Empty;
		var rateIncrease = upgradeValue - currentValue;
		if (rateIncrease > 0)
		{
			increment = " [22FF8E]+ " + rateIncrease.ToString("N0");
		}
		this.RateLabel.text = JB.LocWithParams("forge_rate_label", Hash.Create("number", currentValue.ToString("N0"), "incrementText", increment));

		this.SetProgressBar(this.CurrentRateBar, this.UpgradeRateBar, currentValue, upgradeValue, maxValue);

		double currentCapacity = mine.Capacity;
		double upgradeCapacity = nextLevelMine.Capacity;
		double maxCapacity = upgradeCapacity;

		increment = string.Empty;
		var capacityIncrease = upgradeCapacity - currentCapacity;
		if (capacityIncrease > 0)
		{
			increment = " [22FF8E]+ " + capacityIncrease.ToString("N0");
		}

		this.SetProgressBar(this.CurrentCapacityBar, this.UpgradeCapacityBar, currentCapacity, upgradeCapacity, maxCapacity);
		this.Capacity.text = JB.LocWithParams("forge_capacity_label", Hash.Create("number", currentCapacity.ToString("N0"), "incrementText", increment));

		ForgeComponent currentForgeComponent = entityTemplate.GetComponent<ForgeComponent>();
		ForgeComponent nextLevelForgeComponent = upgradeBuildingTemplate.GetComponent<ForgeComponent>();

		string unlocksText = string.Empty;

		// Unlocks are the next level's job groups that the current level lacks, localized and
		// comma-joined in order. With A and B now and A, B and C next, only C is listed.
		for (int i = 0; i < nextLevelForgeComponent.JobGroups.Count; i++)
		{
			if (!currentForgeComponent.JobGroups.Contains(nextLevelForgeComponent.JobGroups[i]))
			{
				if (unlocksText != string.Empty)
				{
					unlocksText += ", ";
				}
				unlocksText += JB.Loc(nextLevelForgeComponent.JobGroups[i], "Jobs");
			}
		}

		// With nothing new, the whole unlock block is hidden and the label is not written.
		if (unlocksText == string.Empty)
		{
			this.UnlockRoot.SetActive(false);
		}
		else
		{
			UnlockLabel.text = JB.LocWithParams("info_unlocks", Hash.Create("unlocks", unlocksText));
		}

		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
