/*
 * Fills the info popup for an entity with PvP crafting storage. The stored slot count comes from
 * persisted data and the capacity from the template. It then tells the UI manager the popup is
 * ready.
 */
using UnityEngine;

public class BarracksInfoPopup : InfoPopup
{
    public UILabel UnlockLabel;
    public GameObject UnlockRoot;

    public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
    {
        base.Init(entityId, entityTemplate, persistentData);
        PvpCraftingComponent crafting = entityTemplate.GetComponent<PvpCraftingComponent>();
        currentValue = persistentData.PvpCrafting.NumSlotsStored;
        capacityValue = crafting.StorageSlots;
        // Only the capacity is shown, with thousands separators, so 1200 shows as "1,200". The
        // increment text is left empty.
        Capacity.text = JB.LocWithParams("max_attack_units", "Buildings", Hash.Create("number", capacityValue.ToString("N0"), "incrementText", string.Empty));
        ServiceLocator.UIManager.OnPopupReady(this);
    }
}
