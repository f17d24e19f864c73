/*
 * Shows the food storage capacity before and after the upgrade, worked out as for the coin vault
 * but with the food resource name. The upgraded value adds the first OnUpgradeComplete trigger's
 * quantity to the current one, so 8,000 plus 4,000 gives 12,000.
 */
using System.Collections.Generic;

using UnityEngine;

public class FoodVaultUpgradePopup : UpgradePopup
{
	public override void Init(Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		base.Init(Costs, entityTemplate, persistentData, interaction);
		TriggerComponent trigComp = entityTemplate.GetComponent<TriggerComponent>();

		currentValue = trigComp.GetCurrentUpgradeValue();
		// Requires at least one OnUpgradeComplete trigger, and only the first one counts.
		upgradeValue = currentValue + trigComp.GetTriggersByKey("OnUpgradeComplete")[0].ActionQuantity;
		maxValue = upgradeValue;
		this.SetUpgradeLabel(this.Capacity, JB.LocWithParams("upgrade_capacity_label", Hash.Create("resourceName", JB.Loc("e_resource_food", "Resources"), "resourceCapacityNumber", currentValue.ToString("N0"))), currentValue, upgradeValue);
		this.SetProgressBar(this.CurrentCapacityBar, this.UpgradeCapacityBar, currentValue, upgradeValue, maxValue);

		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
