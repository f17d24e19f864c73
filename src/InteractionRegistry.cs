/*
 * Maps each building component type to the interaction type that handles it. The table is built on
 * the first lookup, or whenever GenerateRegistry is called, which replaces it entirely.
 * GetInteraction returns the interaction type registered for an exact component type, or null when
 * there is none.
 */
using System;
using System.Collections.Generic;

public class InteractionRegistry
{
    /// <summary>
    /// Static and shared by all callers; it stays null until GenerateRegistry runs.
    /// </summary>
    private static Dictionary<Type, Type> m_Registry;

    public InteractionRegistry ()
    {

    }

    /// <summary>
    /// Builds a new dictionary with 24 pairs. Dictionary.Add throws on a duplicate key, so each
    /// component type can appear only once.
    /// </summary>
    public static void GenerateRegistry()
    {
        m_Registry = new Dictionary<Type, Type>();
        m_Registry.Add(typeof(BaseComponent),              typeof(BaseInteraction) );
        m_Registry.Add(typeof(BlessComponent),             typeof(BlessInteraction) );
        m_Registry.Add(typeof(BlackMarketComponent),       typeof(BlackMarketInteraction));
        m_Registry.Add(typeof(BuildingEnergyComponent),    typeof(BuildingEnergyInteraction) );
        m_Registry.Add(typeof(CauldronComponent),          typeof(CauldronInteraction) );
        m_Registry.Add(typeof(DefensiveComponent),         typeof(DefensiveInteraction) );
        m_Registry.Add(typeof(ForgeComponent),             typeof(ForgeInteraction) );
        m_Registry.Add(typeof(EnchantmentComponent),       typeof(EnchantmentInteraction) );
        m_Registry.Add(typeof(HarvestComponent),           typeof(HarvestInteraction) );
        m_Registry.Add(typeof(HospitalComponent),          typeof(HospitalInteraction) );
        m_Registry.Add(typeof(InfoComponent),              typeof(InfoInteraction) );
        m_Registry.Add(typeof(GuildManagementComponent),   typeof(GuildManagementInteraction) );
        m_Registry.Add(typeof(GlobalBuffComponent),        typeof(GlobalBuffBuildingInteraction) );
        m_Registry.Add(typeof(MorphableBuildingComponent), typeof(MorphableBuildingInteraction) );        
        m_Registry.Add(typeof(ProcessingComponent),        typeof(ProcessingInteraction) );
        m_Registry.Add(typeof(StoreFrontComponent),        typeof(StoreFrontInteraction) );
        m_Registry.Add(typeof(PvpCraftingComponent),       typeof(PvpCraftingInteraction) );
        m_Registry.Add(typeof(ResearchContainerComponent), typeof(ResearchContainerInteraction) );
        m_Registry.Add(typeof(RecruitmentComponent),       typeof(RecruitmentInteraction) );
        m_Registry.Add(typeof(RigComponent),               typeof(RigInteraction) );
        m_Registry.Add(typeof(StorageComponent),           typeof(StorageInteraction) );
        m_Registry.Add(typeof(UpgradeComponent),           typeof(UpgradeInteraction) );        
        // HeroTrainComponent maps to TrainingInteraction; the names of these pairs do not have to
        // match.
        m_Registry.Add(typeof(HeroTrainComponent),         typeof(TrainingInteraction));
        m_Registry.Add(typeof(EventStateComponent),        typeof(EventStateInteraction));
    }


    /// <summary>
    /// Lookup uses the exact Type as the key, so a subclass of a registered component returns null
    /// unless it is registered itself.
    /// </summary>
    public static Type GetInteraction (Type componentType)
    {
        if(m_Registry == null)
        {
            GenerateRegistry();
        }

        if ( m_Registry.ContainsKey(componentType) )
        {
            return m_Registry[componentType];
        }

        return null;
    }
}
