using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The per-instance statistics of a hero, unit or building (the server's "Statistics" block):
/// experience and evolution, the gear worn and its enchantment levels, trait levels, the
/// permanent stat bonuses, the hospital state and the name the player gave. Temporary copies
/// made for a scripted or PvP fight keep the combat config they were built from.
/// </summary>
public class StatisticsData : BaseComponentPersistentData
{
	public double XP;
	public double EvolveLevel = 1;
	public double EquipmentLevel;
	public string CustomName;
	public int HairType = 1;
	public List<string> CurrentEquipment;
	public int[] EnchantmentLevels;
	public Dictionary<string, int> Traits = new Dictionary<string, int>();

	public double StrengthBonus;
	public double AgilityBonus;
	public double IntellectBonus;
	public double PhysicalAttackBonus;
	public double ArmorBonus;
	public double MagicPowerBonus;
	public double MagicResistanceBonus;
	public double HitPointsBonus;
	public double LifeStealBonus;
	public double HealingPowerBonus;
	public double DodgeBonus;
	public double CriticalStrikeBonus;
	public double ArmorPenetrationBonus;
	public double SpellPenetrationBonus;

	public string InjurySeverity;
	public double InjuryTime;
	public double InjuryDuration;
	public double InjuryPriority;

	public double StorageTimestamp;

	/// <summary>
	/// When above 0, the evolution level stats are read at instead of EvolveLevel (a unit at the
	/// player's research level, a preview of the next level).
	/// </summary>
	public int EvolveLevelOverride;

	/// <summary>
	/// True for copies that exist only for a fight and are never saved.
	/// </summary>
	public bool isTemp;
	public CombatHeroElement heroConfig;
	public CombatUnitElement unitConfig;

	public StatisticsData()
	{
	}

	/// <summary>
	/// The hero level reached with the current XP.
	/// </summary>
	public int Level
	{
		get { return ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel((int)XP); }
	}

	/// <summary>
	/// The evolution level stats are read at: the override when set, the building's upgrade level
	/// (counted from 1) for buildings that level by upgrade, otherwise EvolveLevel.
	/// </summary>
	public int EffectiveEvolutionLevel
	{
		get
		{
			if (EvolveLevelOverride > 0)
			{
				return EvolveLevelOverride;
			}
			if (Data != null && Data.Upgrade != null && !string.IsNullOrEmpty(Data.EntityTemplateId))
			{
				GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(Data.EntityTemplateId, false);
				StatisticsComponent stats = template != null ? template.GetComponent<StatisticsComponent>() : null;
				if (stats != null && stats.LevelStrategy == StatisticsComponent.LEVEL_STRATEGY_UPGRADE)
				{
					return Data.Upgrade.UpgradeLevel + 1;
				}
			}
			return Mathf.Max(1, (int)EvolveLevel);
		}
	}

	public override void LoadPersistentData(Dictionary<string, object> componentData, EntityPersistentData bag)
	{
		base.LoadPersistentData(componentData, bag);

		if (componentData.ContainsKey("CurrentEquipment"))
		{
			CurrentEquipment = new List<string>();
			List<object> equipment = componentData["CurrentEquipment"] as List<object>;
			if (equipment != null)
			{
				foreach (object item in equipment)
				{
					CurrentEquipment.Add(item != null ? item.ToString() : string.Empty);
				}
			}
		}
		if (CurrentEquipment == null)
		{
			CurrentEquipment = new List<string>();
		}
		// Slots are positional (the enchantment of slot i belongs to the gear in slot i), so a
		// short list is padded with empty slots.
		while (CurrentEquipment.Count < StatisticsComponent.MAX_EQUIPMENT)
		{
			CurrentEquipment.Add(string.Empty);
		}

		if (EnchantmentLevels == null || EnchantmentLevels.Length < StatisticsComponent.MAX_EQUIPMENT)
		{
			int[] levels = new int[StatisticsComponent.MAX_EQUIPMENT];
			if (EnchantmentLevels != null)
			{
				Array.Copy(EnchantmentLevels, levels, EnchantmentLevels.Length);
			}
			EnchantmentLevels = levels;
		}

		Traits = new Dictionary<string, int>();
		Dictionary<string, object> traits = componentData.GetSubtree("Traits");
		if (traits != null)
		{
			foreach (KeyValuePair<string, object> pair in traits)
			{
				Traits[pair.Key] = Convert.ToInt32(pair.Value);
			}
		}
	}

	/// <summary>
	/// Takes off all gear: every slot becomes empty. Enchantment levels stay until they are
	/// refunded.
	/// </summary>
	public void ResetEquipment()
	{
		CurrentEquipment = new List<string>();
		for (int i = 0; i < StatisticsComponent.MAX_EQUIPMENT; i++)
		{
			CurrentEquipment.Add(string.Empty);
		}
	}

	/// <summary>
	/// Puts a copy taken from a combat config to rest: it is marked temporary and any injury it
	/// carried is cleared, so the stored hero fights at full strength and nothing of it is saved.
	/// </summary>
	public void Sleep()
	{
		isTemp = true;
		InjurySeverity = null;
		InjuryTime = 0;
		InjuryDuration = 0;
		InjuryPriority = 0;
	}

	/// <summary>
	/// Applies a combat config hero on top of this data: its stat bonuses, its configured hair
	/// type (-1 keeps the template's), and its trait levels (other traits keep theirs).
	/// </summary>
	public void SyncWithCombatConfig(CombatHeroElement hero, StatisticsComponent stats)
	{
		StrengthBonus = hero.StrengthBonus;
		AgilityBonus = hero.AgilityBonus;
		IntellectBonus = hero.IntellectBonus;
		PhysicalAttackBonus = hero.PhysicalAttackBonus;
		ArmorBonus = hero.ArmorBonus;
		MagicResistanceBonus = hero.MagicResistanceBonus;
		CriticalStrikeBonus = hero.CriticalStrikeBonus;
		MagicPowerBonus = hero.MagicPowerBonus;
		DodgeBonus = hero.DodgeBonus;
		ArmorPenetrationBonus = hero.ArmorPenetrationBonus;
		SpellPenetrationBonus = hero.SpellPenetrationBonus;
		LifeStealBonus = hero.LifeStealBonus;
		HealingPowerBonus = hero.HealingPowerBonus;
		HitPointsBonus = hero.HitPointsBonus;

		if (hero.HairType >= 0)
		{
			HairType = hero.HairType;
		}
		else if (stats != null)
		{
			HairType = stats.HairType;
		}

		if (hero.Traits != null)
		{
			foreach (CombatTraitElement trait in hero.Traits)
			{
				Traits[trait.Name] = trait.Level;
			}
		}
	}
}
