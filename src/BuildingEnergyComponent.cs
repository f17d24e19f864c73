using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A building that fills with energy (forge materials) at Rate units a second up to Capacity.
/// The state kept is only the time it will be full (BuildingEnergyData.CompletionTime, server
/// seconds); the current value follows from it.
/// </summary>
public class BuildingEnergyComponent : BaseComponent
{
	public double Capacity;
	public double Rate;

	protected static double Now
	{
		get { return ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d; }
	}

	/// <summary>
	/// The exact (fractional) energy held now.
	/// </summary>
	protected double GetExactValue(EntityPersistentData data)
	{
		if (data == null || data.BuildingEnergy == null)
		{
			return Capacity;
		}
		double secondsToFull = data.BuildingEnergy.CompletionTime - Now;
		if (secondsToFull <= 0)
		{
			return Capacity;
		}
		double value = Capacity - secondsToFull * Rate;
		return value > 0 ? value : 0;
	}

	/// <summary>
	/// Whole units of energy held now.
	/// </summary>
	public double GetCurrentValue(EntityPersistentData data)
	{
		return Math.Floor(GetExactValue(data) + 1e-9);
	}

	/// <summary>
	/// Seconds until the next whole unit; 0 when full.
	/// </summary>
	public double GetTimeUntilNext(EntityPersistentData data)
	{
		double value = GetExactValue(data);
		if (value >= Capacity || Rate <= 0)
		{
			return 0;
		}
		double next = Math.Min(Capacity, Math.Floor(value + 1e-9) + 1);
		return (next - value) / Rate;
	}

	/// <summary>
	/// Adds (or, negative, takes) energy, kept within 0..Capacity, by moving the time it will be
	/// full.
	/// </summary>
	public void GrantEnergy(EntityPersistentData data, double amount)
	{
		if (data.BuildingEnergy == null)
		{
			data.BuildingEnergy = new BuildingEnergyData();
			data.BuildingEnergy.Init(this);
			data.BuildingEnergy.Data = data;
		}

		double value = GetExactValue(data) + amount;
		if (value > Capacity)
		{
			value = Capacity;
		}
		if (value < 0)
		{
			value = 0;
		}

		data.BuildingEnergy.CompletionTime = Rate > 0 ? Now + (Capacity - value) / Rate : Now;
	}
}
