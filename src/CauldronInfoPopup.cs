/*
 * Shows an efficiency rate from the template's cauldron component, scaled by 1000, after the
 * shared info-popup setup.
 */
using UnityEngine;

public class CauldronInfoPopup : InfoPopup
{
    public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
    {
        base.Init(entityId, entityTemplate, persistentData);
        CauldronComponent cauldron = entityTemplate.GetComponent<CauldronComponent>();
        // Scaled before N0 formatting, so a rate of 0.012 is shown as "12".
        currentValue = cauldron.GetMaxEfficiencyRate() * 1000;
        Capacity.text = JB.LocWithParams("info_efficiency_rate", Hash.Create("rate", currentValue.ToString("N0")));
        ServiceLocator.UIManager.OnPopupReady(this);
    }
}
