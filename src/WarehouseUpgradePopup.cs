/*
 * Warehouse upgrade popup that shows upgrade-material storage capacity. The current value comes
 * from the TriggerComponent, and the upgrade adds the quantity of the first OnUpgradeComplete
 * trigger.
 */
using UnityEngine;
using System.Collections.Generic;

public class WarehouseUpgradePopup : UpgradePopup
{
	public override void Init(Dictionary<string, int> Costs, GameObject entityTemplate, UpgradeData persistentData, UpgradeInteraction interaction)
	{
		base.Init(Costs, entityTemplate, persistentData, interaction);
		
		TriggerComponent trigger = entityTemplate.GetComponent<TriggerComponent>();
		
		currentValue = trigger.GetCurrentUpgradeValue();
		// The indexing requires at least one OnUpgradeComplete trigger; 1,000 plus an
		// ActionQuantity of 500 gives 1,500.
		upgradeValue = currentValue + trigger.GetTriggersByKey ("OnUpgradeComplete")[0].ActionQuantity;
		// The maximum equals the upgraded value, so the upgrade bar is full and the current bar
		// shows 1,000 of 1,500 as about 0.667.
		maxValue = upgradeValue;

		SetUpgradeLabel(Capacity, JB.LocWithParams("upgrade_capacity_label", Hash.Create(new object[,] {
			{"resourceName", JB.Loc("e_resource_upgradematerials", "Resources")},
			{"resourceCapacityNumber", currentValue.ToString("N0")}
			})), currentValue, upgradeValue);
		SetProgressBar(CurrentCapacityBar, UpgradeCapacityBar, currentValue, upgradeValue, maxValue);
		
		// notify that I'm available to be shown.
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
