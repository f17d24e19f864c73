using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A building that produces HarvestResource at HarvestRate units a second, piling up to
/// HarvestCapacity until the player collects it (no sooner than MinHarvestTime minutes after the
/// last collect). The state kept is the time of the last collect (HarvestData.LastHarvestTime,
/// server seconds).
/// </summary>
public class HarvestComponent : BaseComponent
{
	public string HarvestResource;
	public double HarvestRate;
	public int HarvestCapacity;
	public double MinHarvestTime;

	/// <summary>
	/// Units a second, with the active harvest buffs for the resource applied.
	/// </summary>
	public double GetCurrentHarvestRate(EntityPersistentData data)
	{
		return ServiceLocator.BuffManager.BuffHarvestValue(HarvestResource, (float)HarvestRate);
	}

	/// <summary>
	/// What is ready to collect now: rate times the seconds since the last collect, up to the
	/// capacity; wholeUnits drops the part of a unit still being made.
	/// </summary>
	public double GetCurrentHarvestValue(EntityPersistentData data, bool wholeUnits = true)
	{
		if (data == null || data.Harvest == null)
		{
			return 0;
		}

		double elapsed = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d - data.Harvest.LastHarvestTime;
		if (elapsed <= 0)
		{
			return 0;
		}

		double value = elapsed * GetCurrentHarvestRate(data);
		if (value > HarvestCapacity)
		{
			value = HarvestCapacity;
		}
		return wholeUnits ? Math.Floor(value) : value;
	}
}
