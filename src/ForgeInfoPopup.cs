/*
 * Fills the forge info popup from the entity template: the hourly energy rate and capacity from
 * its BuildingEnergyComponent, and its ForgeComponent's job groups as one comma-joined line of
 * localized names, hiding the unlock row when there are none. It tells the UI manager the popup is
 * ready only once all labels are set.
 */
using UnityEngine;

/// <summary>
/// Forge info popup: energy rate per hour, energy capacity and the job groups it offers.
/// </summary>
public class ForgeInfoPopup : InfoPopup
{
	public UILabel RateLabel;
	public UILabel UnlockLabel;
	public GameObject UnlockRoot;

	public override void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
	{
		base.Init(entityId, entityTemplate, persistentData);

		// The template must carry a BuildingEnergyComponent, as energy is used unchecked.
		BuildingEnergyComponent energy = entityTemplate.GetComponent<BuildingEnergyComponent>();
		// Rate is per second; times 3600 gives per hour.
		currentValue = energy.Rate * 60.0 * 60.0;
		capacityValue = energy.Capacity;
		// N0 rounds and groups digits: a Rate of 0.5 gives 1800, shown as "1,800".
		RateLabel.text = JB.LocWithParams("forge_rate_label", Hash.Create("number", currentValue.ToString("N0"), "incrementText", string.Empty));
		Capacity.text = JB.LocWithParams("forge_capacity_label", Hash.Create("number", capacityValue.ToString("N0"), "incrementText", string.Empty));

		ForgeComponent forge = entityTemplate.GetComponent<ForgeComponent>();
		string jobsText = string.Empty;
		if (forge != null && forge.JobGroups != null)
		{
			for (int i = 0; i < forge.JobGroups.Count; i++)
			{
				// The separator goes only before the second and later names, so two groups give
				// "A, B".
				if (jobsText != string.Empty)
				{
					jobsText += ", ";
				}
				jobsText += JB.Loc(forge.JobGroups[i], "Jobs");
			}
		}

		if (jobsText == string.Empty)
		{
			UnlockRoot.SetActive(false);
		}
		else
		{
			UnlockRoot.SetActive(true);
			UnlockLabel.text = JB.LocWithParams("info_unlocks", Hash.Create("unlocks", jobsText));
		}

		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
