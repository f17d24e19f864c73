using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A building that houses heroes: up to Capacity of them, only heroes whose labels include
/// Label (when set). The residents' entity ids are kept in StorageData.
/// </summary>
public class StorageComponent : BaseComponent
{
	public double Capacity;
	public string Label;

	/// <summary>
	/// Room is left, the building is not being upgraded, and the hero carries the label.
	/// </summary>
	public bool CanStore(EntityPersistentData persistData, GameObject heroTemplate)
	{
		if (persistData.Storage == null || persistData.Storage.Residents == null || persistData.Storage.Residents.Count >= Capacity)
		{
			return false;
		}

		if (persistData.Upgrade != null && persistData.Upgrade.IsUpgrading())
		{
			return false;
		}

		if (!string.IsNullOrEmpty(Label))
		{
			StatisticsComponent stats = heroTemplate != null ? heroTemplate.GetComponent<StatisticsComponent>() : null;
			if (stats == null || stats.Labels == null || !stats.Labels.Contains(Label))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Moves the hero from the source building in and tells the server.
	/// </summary>
	public void StoreHero(EntityPersistentData persistData, string sourceBuilding, string residentId)
	{
		if (!persistData.Storage.Residents.Contains(residentId))
		{
			persistData.Storage.Residents.Add(residentId);
		}

		StoreHeroTransaction transaction = new StoreHeroTransaction(persistData.EntityId, sourceBuilding, residentId);
		transaction.queue();
	}
}
