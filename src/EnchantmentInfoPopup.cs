/*
 * Shows the enchanting building's highest allowed enchantment level in the Capacity label, with an
 * empty increase, then reports the popup ready.
 */
using UnityEngine;

/// <summary>
/// Enchantment building info popup: the highest enchantment level it allows.
/// </summary>
public class EnchantmentInfoPopup : InfoPopup
{
	public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
	{
		base.Init(entityId, entityTemplate, persistentData);
		EnchantmentComponent enchantment = entityTemplate.GetComponent<EnchantmentComponent>();
		// The template must carry an EnchantmentComponent.
		capacityValue = enchantment.EnchantmentLevelCapacity;
		Capacity.text = JB.LocWithParams("e_building_enchantment_capacity_upgrade", "Buildings", Hash.Create("capacity", capacityValue.ToString("N0"), "increase", string.Empty));
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
