using UnityEngine;

/// <summary>
/// Warehouse info popup: the upgrade materials it stores at its level.
/// </summary>
public class WarehouseInfoPopup : InfoPopup
{
	public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
	{
		base.Init(entityId, entityTemplate, persistentData);
		currentValue = TriggerComponent.GetCurrentUpgradeValueWithGameObject(entityTemplate);
		Capacity.text = JB.LocWithParams("upgrade_capacity_label", Hash.Create("resourceName", JB.Loc("e_resource_upgradematerials", "Resources"), "resourceCapacityNumber", currentValue.ToString("N0")));
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
