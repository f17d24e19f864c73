/*
 * Turns a unit's configuration data into per-level attribute tables, equipment slots with their
 * trait unlocks, labels and recruit requirements, then computes display stats from them.
 * InitializeComponent must run first: it fills AttributeEvolveLevels, EquipmentLevels and
 * LevelStrategy, and the stat methods index into them. Stat calculation picks a level entry and
 * adds gear bonuses (scaled by enchantment) and trait bonuses to it. Primary stats are computed
 * first because the secondary stats read them back from the result. The result maps each stat name
 * to an inner dictionary holding one "base" value.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class StatisticsComponent : BaseComponent 
{	
	public const string LABEL_FIGHTER = "fighter";
	public const string LABEL_MAGICIAN = "magician";
	public const string LABEL_ROGUE = "rogue";
	public const string LABEL_SCHOLAR = "scholar";
	public const string LABEL_TRADER = "trader";
	public const string LABEL_FIGHTER_ABRV = "f";
	public const string LABEL_MAGICIAN_ABRV = "m";
	public const string LABEL_ROGUE_ABRV = "r";
	public const string LABEL_SCHOLAR_ABRV = "s";
	public const string LABEL_TRADER_ABRV = "t";
	public const string HP = "Hp";
	public const string PERCENT_HP = "PercentHp";
	public const string GENDER_MALE = "Male";
	public const string GENDER_FEMALE = "Female";
	
	public const int LEVEL_STRATEGY_EVOLVE = 1; // levels based on heros level growth and attribute base growth
	public const int LEVEL_STRATEGY_COUNTER = 2; // stackable levels based on building upgrade level and research level
	public const int LEVEL_STRATEGY_UPGRADE = 3; // level the represents individual building or unit upgrade level
	
	public const int MAX_EQUIPMENT = 6;
	
    /// <summary>
    /// Filled only when the data has a "Labels" entry, so GetLabelsAsString needs it to have been
    /// present.
    /// </summary>
    public List<string> Labels;
    
	public bool HoldsFormation = true;
	/// <summary>
	/// Used as a key into the computed stat table for physical attack, and to choose the house name
	/// and mini description, so it should hold a stat name such as Strength, Agility or Intellect.
	/// </summary>
	public string PrimaryAttribute;
	public string SkinTone = "Light";
	public int HairType = 1;
	public string HairColor = "Brown";
	public bool IsLevelCard;
	
	#region Stat name constants
	public const string STAT_POWER = "Power"; // The sum of base strength agility and intellect
	public const string STAT_STRENGTH = "Strength";
	public const string STAT_INTELLECT = "Intellect";
	public const string STAT_AGILITY = "Agility";
	public const string STAT_STRENGTH_GROWTH = "StrengthGrowth";
	public const string STAT_INTELLECT_GROWTH = "IntellectGrowth";
	public const string STAT_AGILITY_GROWTH = "AgilityGrowth";
	public const string STAT_ATTACK_SPEED = "AttackSpeed";
	public const string STAT_MOVE_SPEED = "MovementSpeed";
	public const string STAT_DODGE = "Dodge";
	public const string STAT_ARMOR_PENETRATION = "ArmorPenetration";
	public const string STAT_SPELL_PENETRATION = "SpellPenetration";
	public const string STAT_LIFE_STEAL = "LifeSteal";
	public const string STAT_HEALING_POWER = "HealingPower";
	public const string STAT_PHYSICAL_ATTACK = "PhysicalAttack";
	public const string STAT_MAGIC_POWER = "MagicPower";
	public const string STAT_MAXHP = "MaxHitPoints";
	public const string STAT_ARMOR = "Armor";
	public const string STAT_MAGIC_RESIST = "MagicResistance";
	public const string STAT_CRITICAL_STRIKE = "CriticalStrike";
	public const string STAT_ENERGY_ATTACK_MOD = "EnergyAttackMod";
	public const string STAT_ENERGY_DEFENSE_MOD = "EnergyDefenseMod";
	#endregion

	public string GrowthType;
    public string Class;
   	public bool IsComplete;
    /// <summary>
    /// One entry per level, stored at level minus one, filled from whichever level source
    /// InitializeComponent finds first.
    /// </summary>
    public AttributeEvolveLevel[] AttributeEvolveLevels;
    public string SerializedResistances;
	/// <summary>
	/// Stays 0 when none of the three level sources is present in the data.
	/// </summary>
	public int LevelStrategy;
	public int Rarity;
	public int RecruitmentTime;
	public int OathTime;
	public double BaseCPM;
	public bool Sellable;
	public bool StoryHero;
	public double CPMFactor;
	public string DescriptionKey;
	public string Race;
	public string Sex;
	public int Row;
	public bool IsPlayerOwned;
	
	/// <summary>
	/// Indexed by the numeric key of each "Equipment" entry; each entry's order here sets the order
	/// of traits in GetAllTraits.
	/// </summary>
	public EquipmentData[] EquipmentLevels;
        
	public RequirementCollection RecruitRequirements;
	
	public StatisticsComponent ()
	{
	}
	
	/// <summary>
	/// Reads labels, level tables, equipment and recruit requirements from the component data after
	/// the base class has initialized.
	/// </summary>
	public override void InitializeComponent (string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent (entityName, componentData);
		
		if(componentData.ContainsKey("Labels"))
		{
			//deep copy
			this.Labels = new List<string>();
			// The "Labels" value must be a list; each item is stored via ToString, so non-string
			// items are kept as their text form.
			List<object> labelStrList = componentData["Labels"] as List<object>;
			foreach(object labelObj in labelStrList)
			{
				this.Labels.Add(labelObj.ToString());
			}
		}
	
		// Only the first present source is loaded, checked in this order: AttributeEvolveLevels,
		// ResearchUpgradeLevels, BuildingUpgradeLevels; each one also sets the matching level
		// strategy.
		if (componentData.ContainsKey("AttributeEvolveLevels")){
			LoadLevelData(
				componentData.GetSubtree("AttributeEvolveLevels")
			);
			LevelStrategy = LEVEL_STRATEGY_EVOLVE;
		}
		else if (componentData.ContainsKey("ResearchUpgradeLevels")){
			LoadLevelData(
	            componentData.GetSubtree("ResearchUpgradeLevels")
	        );
			LevelStrategy = LEVEL_STRATEGY_COUNTER;
		}
		else if ( componentData.ContainsKey("BuildingUpgradeLevels")){
			LoadLevelData(
				componentData.GetSubtree("BuildingUpgradeLevels")
			);
			LevelStrategy = LEVEL_STRATEGY_UPGRADE;
		}
		if(componentData.ContainsKey("Equipment"))
		{
			Dictionary<string, object> equipmentLevels = componentData.GetSubtree("Equipment");
			// The array is sized by the entry count, so keys are expected to run 0 to count minus
			// 1; for example three entries need keys "0", "1" and "2".
			EquipmentLevels = new EquipmentData[equipmentLevels.Count];
			foreach(KeyValuePair<string, object> kvp in equipmentLevels)
			{
				EquipmentData equipData = new EquipmentData();
				Dictionary<string, object> levelData = kvp.Value as Dictionary<string, object>;
				// Missing strings fall back to empty, which GetAllTraits and the trait lookups
				// treat as "no trait".
				equipData.EquipmentCollection = levelData.SafeGetString("EquipmentCollection", string.Empty);
				equipData.TraitUnlock = levelData.SafeGetString("TraitUnlock", string.Empty);
				
				EquipmentLevels[Convert.ToInt32(kvp.Key)] = equipData;
			}
		}
		
		// Created before the check so RecruitRequirements is non-null after initialization even
		// when the data has no requirements.
		this.RecruitRequirements = new RequirementCollection();
		if(componentData.ContainsKey("RecruitRequirements"))
		{
			RecruitRequirements.Initialize(componentData["RecruitRequirements"] as Dictionary<string, object> );
		}


	}
	
	/// <summary>
	/// Level keys are 1-based level numbers; level "1" lands at index 0. Base values default to 0,
	/// while movement speed and the penetration, life steal, healing and energy values default to 1
	/// when absent.
	/// </summary>
	protected void LoadLevelData(Dictionary<string, object> evolveLevels)
	{
		AttributeEvolveLevels = new AttributeEvolveLevel[evolveLevels.Count];
        foreach (KeyValuePair<string, object> kvp in evolveLevels)
        {
        	AttributeEvolveLevel evolveData = new AttributeEvolveLevel();
            Dictionary<string, object> levelData = kvp.Value as Dictionary<string, object>;
            evolveData.BaseStrentgh = levelData.SafeGetDouble("BaseStrength", 0);
            evolveData.StrengthGrowth = levelData.SafeGetDouble(STAT_STRENGTH_GROWTH, 0);
            evolveData.BaseAgility = levelData.SafeGetDouble("BaseAgility", 0);
            evolveData.AgilityGrowth = levelData.SafeGetDouble(STAT_AGILITY_GROWTH, 0);
            evolveData.BaseIntellect = levelData.SafeGetDouble("BaseIntellect", 0);
            evolveData.IntellectGrowth = levelData.SafeGetDouble(STAT_INTELLECT_GROWTH, 0);
            evolveData.BaseHitPoints = levelData.SafeGetDouble("BaseHitPoints", 0);
            evolveData.BaseArmor = levelData.SafeGetDouble("BaseArmor", 0);
            evolveData.BaseMagicResistance = levelData.SafeGetDouble("BaseMagicResistance", 0);
            evolveData.BaseAttackSpeed = levelData.SafeGetDouble("BaseAttackSpeed", 0);
            evolveData.MovementSpeed = levelData.SafeGetDouble(STAT_MOVE_SPEED, 1);
			evolveData.Dodge = levelData.SafeGetDouble(STAT_DODGE, 0);
			evolveData.ArmorPenetration = levelData.SafeGetDouble(STAT_ARMOR_PENETRATION, 1);
			evolveData.SpellPenetration = levelData.SafeGetDouble(STAT_SPELL_PENETRATION, 1);
			evolveData.LifeSteal = levelData.SafeGetDouble(STAT_LIFE_STEAL, 1);
			evolveData.HealingPower = levelData.SafeGetDouble(STAT_HEALING_POWER, 1);
			evolveData.EnergyAttackMod = levelData.SafeGetDouble(STAT_ENERGY_ATTACK_MOD, 1);
			evolveData.EnergyDefenseMod = levelData.SafeGetDouble(STAT_ENERGY_DEFENSE_MOD, 1);
            
            // Requirements stays null for levels that have none.
            if(levelData.ContainsKey("Requirements")) 
            {
            	evolveData.Requirements = new RequirementCollection();
            	evolveData.Requirements.Initialize(levelData["Requirements"] as Dictionary<string, object>);
            }
            AttributeEvolveLevels [Convert.ToInt32(kvp.Key) - 1] = evolveData; // given that these should be in proper order, this should be safe...
        }
	}

	/// <summary>
	/// Returns the non-empty trait ids in equipment order, or an empty list when no equipment was
	/// loaded.
	/// </summary>
	public List<string> GetAllTraits()
	{
		List<string> ret = new List<string>();
		if(EquipmentLevels!=null)
		{
			foreach(EquipmentData equippedAttrib in EquipmentLevels)
			{
				if(!string.IsNullOrEmpty(equippedAttrib.TraitUnlock)) ret.Add(equippedAttrib.TraitUnlock);
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Returns the position of the trait among only those equipment entries that carry a trait, not
	/// the raw array index. With traits "", "a", "", "b", asking for "b" returns 1; an unknown id
	/// returns -1. Needs EquipmentLevels to be set.
	/// </summary>
	public int GetEquipmentIndexForTrait(string traitId)
	{
		int ret =  0;
		for(int i = 0; i < EquipmentLevels.Length; i ++)
		{
			var trait = EquipmentLevels[i];
			if(trait.TraitUnlock == traitId)
				return ret;
			if(!string.IsNullOrEmpty(trait.TraitUnlock))
				ret++;
		}
		return -1;
	}
	
	public int GetEquipmentLevelForTrait (string traitId)
	{
		return 1;
	}
	
	/// <summary>
	/// Passes each label through Util.Capitalize and joins them with commas and no spaces; needs
	/// Labels to be set.
	/// </summary>
	public string GetLabelsAsString(){
	
		string[] tmp = new string[this.Labels.Count];
		for(int i = 0; i < this.Labels.Count; i++)
		{
			tmp[i] = Util.Capitalize(this.Labels[i]);
		
		}
		return String.Join(",", tmp);		

	}
	
	public bool CanSell(EntityPersistentData persistData)
	{
		return Sellable;
	}
	
	/// <summary>
	/// Linear in the stored level: with BaseCPM 10, CPMFactor 0.5 and level 5 the result is 10 +
	/// 2.5 = 12.5.
	/// </summary>
	public double GetCurrentHarvestRate(EntityPersistentData persistData)
	{
		double heroLevel = persistData.Stats.Level;
		double cpm = BaseCPM + (heroLevel * CPMFactor);
		return cpm;
	}
	
	/// <summary>
	/// Sums the computed base strength, agility and intellect, which include level growth, gear and
	/// traits, and divides by the tuning POWERMod; for example 30 + 20 + 10 with POWERMod 2 gives
	/// 30.
	/// </summary>
	public double GetPower(EntityPersistentData persistData)
	{
		MasterTuningComponent masterTuning =  ServiceLocator.EntityTemplates.getEntityTemplateByName("e_master_tuning", false).GetComponent<MasterTuningComponent>();
		
		// get the attribute data with levels and things, then get the base stats
		Dictionary<string, Dictionary<string, float>> statData = GetAllStatsForDisplay(persistData.Stats);
		return (statData[STAT_STRENGTH]["base"] + statData[STAT_AGILITY]["base"] + statData[STAT_INTELLECT]["base"]) / masterTuning.POWERMod;
	}
	
	/// <summary>
	/// The stat set used by GetAllStatsForDisplay; it leaves out MovementSpeed, AttackSpeed and the
	/// two energy mods, so those only appear when asked for by name.
	/// </summary>
	public static string[] StatsToDisplay = 
		{"Strength", "Agility", "Intellect", "PhysicalAttack", "Armor", "MagicPower", "MagicResistance", "MaxHitPoints", "LifeSteal", "HealingPower", "Dodge", "CriticalStrike", "ArmorPenetration", "SpellPenetration", "StrengthGrowth", "AgilityGrowth", "IntellectGrowth"};
	/// <summary>
	/// Hero level comes from XP only for the evolve strategy and non-null data; otherwise level 1
	/// is used. Null data is replaced with a fresh StatisticsData so the bonus reads further on
	/// have an object, and the evolve level comes from that data.
	/// </summary>
	public Dictionary<string, Dictionary<string, float>> GetAllStatsForDisplay(StatisticsData statsData)
	{
		int heroLevel = 1;
		if(LevelStrategy == LEVEL_STRATEGY_EVOLVE && statsData != null)
		{
			heroLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel((int)statsData.XP);
		}
		if (statsData==null) statsData = new StatisticsData();
		return GetAllStatsForDisplay(statsData, heroLevel, statsData.EffectiveEvolutionLevel);
	}
	
	public Dictionary<string, Dictionary<string, float>> GetAllStatsForDisplay(StatisticsData statsData, int heroLevel, int evolveLevel)
	{
		return GetAttributesForDisplay(StatsToDisplay, statsData, heroLevel, evolveLevel);
	}
	
	/// <summary>
	/// Same level rules as GetAllStatsForDisplay, but for a caller-chosen list of stat names.
	/// </summary>
	public Dictionary<string, Dictionary<string, float>> GetAttributesForDisplay(string[] AttributeNames, StatisticsData statsData)
	{
		int heroLevel = 1;
		if(LevelStrategy == LEVEL_STRATEGY_EVOLVE && statsData != null)
		{
			heroLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel((int)statsData.XP);
		}
		int evolveLevel = 1;
		if (statsData==null)
		{
			statsData = new StatisticsData();
			evolveLevel = statsData.EffectiveEvolutionLevel;
		}
		else
		{
			evolveLevel = statsData.EffectiveEvolutionLevel;
		}
		return GetAttributesForDisplay(AttributeNames, statsData, heroLevel, evolveLevel);
	}
	
	/// <summary>
	/// Computes primary stats in a first pass and derived stats in a second, because the second
	/// pass reads Strength, Agility and Intellect back from the result. Those three must be in
	/// AttributeNames whenever a derived stat is, names the switches don't know are skipped, and a
	/// name listed twice makes Dictionary.Add throw.
	/// </summary>
	public Dictionary<string, Dictionary<string, float>> GetAttributesForDisplay(string[] AttributeNames, StatisticsData statsData, int heroLevel, int evolveLevel)
	{
		Dictionary<string, Dictionary<string, float>> statData = new Dictionary<string, Dictionary<string, float>>();
		Dictionary<string, float> totaledData = new Dictionary<string, float>();

		float calculatedValue = 0f;
		
		// Evolve levels below 1 are clamped to 1; levels past the loaded table are not clamped and
		// index out of range.
		if(evolveLevel < 1) evolveLevel = 1;

		AttributeEvolveLevel atts = AttributeEvolveLevels[evolveLevel - 1];
		// Get the baseline stuff together
		var equipmentAttributes = GetGearAttributesForDisplay(statsData);
		var traitAttributes = GetTraitAttributesForDisplay(statsData);
		
		MasterTuningComponent masterTuning =  ServiceLocator.EntityTemplates.getEntityTemplateByName("e_master_tuning", false).GetComponent<MasterTuningComponent>();
		
		// Calculate base attributes
		foreach(string attribute in AttributeNames)
		{
			bool isPrimary = false;
			string key = attribute;
			switch(attribute)
			{
				case STAT_STRENGTH:
					// Level growth is floored before the sum is truncated to int. With
					// BaseStrength 20, growth 2.5, hero level 4, bonus 3, gear 5 and traits 0:
					// floor(2.5 × 3) = 7, giving 35.
					calculatedValue = (int)(atts.BaseStrentgh
								+ System.Math.Floor(atts.StrengthGrowth * (heroLevel - 1))
								+ statsData.StrengthBonus
								+ equipmentAttributes[attribute]
								+ traitAttributes[attribute]
							);
					isPrimary = true;
					break;
				case STAT_AGILITY:
					calculatedValue = (int)(atts.BaseAgility
								+ System.Math.Floor(atts.AgilityGrowth * (heroLevel - 1))
								+ statsData.AgilityBonus
								+ equipmentAttributes[attribute]
								+ traitAttributes[attribute]
							);
					isPrimary = true;
					break;
				case STAT_INTELLECT:
					calculatedValue = (int)(atts.BaseIntellect
								+ System.Math.Floor(atts.IntellectGrowth * (heroLevel - 1))
								+ statsData.IntellectBonus
								+ equipmentAttributes[attribute]
								+ traitAttributes[attribute]
							);
					isPrimary = true;
					break;
				// The growth stats report the per-level rate itself, not a total.
				case STAT_STRENGTH_GROWTH:
					calculatedValue = (float)atts.StrengthGrowth;
					isPrimary = true;
					break;
				case STAT_AGILITY_GROWTH:
					calculatedValue = (float)atts.AgilityGrowth;
					isPrimary = true;
					break;
				case STAT_INTELLECT_GROWTH:
					calculatedValue = (float)atts.IntellectGrowth;
					isPrimary = true;
					break;
				case STAT_MOVE_SPEED:
					calculatedValue = (float)atts.MovementSpeed;
					isPrimary = true;
					break;
				case STAT_DODGE:
					// These additive stats keep fractions; gear and trait values are added after
					// the level value and bonus.
					calculatedValue = (float)(atts.Dodge
							+ statsData.DodgeBonus
							) +  equipmentAttributes[attribute]
								+ traitAttributes[attribute];
					isPrimary = true;
					break;
				case STAT_ARMOR_PENETRATION:
					calculatedValue = (float)(atts.ArmorPenetration
							+ statsData.ArmorPenetrationBonus
							) +  equipmentAttributes[attribute]
								+ traitAttributes[attribute];
					isPrimary = true;
					break;
				case STAT_SPELL_PENETRATION:
					calculatedValue = (float)(atts.SpellPenetration
							+ statsData.SpellPenetrationBonus
							) +  equipmentAttributes[attribute]
								+ traitAttributes[attribute];
					isPrimary = true;
					break;
				case STAT_LIFE_STEAL:
					calculatedValue = (float)(atts.LifeSteal
							+ statsData.LifeStealBonus
							) +  equipmentAttributes[attribute]
								+ traitAttributes[attribute];
					isPrimary = true;
					break;
				case STAT_HEALING_POWER:
					calculatedValue = (float)(atts.HealingPower
							+ statsData.HealingPowerBonus
							) +  equipmentAttributes[attribute]
								+ traitAttributes[attribute];
					isPrimary = true;
					break;
				// Energy mods take only trait values; gear never supplies them.
				case STAT_ENERGY_ATTACK_MOD:
					calculatedValue = (float)(atts.EnergyAttackMod) + traitAttributes[attribute];
					isPrimary = true;
					break;
				case STAT_ENERGY_DEFENSE_MOD:
					calculatedValue = (float)(atts.EnergyDefenseMod) + traitAttributes[attribute];
					isPrimary = true;
					break;
			}
			if(isPrimary) 
			{
				// A new inner dictionary is made after each add so each stat keeps its own "base"
				// entry.
				totaledData.Add("base", calculatedValue);
				statData.Add(key, totaledData);
				totaledData = new Dictionary<string, float>();
				calculatedValue = 0f;
			}
		}
		
		// Calculate secondary attributes
		foreach(string attribute in AttributeNames)
		{
			bool isSecondary = false;
			string key = attribute;
			switch(attribute)
			{
				case STAT_PHYSICAL_ATTACK:
					// Agility scaled by the tuning modifier plus bonuses; non-intellect heroes
					// also add their own primary attribute's base, so PrimaryAttribute must name a
					// stat computed in the first pass.
					calculatedValue = (statData[STAT_AGILITY]["base"] * (float)masterTuning.PATKMod
							+ equipmentAttributes[attribute]
							+ (float)statsData.PhysicalAttackBonus
							+ traitAttributes[attribute]
						);
					if(PrimaryAttribute != STAT_INTELLECT) calculatedValue += statData[PrimaryAttribute]["base"];						
					isSecondary = true;
					break;
				case STAT_MAGIC_POWER:
					// The magic power multiplier comes from the tuning component and depends on
					// the primary attribute.
					calculatedValue = (statData[STAT_INTELLECT]["base"] * masterTuning.GetMPMod(PrimaryAttribute)
						+ equipmentAttributes[attribute]
						+ (float)statsData.MagicPowerBonus
						+ traitAttributes[attribute]
						);
					isSecondary = true;
					break;
				case STAT_MAXHP:
					// Truncated to an integer like the primary attributes.
					calculatedValue = (int)(atts.BaseHitPoints
								+ (float)(statData[STAT_STRENGTH]["base"] * masterTuning.MAXHPMod)
								+ equipmentAttributes[attribute]
								+ traitAttributes[attribute]
								+ statsData.HitPointsBonus
							);
					isSecondary = true;
					break;
				case STAT_ARMOR:
					calculatedValue = (statData[STAT_STRENGTH]["base"] / (float)masterTuning.STRACMod 
							+ statData[STAT_AGILITY]["base"] / (float)masterTuning.AGIACMod 		
							+ equipmentAttributes[attribute]
							+ traitAttributes[attribute]
							+ (float)(atts.BaseArmor + statsData.ArmorBonus)
						);
					isSecondary = true;
					break;
				case STAT_MAGIC_RESIST:
					calculatedValue = (statData[STAT_INTELLECT]["base"] / (float)masterTuning.INTMRMod
							+ equipmentAttributes[attribute]
							+ traitAttributes[attribute]
							+ (float)(atts.BaseMagicResistance
							+ statsData.MagicResistanceBonus)
						);
					isSecondary = true;
					break;
				case STAT_CRITICAL_STRIKE:
					calculatedValue = (statData[STAT_AGILITY]["base"] / (float)masterTuning.CRITICALSTRIKEMod
					+ equipmentAttributes[attribute]
					+ traitAttributes[attribute]
					+ (float)statsData.CriticalStrikeBonus
						);
					isSecondary = true;
					break;
				case STAT_ATTACK_SPEED:
					// Agility shrinks the base value: with BaseAttackSpeed 2, agility 50 and
					// ATKSPDMod 100 the result is 2 / 1.5 ≈ 1.33. Gear and trait values are not
					// added here.
					calculatedValue = (float)atts.BaseAttackSpeed 
						/ (1f + (statData[STAT_AGILITY]["base"] / (float)masterTuning.ATKSPDMod))
						;
					isSecondary = true;
					break;
			}
			if(isSecondary) 
			{
				totaledData.Add("base", calculatedValue);
				statData.Add(key, totaledData);
				totaledData = new Dictionary<string, float>();
				calculatedValue = 0f;
			}
		}
		
		return statData;
	}
	
	/// <summary>
	/// Sums equipment stats across the hero's equipped slots. Slot position matters because the
	/// enchantment level is looked up by slot index. Each stat is scaled by one plus the
	/// enchantment bonus and floored per item before summing: strength 7 with bonus 0.2 adds
	/// floor(8.4) = 8.
	/// </summary>
	public Dictionary<string, float> GetGearAttributesForDisplay(StatisticsData statsData)
	{
		Dictionary<string, float> statsFromEquipment = new Dictionary<string, float> ();
		statsFromEquipment [STAT_STRENGTH] = 0;
		statsFromEquipment [STAT_AGILITY] = 0;
		statsFromEquipment [STAT_INTELLECT] = 0;
		statsFromEquipment [STAT_PHYSICAL_ATTACK] = 0;
		statsFromEquipment [STAT_ARMOR] = 0;
		statsFromEquipment [STAT_MAGIC_POWER] = 0;
		statsFromEquipment [STAT_MAGIC_RESIST] = 0;
		statsFromEquipment [STAT_MAXHP] = 0f;
		statsFromEquipment [STAT_LIFE_STEAL] = 0f;
		statsFromEquipment [STAT_HEALING_POWER] = 0f;
		statsFromEquipment [STAT_DODGE] = 0f;
		statsFromEquipment [STAT_ARMOR_PENETRATION] = 0f;
		statsFromEquipment [STAT_SPELL_PENETRATION] = 0f;
		// Move speed, attack speed and critical strike are seeded but never increased by items
		// here, so they stay 0.
		statsFromEquipment [STAT_MOVE_SPEED] = 0f;
		statsFromEquipment [STAT_ATTACK_SPEED] = 0f;
		statsFromEquipment [STAT_CRITICAL_STRIKE] = 0f;
		
		if(statsData != null)
		{
			if(statsData.CurrentEquipment != null)
			{			
				for(int i = 0; i < statsData.CurrentEquipment.Count; i ++)
				{
					var itemName = statsData.CurrentEquipment[i];
					// Empty slot names are skipped, but the loop index still advances so later
					// slots keep their enchantment positions.
					if(!string.IsNullOrEmpty(itemName))
					{
						var item = ServiceLocator.EntityTemplates.getEntityTemplateByName(itemName, false);
						var itemC = item.GetComponent<ItemComponent>();
						
						int enchantLevel = ServiceLocator.EnchantmentManager.GetGearEnchantmentLevel(statsData.Data, i);
						float enchantBonusFactor = (float)ServiceLocator.EnchantmentManager.GetEnchantmentBonusForLevel(enchantLevel);
						
						statsFromEquipment[STAT_STRENGTH] += Mathf.Floor((float)itemC.Strength * (1f + enchantBonusFactor));
						statsFromEquipment[STAT_AGILITY] += Mathf.Floor((float)itemC.Agility * (1f + enchantBonusFactor));
						statsFromEquipment[STAT_INTELLECT] += Mathf.Floor((float)itemC.Intellect * (1f + enchantBonusFactor));
						statsFromEquipment[STAT_PHYSICAL_ATTACK] += Mathf.Floor((float)itemC.PhysicalAttack * (1f + enchantBonusFactor));
						statsFromEquipment[STAT_ARMOR] += Mathf.Floor((float)itemC.Armor * (1f + enchantBonusFactor));
						statsFromEquipment[STAT_MAGIC_POWER] += Mathf.Floor((float)itemC.MagicPower * (1f + enchantBonusFactor));
						statsFromEquipment[STAT_MAGIC_RESIST] += Mathf.Floor((float)itemC.MagicResistance * (1f + enchantBonusFactor));
						statsFromEquipment[STAT_MAXHP] += Mathf.Floor(itemC.MaxHitPoints * (1f + enchantBonusFactor));
						statsFromEquipment[STAT_LIFE_STEAL] += Mathf.Floor((float)itemC.LifeSteal * (1f + enchantBonusFactor));
						statsFromEquipment[STAT_HEALING_POWER] += Mathf.Floor((float)itemC.HealingPower * (1f + enchantBonusFactor));
						statsFromEquipment[STAT_DODGE] += Mathf.Floor((float)itemC.Dodge * (1f + enchantBonusFactor));
						statsFromEquipment[STAT_ARMOR_PENETRATION] += Mathf.Floor((float)itemC.ArmorPenetration * (1f + enchantBonusFactor));
						statsFromEquipment[STAT_SPELL_PENETRATION] += Mathf.Floor((float)itemC.SpellPenetration * (1f + enchantBonusFactor));
					}
				}
			}
		}
		return statsFromEquipment;
	}
	
	/// <summary>
	/// Collects bonuses from traits unlocked by this unit's equipment entries. A trait counts only
	/// when the hero's trait table holds it with a value above 0, and that value is passed to the
	/// trait to get its bonus. The trait's TargetAttribute must be one of the seeded keys, since +=
	/// on a missing key throws.
	/// </summary>
	public Dictionary<string, float> GetTraitAttributesForDisplay(StatisticsData statsData)
	{
		Dictionary<string, float> statsFromTraits= new Dictionary<string, float> ();
		statsFromTraits [STAT_STRENGTH] = 0;
		statsFromTraits [STAT_AGILITY] = 0;
		statsFromTraits [STAT_INTELLECT] = 0;
		statsFromTraits [STAT_PHYSICAL_ATTACK] = 0;
		statsFromTraits [STAT_ARMOR] = 0;
		statsFromTraits [STAT_MAGIC_POWER] = 0;
		statsFromTraits [STAT_MAGIC_RESIST] = 0;
		statsFromTraits [STAT_MAXHP] = 0f;
		statsFromTraits [STAT_LIFE_STEAL] = 0f;
		statsFromTraits [STAT_HEALING_POWER] = 0f;
		statsFromTraits [STAT_DODGE] = 0f;
		statsFromTraits [STAT_ARMOR_PENETRATION] = 0f;
		statsFromTraits [STAT_SPELL_PENETRATION] = 0f;
		statsFromTraits [STAT_MOVE_SPEED] = 0f;
		statsFromTraits [STAT_ATTACK_SPEED] = 0f;
		statsFromTraits [STAT_CRITICAL_STRIKE] = 0f;
		statsFromTraits [STAT_ENERGY_ATTACK_MOD] = 0f;
		statsFromTraits [STAT_ENERGY_DEFENSE_MOD] = 0f;
		
		if(statsData != null)
		{
			List<string> traitIDs = GetAllTraits();
			foreach(string traitID in traitIDs)
			{
				if(!string.IsNullOrEmpty(traitID))
				{
					if(!string.IsNullOrEmpty(traitID) && statsData.Traits.ContainsKey(traitID) && statsData.Traits[traitID] > 0)
					{
						var trait = ServiceLocator.EntityTemplates.getEntityTemplateByName(traitID, false);
						TraitComponent traitC = trait.GetComponent<TraitComponent>();
						
						if(!string.IsNullOrEmpty(traitC.TargetAttribute) && statsData.Traits.ContainsKey(traitID))
							statsFromTraits[traitC.TargetAttribute] += traitC.GetTraitValue(statsData.Traits[traitID]);

					}
				}
			}
		}
		return statsFromTraits;
	}
	
	/// <summary>
	/// Logs a header, then the component's fields through DescribeFields.
	/// </summary>
	public override void Describe ()
    {
        GameLog.debug("-------------------");
        GameLog.debug("Statistics");
        GameLog.debug("-------------------");

        this.DescribeFields();
    }
    
    /// <summary>
    /// Only the full label names map to icons; the abbreviated labels and anything else return an
    /// empty string.
    /// </summary>
    public static string mapLabelToIcon(string label){
    	
    	switch(label){
    		
    		case LABEL_FIGHTER: return "IconFighter@sprite";
    		case LABEL_MAGICIAN: return "IconMagician@sprite";
    		case LABEL_ROGUE: return "IconRogue@sprite";
    		case LABEL_TRADER: return "IconTrader@sprite";
    		case LABEL_SCHOLAR: return "IconScholar@sprite";
    		default: return string.Empty;
    		
    	}
    	
    }
    
    /// <summary>
    /// Maps a stat name to its localized display text through "stat_" keys; unknown names return an
    /// empty string.
    /// </summary>
    public static string StatFriendlyName(string statName)
    {
    	switch(statName)
    	{
	    	case STAT_STRENGTH: return JB.Loc ("stat_strength");
	    	case STAT_AGILITY: return JB.Loc("stat_agility");
	    	case STAT_INTELLECT: return JB.Loc("stat_intellect");
	    	case STAT_PHYSICAL_ATTACK: return JB.Loc("stat_physical_attack");
	    	case STAT_ARMOR: return JB.Loc("stat_armor");
	    	case STAT_MAGIC_POWER: return JB.Loc("stat_magic_power");
	    	case STAT_MAGIC_RESIST: return JB.Loc("stat_magic_resist");
	    	case STAT_MAXHP: return JB.Loc("stat_hp");
	    	case STAT_LIFE_STEAL: return JB.Loc("stat_life_steal");
	    	case STAT_HEALING_POWER: return JB.Loc("stat_healing_power");
	    	case STAT_DODGE: return JB.Loc("stat_dodge");
	    	case STAT_ARMOR_PENETRATION: return JB.Loc("stat_armor_penetration");
	    	case STAT_SPELL_PENETRATION: return JB.Loc("stat_spell_penetration");
	    	case STAT_MOVE_SPEED: return JB.Loc("stat_move_speed");
	    	case STAT_ATTACK_SPEED: return JB.Loc("stat_attack_speed");
	    	case STAT_CRITICAL_STRIKE: return JB.Loc("stat_critical_strike");
	    	case STAT_ENERGY_ATTACK_MOD: return JB.Loc("stat_energy_attack_mod");
	    	case STAT_ENERGY_DEFENSE_MOD: return JB.Loc("stat_energy_defense_mod");
	    	case STAT_STRENGTH_GROWTH: return JB.Loc("stat_strength_growth");
	    	case STAT_AGILITY_GROWTH: return JB.Loc("stat_agility_growth");
	    	case STAT_INTELLECT_GROWTH: return JB.Loc("stat_intellect_growth");
	    	default: return string.Empty;
    	}
    }

	public string ClassFriendlyName
	{
		get 
		{
			string str = string.Empty;
			return new string(str.Where(c => !char.IsControl(c)).ToArray())
;		}	
	}
	
	public string ClassDescription
	{
		get
		{
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Picks the localized training house name from the primary attribute; any other value returns
	/// an empty string.
	/// </summary>
	public string HouseName
	{
		get
		{
			switch(PrimaryAttribute)
			{
				case STAT_INTELLECT: return JB.Loc("e_building_house_int_train_00", "Buildings");
				case STAT_STRENGTH: return JB.Loc("e_building_house_str_train_00", "Buildings");
				case STAT_AGILITY: return JB.Loc("e_building_house_agi_train_00", "Buildings");
				default: return string.Empty;
			}
		}
	}
	
	/// <summary>
	/// Builds localization keys from the row number and lower-cased primary attribute: Row 2 and
	/// Agility give "hero_rowName_2" and "stat_agility". PrimaryAttribute must be non-null here.
	/// </summary>
	public string MiniDesc
	{
		get
		{
			return JB.LocWithParams("hero_minidesc", Hash.Create (new object[]{
			"rowName", JB.Loc("hero_rowName_"+Row),
			"primaryAttribute", JB.Loc("stat_"+PrimaryAttribute.ToLower())
		}));
		}
	}

}

/// <summary>
/// One level's attribute values; LoadLevelData fills one per level entry, and
/// GetAttributesForDisplay reads the entry chosen by the evolve level.
/// </summary>
[System.Serializable]
public class AttributeEvolveLevel
{
	public double MovementSpeed;
	public double StrengthGrowth;
	public double AgilityGrowth;
	public double IntellectGrowth;
	
	public double BaseStrentgh;
	public double BaseAgility;
	public double BaseIntellect;
	public double BaseHitPoints;
	public double BaseArmor;
	public double BaseMagicResistance;
	public double BaseAttackSpeed;
	public double Dodge;
	public double ArmorPenetration;
	public double SpellPenetration;
	public double LifeSteal;
	public double HealingPower;
	public double EnergyAttackMod;
	public double EnergyDefenseMod;
	
	/// <summary>
	/// Null when the level data had no "Requirements" entry.
	/// </summary>
	public RequirementCollection Requirements;
}
