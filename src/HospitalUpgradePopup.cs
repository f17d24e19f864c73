/*
 * Shows the hospital's total beds now and after the upgrade. Beds are read from the current,
 * next-level and last templates in the series. The last level's count sets the bar's maximum, so
 * the bars show progress toward the fully upgraded hospital.
 */
using System.Linq;

using UnityEngine;

public class HospitalUpgradePopup : UpgradePopup
{
	public override void Init(System.Collections.Generic.Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		base.Init(Costs, entityTemplate, persistentData, interaction);
		var hospital = entityTemplate.GetComponent<HospitalComponent>();
		var upgradeComp = entityTemplate.GetComponent<UpgradeComponent>();
		var upgradeBuildingTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(upgradeComp.UpgradeEntityTemplateId);
		var nextHospital = upgradeBuildingTemplate.GetComponent<HospitalComponent>();
		var lastHospital = entityTemplate.GetAllEntityTemplatesInSeries().Last();
		var maxHospital = lastHospital.GetComponent<HospitalComponent>();

		currentValue = hospital.TotalBeds;
		upgradeValue = nextHospital.TotalBeds;
		maxValue = maxHospital.TotalBeds;

		this.SetUpgradeLabel(this.Capacity, JB.LocWithParams("info_beds_unlocked", Hash.Create("beds", currentValue.ToString("N0"))), currentValue, upgradeValue);
		this.SetProgressBar(this.CurrentCapacityBar, this.UpgradeCapacityBar, currentValue, upgradeValue, maxValue);

		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
