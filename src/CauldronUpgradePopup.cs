/*
 * Shows how the cauldron's maximum efficiency rate changes with the upgrade, scaled by 1000 for
 * display. Init lets the base popup set up and reads the rate from the current template, the
 * next-level template and the last template in the series. It then sets the capacity label and the
 * progress bar.
 */
using System.Linq;

using UnityEngine;

public class CauldronUpgradePopup : UpgradePopup
{
	public override void Init(System.Collections.Generic.Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		base.Init(Costs, entityTemplate, persistentData, interaction);

		var cauldron = entityTemplate.GetComponent<CauldronComponent>();
		var upgradeComp = entityTemplate.GetComponent<UpgradeComponent>();
		var upgradeBuildingTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(upgradeComp.UpgradeEntityTemplateId);
		var nextLevelCauldron = upgradeBuildingTemplate.GetComponent<CauldronComponent>();
		var lastCauldron = entityTemplate.GetAllEntityTemplatesInSeries().Last();
		var maxCauldron = lastCauldron.GetComponent<CauldronComponent>();

		// Rates are multiplied by 1000 before N0 formatting, so a rate of 0.25 shows as 250.
		currentValue = cauldron.GetMaxEfficiencyRate() * 1000.0;
		upgradeValue = nextLevelCauldron.GetMaxEfficiencyRate() * 1000.0;
		// The bar's maximum comes from the final level of the series, so the bars show progress
		// toward the top level.
		maxValue = maxCauldron.GetMaxEfficiencyRate() * 1000.0;

		this.SetUpgradeLabel(this.Capacity, JB.LocWithParams("info_efficiency_rate", Hash.Create("rate", currentValue.ToString("N0"))), currentValue, upgradeValue);
		this.SetProgressBar(this.CurrentCapacityBar, this.UpgradeCapacityBar, currentValue, upgradeValue, maxValue);

		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
