/*
 * Runs only the shared info-popup setup, then tells the UI manager the popup is ready.
 */
using UnityEngine;

public class BlackMarketInfoPopup : InfoPopup
{
    public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
    {
        base.Init(entityId, entityTemplate, persistentData);

        ServiceLocator.UIManager.OnPopupReady(this);
    }
}
