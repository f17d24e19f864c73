/*
 * Defines a UI hook record loaded from config, the upgrade configuration on entity templates, and
 * the saved per-building upgrade state. UpgradeComponent reads requirements and unlocks from
 * component data, and refunds half the upgrade's coin and material cost on cancel. UpgradeData
 * tracks the level and a completion time in seconds, checked against projected server time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class UIHookElement
{
	public string HookType;
	public string HookTarget;
	public string HookSkipType;
	public string HookSkipTarget;
	public double HookDelay;
	public int HookNumClicks;
	public int HookYOffset;
	public int HookArrowOrientation;

	/// <summary>
	/// Copies each public property and field whose name appears in elementData, provided the value
	/// passes Util.isPrimitive. Keys with no matching member are ignored, and members with no key
	/// keep their values.
	/// </summary>
	public void Initialize(Dictionary<string, object> elementData)
	{
		foreach (System.Reflection.PropertyInfo prop in this.GetType().GetProperties())
		{
			if (prop.CanWrite && elementData.ContainsKey(prop.Name) && Util.isPrimitive(elementData[prop.Name]))
			{
				prop.SetValue(this, elementData[prop.Name], null);
			}
		}

		foreach (System.Reflection.FieldInfo field in this.GetType().GetFields())
		{
			if (elementData.ContainsKey(field.Name) && Util.isPrimitive(elementData[field.Name]))
			{
				field.SetValue(this, elementData[field.Name]);
			}
		}
	}
}

public class UpgradeComponent : BaseComponent
{
	public string UpgradeEntityTemplateId;
	public string UpgradeResource;
	public int UpgradeCost;
	public bool IgnoreUpgradeSkipFence = false;
	public double UpgradeTime = 0;
	public bool AutoUpgrade = false;
	public bool Cancellable = false;

	public List<Unlockable> Unlocks;

	public RequirementCollection UpgradeRequirements;

    public UpgradeComponent()
	{

	}

	/// <summary>
	/// Creates fresh UpgradeRequirements and Unlocks before base initialization, so both are
	/// non-null even when their keys are absent. Cancellable becomes true only when the data has no
	/// Cancellable key.
	/// </summary>
	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		UpgradeRequirements = new RequirementCollection();
		if (componentData.ContainsKey("UpgradeRequirements")) { UpgradeRequirements.Initialize(componentData["UpgradeRequirements"] as Dictionary<string, object>); }

		// Unlocks
		Unlocks = new List<Unlockable>();
		if (componentData.ContainsKey("Unlocks"))
		{
			List<object> unlocks = componentData["Unlocks"] as List<object>;
			foreach(object thing in unlocks)
			{
				Unlocks.Add(Unlockable.loadFromConfig(thing as Dictionary<string, object>));
			}
		}

		if (!componentData.ContainsKey("Cancellable")) { Cancellable = true; }

		base.InitializeComponent(entityName, componentData);
	}

	public void CancelUpgrade(UpgradeData data)
	{
		Dictionary<string, int> consumeAmounts = UpgradeRequirements.GetConsumeAmounts("Upgrade", null);
		int coinRefund = 0;
		int mtlRefund = 0;
		if (consumeAmounts.ContainsKey("e_resource_coin"))
		{
			// Each refund is half the consumed amount, rounded down: a 25-coin upgrade returns 12.
			coinRefund = (int)Mathf.Floor((float)consumeAmounts["e_resource_coin"] / 2.0f);
		}
		if (consumeAmounts.ContainsKey("e_resource_upgradematerials"))
		{
			mtlRefund = (int)Mathf.Floor((float)consumeAmounts["e_resource_upgradematerials"] / 2.0f);
		}

		data.UpgradeCompleteTime = 0;
		GameState.Player.GrantResource("e_resource_coin", coinRefund);
		GameState.Player.GrantResource("e_resource_upgradematerials", mtlRefund);

		ServiceLocator.EventManager.Track("e_resource_coin", coinRefund, "UpgradeRefund");
		ServiceLocator.EventManager.Track("e_resource_upgradematerials", mtlRefund, "UpgradeRefund");
	}
}

public class UpgradeData : BaseComponentPersistentData
{
	public int UpgradeLevel = 0;
	public double UpgradeCompleteTime = 0;

	public UpgradeData() : base()
	{

	}

	public bool IsUpgrading()
	{
		// Server time is in milliseconds and UpgradeCompleteTime is in seconds, hence the division
		// by 1000.
		return (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d) < UpgradeCompleteTime;
	}

	public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
	{
		UpgradeLevel = componentData.SafeGetInt("UpgradeLevel", 0);
		UpgradeCompleteTime = componentData.SafeGetDouble("UpgradeCompleteTime", 0);
        this.Data = bag;
	}
}
