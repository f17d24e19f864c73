/*
 * Shows a hospital's bed count in its info popup, read from the template's HospitalComponent, then
 * reports the popup as ready to the UI manager.
 */
using UnityEngine;

/// <summary>
/// Hospital info popup: the number of beds.
/// </summary>
public class HospitalInfoPopup : InfoPopup
{
	public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
	{
		base.Init(entityId, entityTemplate, persistentData);
		HospitalComponent hospital = entityTemplate.GetComponent<HospitalComponent>();
		currentValue = hospital.TotalBeds;
		capacityValue = hospital.TotalBeds;
		// "N0" formats a whole number with group separators, so 1200 beds reads "1,200" in English
		// cultures.
		Capacity.text = JB.LocWithParams("info_beds_unlocked", Hash.Create("beds", currentValue.ToString("N0")));
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
