/*
 * Builds a combat definition from a loosely typed dictionary. InitializeComponent sets default
 * flags, then fills requirements, loot, and the hero and unit lists for both sides, and only then
 * calls the base initializer with the same data. ProcessHeroes and ProcessUnits work the same way:
 * each reads a list of dictionaries under a key and turns every entry into a plain serializable
 * element, filling in defaults for optional fields. GetRequiredResource and
 * GetRequiredResourceAmount both scan the "Start" consume amounts for the first positive entry,
 * and fall back to food and FoodRequired when there is none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CombatComponent : BaseComponent
{
   
    public string Title;
    public string Board;

    public string AdditiveColor;
    public string AlphaColor;

    public bool AllowOffenseTraits;
    public bool AllowDefenseTraits;
    public bool AllowOffenseAbilities;
    public bool AllowDefenseAbilities;
    public bool AllowInjuries;
    public bool ShowHud;
    public bool ShowAbilities;

    public bool CanQuit;

    public bool RequireAttackUnits;

    public bool SkipVictory;

    /// <summary>
    /// The zoom of the camera (FOV).
    /// </summary>
    public double CameraZoom;

    /// <summary>
    /// Where the camera should look at.
    /// </summary>
    public string CameraPosition;

    public string OffenseFormation;

    public string DefenseFormation;

    public string PreferredLeader;

    public bool isCampaign;

    public bool ShowEntryScreen;

    public bool IsEventCombat;

    public int FoodRequired;

    public RequirementCollection Requirements;

    public List<CombatLootElement> Loot;

    public List<CombatHeroElement> DefenseHeroes;

    public List<CombatUnitElement> DefenseUnits;

    public List<CombatHeroElement> OffenseHeroes;

    public List<CombatUnitElement> OffenseUnits;

    /// <summary>
    /// The flag defaults and an empty RequirementCollection are set before any data is read, so
    /// Requirements is never null after this runs. Loot maps a resource name to an amount converted
    /// to double, so {"gold": 50} gives one element named gold with Amount 50.0. The lists always
    /// exist, even when empty, before the base initializer runs.
    /// </summary>
    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        AllowOffenseTraits = true;
        AllowDefenseTraits = true;
        AllowOffenseAbilities = true;
        AllowDefenseAbilities = true;
        AllowInjuries = true;
        ShowHud = true;
        ShowAbilities = true;
        CanQuit = false;
        RequireAttackUnits = true;
        CameraZoom = PvpMapScene.DEFAULT_ZOOM;
        Requirements = new RequirementCollection();

        if (componentData.ContainsKey("Requirements"))
        {
            Requirements.Initialize(componentData["Requirements"] as Dictionary<string, object>);
        }

        Loot = new List<CombatLootElement>();
        if (componentData.ContainsKey("Loot"))
        {
            Dictionary<string, object> loot = componentData["Loot"] as Dictionary<string, object>;
            foreach (var lootEntry in loot)
            {
                CombatLootElement lootElement = new CombatLootElement();
                lootElement.Name =  lootEntry.Key;
                lootElement.Amount = Convert.ToDouble(lootEntry.Value);

                Loot.Add(lootElement);
            }
        }

        DefenseHeroes = ProcessHeroes(componentData, "DefenseHeroes");
        OffenseHeroes = ProcessHeroes(componentData, "OffenseHeroes");

        DefenseUnits = ProcessUnits(componentData, "DefenseUnits");
        OffenseUnits = ProcessUnits(componentData, "OffenseUnits");

        base.InitializeComponent(entityName, componentData);
    }

    /// <summary>
    /// Returns an empty list, never null, when the key is absent. The Name field is required: the
    /// dictionary indexer throws KeyNotFoundException for an entry without it. A missing Level or
    /// Evolve leaves that field at 0.
    /// </summary>
    protected List<CombatHeroElement> ProcessHeroes(Dictionary<string, object> componentData, string key)
    {
        List<CombatHeroElement> defenseHeroes = new List<CombatHeroElement>();
        if (componentData.ContainsKey(key))
        {
            List<object> heroes = componentData[key] as List<object>;
            foreach (object _hero in heroes)
            {
                Dictionary<string, object> hero = _hero as Dictionary<string, object>;
                CombatHeroElement heroElement = new CombatHeroElement();
                
                heroElement.ID = hero.SafeGetString("ID", null);
                heroElement.Name = hero["Name"].ToString();

                if (hero.ContainsKey("Level"))
                {
                    heroElement.Level = Convert.ToInt32(hero["Level"]);
                }

                if (hero.ContainsKey("Evolve"))
                {
                    heroElement.Evolve = Convert.ToInt32(hero["Evolve"]);
                }

                if (hero.ContainsKey("HairType"))
                {
                    heroElement.HairType = Convert.ToInt32(hero["HairType"]);
                }
                else
                {
                    // A missing hair type is stored as -1, so it can be told apart from an
                    // explicit 0.
                    heroElement.HairType = -1;
                }

                heroElement.IsCommander = hero.SafeGetBool("IsCommander", false);

                // Traits is always a list, so callers can iterate it without a null check. Each
                // trait name maps to its level, so {"rage": 2} becomes one trait named rage at
                // level 2.
                heroElement.Traits = new List<CombatTraitElement>();
                if (hero.ContainsKey("Traits"))
                {
                    Dictionary<string, object> traits = hero["Traits"] as Dictionary<string, object>;
                    foreach (var trait in traits)
                    {
                        CombatTraitElement traitElement = new CombatTraitElement();
                        traitElement.Name = trait.Key;
                        traitElement.Level = Convert.ToInt32(trait.Value);
                        heroElement.Traits.Add(traitElement);
                    }
                }

                if (hero.ContainsKey("StatsBonus"))
                {
                    Dictionary<string, object> statsBonus = hero["StatsBonus"] as Dictionary<string, object>;
                    heroElement.LoadStatsBonus(statsBonus);
                }

                // After loading, the template id is replaced with the hero's Name and a fresh GUID
                // is assigned as the entity id. Parsing the same data twice therefore gives two
                // heroes with different entity ids.
                if (hero.ContainsKey("PersistentData"))
                {
                    heroElement.HasPersistentData = true;
                    heroElement.PersistentData = new EntityPersistentData();
                    heroElement.PersistentData.Load(hero["PersistentData"] as Dictionary<string, object>);
                    heroElement.PersistentData.EntityTemplateId = heroElement.Name;
                    heroElement.PersistentData.EntityId = Guid.NewGuid().ToString();

                    if (heroElement.PersistentData.Stats != null)
                    {
                        heroElement.PersistentData.Stats.Sleep();
                    }
                }
                else
                {
                    // When this flag is false, PersistentData stays null, so check the flag before
                    // using it.
                    heroElement.HasPersistentData = false;
                }

                defenseHeroes.Add(heroElement);
            }
        }
        return defenseHeroes;
    }


    /// <summary>
    /// Missing fields take defaults: Level 1, Amount 1 and position (0, 0). For example {"Name":
    /// "archer", "Amount": 3} gives three level-1 archers at (0, 0). Name is required here too,
    /// just as it is for heroes.
    /// </summary>
    protected List<CombatUnitElement>  ProcessUnits(Dictionary<string, object> componentData, string key)
    {
        List<CombatUnitElement> defenseUnits = new List<CombatUnitElement>();
        if (componentData.ContainsKey(key))
        {
            List<object> units = componentData[key] as List<object>;
            foreach (object _unit in units)
            {
                Dictionary<string, object> unit = _unit as Dictionary<string, object>;
                CombatUnitElement unitElement = new CombatUnitElement();

                unitElement.ID = unit.SafeGetString("ID", null);
                unitElement.Name = unit["Name"].ToString();
                unitElement.Level = unit.ContainsKey("Level") ? Convert.ToInt32(unit["Level"]) : 1;
                unitElement.Amount = unit.ContainsKey("Amount") ? Convert.ToInt32(unit["Amount"]) : 1;
                unitElement.XPos = unit.ContainsKey("XPos") ? Convert.ToInt32(unit["XPos"]) : 0;
                unitElement.YPos = unit.ContainsKey("YPos") ? Convert.ToInt32(unit["YPos"]) : 0;

                defenseUnits.Add(unitElement);
            }
        }
        return defenseUnits;
    }

    /// <summary>
    /// A linear scan that returns the first matching amount. A name that is absent returns 0, so a
    /// missing resource looks the same as a zero amount.
    /// </summary>
    public double GetLoot(string name)
    {
        foreach(CombatLootElement loot in Loot)
        {
            if (loot.Name == name)
            {
                return loot.Amount;
            }
        }
        return 0;
    }

    /// <summary>
    /// Returns the key for the resource required to enter the combat.
    /// Uses the start requirements if present, otherwise falls back to the food resource.
    /// </summary>
    public string GetRequiredResource()
    {
        // Entries with a zero or negative amount are skipped. If Start consumes {food: 0, gold:
        // 20}, the result is gold. If Start has requirements but none of them is positive, the
        // method still falls back to food.
        if (Requirements != null && Requirements.HasRequirements("Start"))
        {
            Dictionary<string, int> consumeAmounts = Requirements.GetConsumeAmounts("Start", null);
            foreach (var pair in consumeAmounts)
            {
                if (pair.Value > 0)
                {
                    return pair.Key;
                }
            }
        }
        return "e_resource_food";
    }

    /// <summary>
    /// Returns the amount of the resource required to enter the combat.
    /// Uses the start requirements if present, otherwise falls back to FoodRequired.
    /// </summary>
    public int GetRequiredResourceAmount()
    {
        // Uses the same first-positive-entry rule as GetRequiredResource, so the two methods agree
        // as long as GetConsumeAmounts iterates in the same order each time. With no positive
        // Start cost, the result is FoodRequired, which is 0 unless it is set somewhere else.
        if (Requirements != null && Requirements.HasRequirements("Start"))
        {
            Dictionary<string, int> consumeAmounts = Requirements.GetConsumeAmounts("Start", null);
            foreach (var pair in consumeAmounts)
            {
                if (pair.Value > 0)
                {
                    return pair.Value;
                }
            }
        }
        return FoodRequired;
    }
}

/// <summary>
/// Holds one hero parsed by ProcessHeroes, together with its optional trait list, stat bonuses and
/// persistent data.
/// </summary>
[Serializable]
public class CombatHeroElement
{
    public string ID;
    public string Name;
    public int Level;
    public int Evolve;
    public int HairType;

    public bool IsCommander;

    public List<CombatTraitElement> Traits;
    public bool HasPersistentData;

    public double StrengthBonus;
    public double AgilityBonus;
    public double IntellectBonus;
    public double PhysicalAttackBonus;
    public double ArmorBonus;
    public double MagicResistanceBonus;
    public double CriticalStrikeBonus;
    public double MagicPowerBonus;
    public double DodgeBonus;
    public double ArmorPenetrationBonus;
    public double SpellPenetrationBonus;
    public double LifeStealBonus;
    public double HealingPowerBonus;
    public double HitPointsBonus;

    public EntityPersistentData PersistentData;

    /// <summary>
    /// Each missing key gives a bonus of 0. Values are read with SafeGetInt and stored in double
    /// fields, so these bonuses never come from a double read of the source value.
    /// </summary>
    public void LoadStatsBonus(Dictionary<string, object> componentData)
    {
        StrengthBonus = componentData.SafeGetInt("Strength", 0);
        AgilityBonus = componentData.SafeGetInt("Agility", 0);
        IntellectBonus = componentData.SafeGetInt("Intellect", 0);
        PhysicalAttackBonus = componentData.SafeGetInt("PhysicalAttack", 0);
        ArmorBonus = componentData.SafeGetInt("Armor", 0);
        MagicResistanceBonus = componentData.SafeGetInt("MagicResistance", 0);
        CriticalStrikeBonus = componentData.SafeGetInt("CriticalStrike", 0);
        MagicPowerBonus = componentData.SafeGetInt("MagicPower", 0);
        DodgeBonus = componentData.SafeGetInt("Dodge", 0);
        ArmorPenetrationBonus = componentData.SafeGetInt("ArmorPenetration", 0);
        SpellPenetrationBonus = componentData.SafeGetInt("SpellPenetration", 0);
        LifeStealBonus = componentData.SafeGetInt("LifeSteal", 0);
        HealingPowerBonus = componentData.SafeGetInt("HealingPower", 0);
        HitPointsBonus = componentData.SafeGetInt("HitPoints", 0);
    }
}

[Serializable]
public class CombatTraitElement
{
    public string Name;
    public int Level;
}

/// <summary>
/// Holds one unit entry: how many of a named unit, at what level, and where it is placed by XPos
/// and YPos.
/// </summary>
[Serializable]
public class CombatUnitElement
{
    public string ID;
    public string Name;
    public int Level;
    public int Amount;
    public int XPos;
    public int YPos;
}

/// <summary>
/// Holds one loot reward as a name and an amount. GetLoot looks amounts up by name.
/// </summary>
[Serializable]
public class CombatLootElement
{
    public string Name;
    public double Amount;
}
