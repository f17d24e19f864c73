/*
 * After the shared setup, reads the template's current upgrade value through TriggerComponent. It
 * shows that value as the coin capacity and then reports the popup ready.
 */
using UnityEngine;

public class CoinVaultInfoPopup : InfoPopup
{
    public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
    {
        base.Init(entityId, entityTemplate, persistentData);
        currentValue = TriggerComponent.GetCurrentUpgradeValueWithGameObject(entityTemplate);
        Capacity.text = JB.LocWithParams("upgrade_capacity_label", Hash.Create("resourceName", JB.Loc("e_resource_coin", "Resources"), "resourceCapacityNumber", currentValue.ToString("N0")));
        ServiceLocator.UIManager.OnPopupReady(this);
    }
}
