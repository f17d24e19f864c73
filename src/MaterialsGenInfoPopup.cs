using UnityEngine;

/// <summary>
/// Resource generator (mine, farm) info popup: production per hour and storage capacity.
/// </summary>
public class MaterialsGenInfoPopup : InfoPopup
{
	public UILabel RateLabel;

	public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
	{
		base.Init(entityId, entityTemplate, persistentData);
		HarvestComponent harvest = entityTemplate.GetComponent<HarvestComponent>();

		// The rate includes the active buffs of this building; per second, shown per hour.
		currentValue = harvest.GetCurrentHarvestRate(persistentData) * 60.0 * 60.0;
		capacityValue = harvest.HarvestCapacity;

		RateLabel.text = JB.LocWithParams("rate_per_hour", Hash.Create("resourceName", JB.Loc(harvest.HarvestResource, "Resources"), "rate", currentValue.ToString("N0")));
		Capacity.text = JB.LocWithParams("upgrade_capacity_label", Hash.Create("resourceName", JB.Loc("{0}_title".Fmt(entityTemplate.GetEntityTemplateId()), "Buildings"), "resourceCapacityNumber", capacityValue.ToString("N0")));
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
