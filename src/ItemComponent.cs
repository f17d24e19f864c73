using System.Collections.Generic;

/// <summary>
/// A piece of gear: the stats it adds to the hero wearing it, its requirements ("Equip",
/// "Recipe" for crafting) and the enchantment material it takes.
/// </summary>
public class ItemComponent : BaseComponent
{
	public float Strength;
	public float Agility;
	public float Intellect;
	public float PhysicalAttack;
	public float Armor;
	public float MagicPower;
	public float MagicResistance;
	public float MaxHitPoints;
	public float LifeSteal;
	public float HealingPower;
	public float Dodge;
	public float CriticalStrike;
	public float ArmorPenetration;
	public float SpellPenetration;

	public RequirementCollection Requirements;
	public EnchantmentMaterialData EnchantmentMaterial;

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		Requirements = ReadRequirements(componentData);

		Dictionary<string, object> material = componentData.GetSubtree("EnchantmentMaterial");
		EnchantmentMaterial = material != null ? EnchantmentMaterialData.Load(material) : null;

		base.InitializeComponent(entityName, componentData);
	}

	/// <summary>
	/// The stats the item raises, by stat name, with their amounts.
	/// </summary>
	public Dictionary<string, double> GetItemBoosts()
	{
		Dictionary<string, double> boosts = new Dictionary<string, double>();
		AddBoost(boosts, StatisticsComponent.STAT_STRENGTH, Strength);
		AddBoost(boosts, StatisticsComponent.STAT_AGILITY, Agility);
		AddBoost(boosts, StatisticsComponent.STAT_INTELLECT, Intellect);
		AddBoost(boosts, StatisticsComponent.STAT_PHYSICAL_ATTACK, PhysicalAttack);
		AddBoost(boosts, StatisticsComponent.STAT_ARMOR, Armor);
		AddBoost(boosts, StatisticsComponent.STAT_MAGIC_POWER, MagicPower);
		AddBoost(boosts, StatisticsComponent.STAT_MAGIC_RESIST, MagicResistance);
		AddBoost(boosts, StatisticsComponent.STAT_MAXHP, MaxHitPoints);
		AddBoost(boosts, StatisticsComponent.STAT_LIFE_STEAL, LifeSteal);
		AddBoost(boosts, StatisticsComponent.STAT_HEALING_POWER, HealingPower);
		AddBoost(boosts, StatisticsComponent.STAT_DODGE, Dodge);
		AddBoost(boosts, StatisticsComponent.STAT_CRITICAL_STRIKE, CriticalStrike);
		AddBoost(boosts, StatisticsComponent.STAT_ARMOR_PENETRATION, ArmorPenetration);
		AddBoost(boosts, StatisticsComponent.STAT_SPELL_PENETRATION, SpellPenetration);
		return boosts;
	}

	protected static void AddBoost(Dictionary<string, double> boosts, string stat, float amount)
	{
		if (amount != 0)
		{
			boosts[stat] = amount;
		}
	}

	/// <summary>
	/// The amount of enchantment material the item takes, or -1 when it cannot be enchanted.
	/// </summary>
	public int GetEnchantmentMaterialAmount()
	{
		if (EnchantmentMaterial == null || string.IsNullOrEmpty(EnchantmentMaterial.Rarity))
		{
			return -1;
		}
		return EnchantmentMaterial.Amount;
	}

	/// <summary>
	/// An item with a recipe can be crafted.
	/// </summary>
	public bool IsCraftable()
	{
		return Requirements.HasNonEmptyRequirements("Recipe");
	}

	/// <summary>
	/// Craftable and the player meets the recipe now.
	/// </summary>
	public bool CanCraftCurrently()
	{
		return IsCraftable() && Requirements.Check("Recipe").Success;
	}
}
