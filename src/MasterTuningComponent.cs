/*
 * Holds game-wide tuning values read from the component data of the entity template named
 * "e_master_tuning". InitializeComponent turns the loose dictionaries and object lists from that
 * data into typed lists, and into arrays of the small serializable element classes declared below.
 * GetMPMod, GetComboBonus and GetRequirements then answer lookups over those collections. Callers
 * reach the one shared copy through Instance, and GetRequirements also keeps its own static name
 * index built from it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class MasterTuningComponent : BaseComponent
{
    /// <summary>
    /// Cached instance, filled lazily by Instance; GetRequirements also reads through Instance to
    /// build its index.
    /// </summary>
    protected static MasterTuningComponent m_Instance = null;
    public static MasterTuningComponent Instance
    {
        // Resolves the component from the template on first access and reuses it after that; if
        // the lookup yields null, the next access tries again.
        get
        {
            if (m_Instance == null)
            {
                m_Instance = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_master_tuning").GetComponent<MasterTuningComponent>();
            }
            return m_Instance;
        }
    }

    public List<int> AttackerTrophyGain;
    public int AttackerTrophyLoss;
    public int FreeHeroRushes;
    public int SpeedRushAmount;
    public int ShopConfirmAmount;
    public int RateAppRewardAmount;
    public int BaseScratches;
    public int ScratchPVPWins;
    public double ComboChainTime;
    public ComboBonusElement[] ComboBonuses;
    public double RentalGuildhallLevel;
    public double MaxRentalTime;
    public double MaxHireTime;
    public double GlobalGuildRentals;
    public double GuildRentalCooldown;
    public double PassiveRentalCoinBase;
    public double RentalHeroLevelMod;
    public double RentalHeroLevelMax;
    public double RentalHeroPromoteMod;
    public double RentalCoinBase;
    public double RentCostMod;
    public double MinRentStorageTime;
    public double LNTimeFloor;
    public double LNQuantityFloor;
    public double PVPBattleTime;
    public double PVPChooseOpponentTime;
    public double PowerFactor;
    public double TacticsFactor;
    public double InspirationFactor;
    public double CostPerJobTry;
    public double RefillJobCost;
    public double FreeTimeSeconds;
    public double MAXHPMod;
    public double PATKMod;
    public double STRACMod;
    public double AGIACMod;
    public double INTMRMod;
    public double CRITICALSTRIKEMod;
    public double CRITICALCHANCEMod;
    public double CRITICALCHANCEFactor;
    public double DODGEMod;
    public double ATKSPDMod;
    public double ARMORMod;
    public double ARMORFactor;
    public double MAXPHYMitigation;
    public double MINPHYMitigation;
    public double MAGICRESISTANCEMod;
    public double MAGICRESISTANCEFactor;
    public double MAXMAGMitigation;
    public double MINMAGMitigation;
    public double ENERGYMax;
    public double ENERGYMod;
    public double ENERGYFactor;
    public double CRITICALMultiplier;
    public double POWERMod;
    public double DISTANCEFallOffMod;
    public double TILEDFallOffMod;
    public double INITIALHateMod;
    public double HEALINGHateMod;
    public double INCOMINGHateMod;
    public double OUTGOINGHateMod;
    public double HEALINGMod;

    public int MaxLevel;
    public MPModElement[] MPMods;
    public List<string> AvailableRecipes;
    public List<string> BakedContentInvalidations;
    public InjuryTimeElement[] InjuryTimes;
    public StorageCapacityMapping[] StorageCapacities;
    public string RawTuning;
    public List<int> FindOpponentCosts;
    public List<int> OpponentFoodCosts;
    public List<int> TraitBases;
    public List<string> SigilOptions;
    public List<string> SigilBackgroundColorOptions;
    public List<string> SigilForegroundOptions;
    public List<WorldRequirementElement> WorldRequirements;
    public List<MaxRepeatQuestsPerLevelElement> MaxRepeatQuestsPerLevel;
    public List<int> BlackMarketRefreshCosts;
    public List<EnchantmentLevelElement> EnchantmentLevelElements;
    public List<EnchantmentMaterialConversionElement> EnchantmentMaterialConversions;
    public List<EnchantmentRestrictionElement> EnchantmentRestrictions;
    public double EnchantmentMaterialPromotionGrantRate;

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        if (componentData.ContainsKey("AttackerTrophyGain"))
        {
            object[] castedList = (componentData["AttackerTrophyGain"] as List<object>).ToArray();
            AttackerTrophyGain = new List<int>();

            foreach (object o in castedList)
            {
                AttackerTrophyGain.Add(Convert.ToInt32(o));
            }
        }

        if (componentData.ContainsKey("FindOpponentCosts"))
        {
            object[] castedList = (componentData["FindOpponentCosts"] as List<object>).ToArray();
            FindOpponentCosts = new List<int>();

            foreach (object o in castedList)
            {
                FindOpponentCosts.Add(Convert.ToInt32(o));
            }
        }

        OpponentFoodCosts = new List<int>();
        if (componentData.ContainsKey("OpponentFoodCosts"))
        {
            object[] castedList = (componentData["OpponentFoodCosts"] as List<object>).ToArray();

            foreach (object o in castedList)
            {
                OpponentFoodCosts.Add(Convert.ToInt32(o));
            }
        }

        TraitBases = new List<int>();
        if (componentData.ContainsKey("TraitBases"))
        {
            object[] castedList = (componentData["TraitBases"] as List<object>).ToArray();

            foreach (object o in castedList)
            {
                TraitBases.Add(Convert.ToInt32(o));
            }
        }

        List<InjuryTimeElement> innerInjuryTimes = new List<InjuryTimeElement>();
        if (componentData.ContainsKey("InjuryTimes"))
        {
            Dictionary<string, object> castedDic = componentData["InjuryTimes"] as Dictionary<string, object>;

            foreach (KeyValuePair<string, object> kvp in castedDic)
            {
                InjuryTimeElement newElement = new InjuryTimeElement();
                newElement.Severity = kvp.Key;
                newElement.TotalTime = Convert.ToInt32(kvp.Value);
                innerInjuryTimes.Add(newElement);
            }
        }
        InjuryTimes = innerInjuryTimes.ToArray();

        List<MPModElement> innerMPMods = new List<MPModElement>();
        if (componentData.ContainsKey("MPMod"))
        {
            Dictionary<string, object> castedDic = componentData["MPMod"] as Dictionary<string, object>;
            
            foreach (KeyValuePair<string, object> kvp in castedDic)
            {
                MPModElement newElement = new MPModElement();
                newElement.Attribute = kvp.Key;
                newElement.Mod = (float)Convert.ToDouble(kvp.Value);
                innerMPMods.Add(newElement);
            }
        }
        MPMods = innerMPMods.ToArray();

        List<ComboBonusElement> innerComboBonuses = new List<ComboBonusElement>();
        if (componentData.ContainsKey("ComboBonus"))
        {
            Dictionary<string, object> castedDic = componentData["ComboBonus"] as Dictionary<string, object>;

            foreach (KeyValuePair<string, object> kvp in castedDic)
            {
                ComboBonusElement newElement = new ComboBonusElement();
                newElement.ComboStep = kvp.Key;
                newElement.Mod = Convert.ToInt32(kvp.Value);
                innerComboBonuses.Add(newElement);
            }
        }
        ComboBonuses = innerComboBonuses.ToArray();

        List<StorageCapacityMapping> innerStorageCapacities = new List<StorageCapacityMapping>();
        if (componentData.ContainsKey("StorageCapacity"))
        {
            Dictionary<string, object> castedDic = componentData["StorageCapacity"] as Dictionary<string, object>;

            foreach (KeyValuePair<string, object> kvp in castedDic)
            {
                StorageCapacityMapping newElement = new StorageCapacityMapping();
                newElement.EntityTemplateId = kvp.Key;
                newElement.Capacity = Convert.ToInt32(kvp.Value);
                innerStorageCapacities.Add(newElement);
            }
        }
        StorageCapacities = innerStorageCapacities.ToArray();

        if (componentData.ContainsKey("ExchangeRates"))
        {
            RawTuning = Json.Serialize(componentData["ExchangeRates"]);
        }else if(componentData.ContainsKey("Resources")){
            RawTuning = Json.Serialize(componentData["Resources"]);
        }
        
        // WorldRequirements, since its dynamic, is manually done here
        WorldRequirements = new List<WorldRequirementElement>();
        if (componentData.ContainsKey("WorldRequirements"))
        {
            Dictionary<string, object> castedDic = componentData["WorldRequirements"] as Dictionary<string, object>;

            foreach (KeyValuePair<string, object> kvp in castedDic)
            {
                Dictionary<string, object> castedInnerDic = kvp.Value as Dictionary<string, object>;
                if(castedInnerDic != null)
                {
                    WorldRequirementElement newElement = new WorldRequirementElement();
                    RequirementCollection newCollection = new RequirementCollection();
                    newCollection.Initialize(castedInnerDic);
                    newElement.Name = kvp.Key;
                    newElement.Requirements = newCollection;
                    WorldRequirements.Add(newElement);
                }
            }
        }

        SigilOptions = new List<string>();
        if (componentData.ContainsKey("SigilOptions"))
        {
            var castedList = componentData["SigilOptions"] as List<object>;
            foreach (object o in castedList)
            {
                SigilOptions.Add(o as string);
            }
        }

        SigilBackgroundColorOptions = new List<string>();
        if (componentData.ContainsKey("SigilBackgroundColorOptions"))
        {
            var castedList = componentData["SigilBackgroundColorOptions"] as List<object>;
            foreach (object o in castedList)
            {
                SigilBackgroundColorOptions.Add(o as string);
            }
        }

        SigilForegroundOptions = new List<string>();
        if (componentData.ContainsKey("SigilForegroundColorOptions"))
        {
            var castedList = componentData["SigilForegroundColorOptions"] as List<object>;
            foreach (object o in castedList)
            {
                SigilForegroundOptions.Add(o as string);
            }
        }

        AvailableRecipes = new List<string>();
        if (componentData.ContainsKey("AvailableRecipes"))
        {
            var castedList = componentData["AvailableRecipes"] as List<object>;
            foreach (object o in castedList)
            {
                AvailableRecipes.Add(o as string);
            }
        }

        BakedContentInvalidations = new List<string>();
        if (componentData.ContainsKey("BakedContentInvalidations"))
        {
            var castedList = componentData["BakedContentInvalidations"] as List<object>;
            foreach (object o in castedList)
            {
                BakedContentInvalidations.Add(o as string);
            }
        }

        // MaxRepeatQuestsPerLevel
        MaxRepeatQuestsPerLevel = new List<MaxRepeatQuestsPerLevelElement>();
        if (componentData.ContainsKey("MaxRepeatQuestsPerLevel"))
        {
            Dictionary<string, object> castedDic = componentData["MaxRepeatQuestsPerLevel"] as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> kvp in castedDic)
            {
                MaxRepeatQuestsPerLevelElement newElement = new MaxRepeatQuestsPerLevelElement();
                newElement.Level = Convert.ToInt32(kvp.Key); // the key is the level it applies to
                newElement.MaxRepeatQuests = Convert.ToInt32(kvp.Value);
                MaxRepeatQuestsPerLevel.Add(newElement);
            }
        }

        BlackMarketRefreshCosts = new List<int>();
        if (componentData.ContainsKey("BlackMarketRefreshCosts"))
        {
            object[] castedList = (componentData["BlackMarketRefreshCosts"] as List<object>).ToArray();

            foreach (object o in castedList)
            {
                BlackMarketRefreshCosts.Add(Convert.ToInt32(o));
            }
        }
        
        EnchantmentMaterialConversions = new List<EnchantmentMaterialConversionElement>();
        if (componentData.ContainsKey("EnchantmentMaterialConversions"))
        {
            object[] castedList = (componentData["EnchantmentMaterialConversions"] as List<object>).ToArray();
            
            foreach (object conversionElement in castedList)
            {
                Dictionary<string, object> conversionElementDic = conversionElement as Dictionary<string, object>;
                
                EnchantmentMaterialConversionElement newElement = new EnchantmentMaterialConversionElement();
                       
                foreach (KeyValuePair<string, object> kvp in conversionElementDic)
                {
                    if(kvp.Key.Equals("Rarity")){
                        newElement.Rarity = kvp.Value as string;
                    }else if(kvp.Key.Equals("Type")){
                        newElement.Type = kvp.Value as string;
                    }else if(kvp.Key.Equals("ConvertedAmountForLevelRange")){
                        List<int> newInnerList = new List<int>();
                        object[] castedInnerList = (kvp.Value as List<object>).ToArray();
                        foreach (object o in castedInnerList)
                        {
                            newInnerList.Add(Convert.ToInt32(o));
                        }
                        newElement.ConvertedAmountForLevelRange = newInnerList;
                    }
                }
                                
                EnchantmentMaterialConversions.Add(newElement);
            }
        }
             
        EnchantmentLevelElements = new List<EnchantmentLevelElement>();

        if (componentData.ContainsKey("EnchantmentLevelElements"))
        {
            object[] castedList = (componentData["EnchantmentLevelElements"] as List<object>).ToArray();

            foreach (object enchantmentLevelElement in castedList)
            {
                Dictionary<string, object> enchantmentLevelDic = enchantmentLevelElement as Dictionary<string, object>;
                
                if(enchantmentLevelDic != null)
                {
                    EnchantmentLevelElement newElement = new EnchantmentLevelElement();
                    
                    foreach (KeyValuePair<string, object> kvp in enchantmentLevelDic)
                    {
                        if(kvp.Key.Equals("Level")){
                            newElement.Level = Convert.ToInt32(kvp.Value);
                        }else if(kvp.Key.Equals("EnchantmentMaterialCost")){
                            newElement.EnchantmentMaterialCost = Convert.ToInt32(kvp.Value);
                        }else if(kvp.Key.Equals("EnchantmentBonus")){
                            newElement.EnchantmentBonus = Convert.ToDouble(kvp.Value);
                        }else if(kvp.Key.Equals("SuccessChance")){
                            newElement.SuccessChance = Convert.ToDouble(kvp.Value);
                        }else if(kvp.Key.Equals("BreakChance")){
                            newElement.BreakChance = Convert.ToDouble(kvp.Value);
                        }
                    }
                    
                    EnchantmentLevelElements.Add(newElement);
                }
            }
        }
        
        EnchantmentRestrictions = new List<EnchantmentRestrictionElement>();
        
        if (componentData.ContainsKey("EnchantmentRestrictions"))
        {
            object[] castedList = (componentData["EnchantmentRestrictions"] as List<object>).ToArray();
            
            foreach (object enchantmentRestrictionEntity in castedList)
            {
                Dictionary<string, object> enchantmentRestrictionElement = enchantmentRestrictionEntity as Dictionary<string, object>;
                
                EnchantmentRestrictionElement newElement = new EnchantmentRestrictionElement();
                       
                foreach (KeyValuePair<string, object> kvp in enchantmentRestrictionElement)
                {
                    if(kvp.Key.Equals("Rarity")){
                        newElement.Rarity = kvp.Value as string;
                    }else if(kvp.Key.Equals("MaxEnchantmentLevel")){
                        newElement.MaxEnchantmentLevel = Convert.ToInt32(kvp.Value);
                    }
                }
                
                EnchantmentRestrictions.Add(newElement);
            }
        }
  
        base.InitializeComponent(entityName, componentData);
    }

    /// <summary>
    /// Linear scan that returns the first element whose Attribute matches exactly; an unknown
    /// attribute yields 0.
    /// </summary>
    public float GetMPMod(string attribute)
    {
        foreach (MPModElement mpMod in MPMods)
        {
            if (mpMod.Attribute == attribute)
            {
                return mpMod.Mod;
            }
        }
        return 0;
    }

    public int GetComboBonus(int step)
    {
        // Combo keys are stored as text such as "3x", so step 3 builds "3x" to compare against
        // each ComboStep; no match returns 0.
        string lookup = step + "x";
        foreach (ComboBonusElement bonus in ComboBonuses)
        {
            if (bonus.ComboStep == lookup)
            {
                return bonus.Mod;
            }
        }
        return 0;
    }

    /// <summary>
    /// Name index built once, on the first GetRequirements call; later changes to
    /// Instance.WorldRequirements are not reflected in it.
    /// </summary>
    private static Dictionary<string, RequirementCollection> m_WorldRequirements;

    public static RequirementCollection GetRequirements(string name)
    {
        if (m_WorldRequirements == null)
        {
            m_WorldRequirements = new Dictionary<string, RequirementCollection>();
            if (Instance.WorldRequirements != null)
            {
                foreach (WorldRequirementElement kvp in Instance.WorldRequirements)
                {
                    // Indexer assignment, so if a name repeats, the later entry replaces the
                    // earlier one instead of throwing.
                    m_WorldRequirements[kvp.Name] = kvp.Requirements;
                }
            }
        }

        if (m_WorldRequirements.ContainsKey(name))
        {
            return m_WorldRequirements[name];
        }

        // Unknown names give null, so callers must check before using the result.
        return null;
    }
}

/// <summary>
/// One named requirement set taken from the WorldRequirements dictionary; entries whose value was
/// not a dictionary were skipped during loading.
/// </summary>
[Serializable]
public class WorldRequirementElement
{
    public string Name;
    public RequirementCollection Requirements;
}

/// <summary>
/// Severity is the data key and TotalTime is its value converted to int.
/// </summary>
[Serializable]
public class InjuryTimeElement
{
    public string Severity;
    public int TotalTime;
}

[Serializable]
public class MPModElement
{
    public string Attribute;
    public float Mod;
}

/// <summary>
/// ComboStep keeps the raw key text (for example "3x") that GetComboBonus builds its lookup string
/// to match.
/// </summary>
[Serializable]
public class ComboBonusElement
{
    public string ComboStep;
    public int Mod;
}

[Serializable]
public class StorageCapacityMapping
{
    public string EntityTemplateId;
    public int Capacity;
}

/// <summary>
/// Level is parsed from the dictionary key string, so a key of "5" gives Level 5.
/// </summary>
[Serializable]
public class MaxRepeatQuestsPerLevelElement
{
    public int Level;
    public int MaxRepeatQuests;
}

/// <summary>
/// ConvertedAmountForLevelRange is filled only when that key is present; otherwise it stays null.
/// </summary>
[Serializable]
public class EnchantmentMaterialConversionElement
{
    public string Rarity;
    public string Type;
    public List<int> ConvertedAmountForLevelRange;
}

/// <summary>
/// Fields whose key is absent from an entry keep their default of 0.
/// </summary>
[Serializable]
public class EnchantmentLevelElement
{
    public int Level;
    public int EnchantmentMaterialCost;
    public double EnchantmentBonus;
    public double SuccessChance;
    public double BreakChance;
}

[Serializable]
public class EnchantmentRestrictionElement
{
    public string Rarity;
    public int MaxEnchantmentLevel;
}
