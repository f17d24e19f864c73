using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A resource (currency, item, counter): where it is kept (Storage: "wallet", "inventory",
/// "leaderboard"), its starting value and bounds (fixed, or another resource's value), its
/// regeneration (Regen, the base/min/max seconds a point, a resource that shortens it, a cap and
/// a daily limit), its price in premium currency (with a cheaper rate for the first
/// InitialPricingCount purchases), how it is exchanged and refilled, and its texts.
/// </summary>
public class ResourceComponent : BaseComponent
{
	public string Storage = "wallet";
	public int InitialValue;
	public int MaxQuantity = int.MaxValue;
	public int MinQuantity;
	public string MaxQuantityResource;
	public string MinQuantityResource;
	public bool Premium;

	public bool Regen;
	public int RegenDurationSecondsBase;
	public int RegenDurationSecondsMin;
	public int RegenDurationSecondsMax = int.MaxValue;
	public int RegenUpTo = -1;
	public bool LimitedRegen;
	public int MaxRegenPerDay;

	public bool TabledConversionRate;
	public double PremiumConversionRate;
	public double InitialPremiumConversionRate;
	public int InitialPricingCount;
	public int MaxConversionsPerDay;

	public string RefillResource;
	public double RefillAmount = 1;

	public bool NotStackableInInbox;
	public string Title;
	public string AmountSingular;
	public string AmountPlural;

	[SerializeField]
	protected string regenDurationEntityTemplateId;

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);
		regenDurationEntityTemplateId = componentData.SafeGetString("RegenDurationEntityTemplate", null);
	}

	/// <summary>
	/// The resource whose value takes seconds off each regeneration point, or null.
	/// </summary>
	public GameObject RegenDurationEntityTemplate
	{
		get
		{
			if (string.IsNullOrEmpty(regenDurationEntityTemplateId))
			{
				return null;
			}
			return ServiceLocator.EntityTemplates.getEntityTemplateByName(regenDurationEntityTemplateId, false);
		}
	}

	public double getInitialValue()
	{
		return InitialValue;
	}

	/// <summary>
	/// True while the player still buys this at the initial (first purchases) rate.
	/// </summary>
	public bool hasRelevantInitialPricing
	{
		get
		{
			if (InitialPricingCount <= 0)
			{
				return false;
			}
			return GameState.Player.GetCounterValue(GetEntityTemplateId() + "_purchased_discount") < InitialPricingCount;
		}
	}

	/// <summary>
	/// Premium currency a unit of this resource costs.
	/// </summary>
	public double getPremiumConversionRate()
	{
		return hasRelevantInitialPricing ? InitialPremiumConversionRate : PremiumConversionRate;
	}

	/// <summary>
	/// Whether the player may still exchange currency for this today (a MaxConversionsPerDay of 0
	/// sets no limit).
	/// </summary>
	public bool HasConversionsAvailable
	{
		get
		{
			if (MaxConversionsPerDay <= 0)
			{
				return true;
			}
			return GameState.Player.GetDailyCounterValue(GetEntityTemplateId() + "_conversions", 0) < MaxConversionsPerDay;
		}
	}

	/// <summary>
	/// A refill item tops up another resource (RefillResource).
	/// </summary>
	public bool IsRefill
	{
		get { return !string.IsNullOrEmpty(RefillResource); }
	}

	public string GetRefillResource()
	{
		return RefillResource;
	}

	/// <summary>
	/// What one refill grants: RefillAmount (a fraction) of the refilled resource's maximum,
	/// rounded down, as RefillResourceGrant does.
	/// </summary>
	public int GetRefillAmount()
	{
		if (!IsRefill)
		{
			return 0;
		}
		double max = GameState.Player.GetMaxValue(RefillResource);
		return (int)System.Math.Floor(max * RefillAmount);
	}
}
