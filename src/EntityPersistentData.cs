/*
 * Holds an entity's saved per-component state and builds it from a server dictionary, from a
 * template GameObject, or from both. LoadFromServer reads the two id fields and hands the
 * "PersistentData" subtree to Load. Load replaces each section whose key is present and non-null.
 * Initialize then creates only the sections that are still null, most of them only when the
 * template carries the matching component, so calling it after Load keeps the loaded state. Most
 * sections get this object as their owner through Data or LoadPersistentData. The lookup
 * properties and label methods resolve the template from EntityTemplateId each time they run.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[System.Serializable]
public class EntityPersistentData
{
    /// <summary>
    /// Initialize creates this section without checking the template, as it does for Blessing,
    /// Fixture, LevelUp and Stats.
    /// </summary>
    public CauldronData Cauldron;

    public DefensiveData Defensive;
    public PvpCraftingData PvpCrafting;

    public FixtureData Fixture;
    public BuildingEnergyData BuildingEnergy;
    public BlessComponentData Blessing;
    public HarvestData Harvest;
    public HospitalData Hospital;
    public JobData Job;
    public LevelUpData LevelUp;
    public ProcessingData Processing;
    public QuestData Quest;
    public RecruitmentData Recruitment;
    public ResearchContainerData Research;
    public MorphableBuildingData MorphableBuilding;
    public EventStateData EventState;
    public ResourceData Resource;
    public StatisticsData Stats;
    public StorageData Storage;
    /// <summary>
    /// Only Load sets this section; Initialize never creates it.
    /// </summary>
    public TransientData Transient;
    public UpgradeData Upgrade;

    /// <summary>
    /// Comes from the server "Name" key, or from the template in Initialize; EntityTemplate,
    /// Inherits, AllStats and the label methods look up the template by it.
    /// </summary>
    public string EntityTemplateId;
    /// <summary>
    /// Taken from "InstanceId"; Load passes it when registering hospital and PvpCrafting sections,
    /// so it is set before Load runs, and EntityIdCheckSum parses it as a GUID.
    /// </summary>
    public string EntityId;

    public static EntityPersistentData LoadFromServer( Dictionary<string, object> raw )
    {
        EntityPersistentData ret = new EntityPersistentData();
        ret.EntityTemplateId = raw.SafeGetString( "Name" );
        ret.EntityId = raw.SafeGetString( "InstanceId" );

        // Without a "PersistentData" key the result carries only the two ids, and every section
        // stays null until Initialize runs.
        if( raw.ContainsKey( "PersistentData" ) )
        {
            ret.Load( raw.GetSubtree( "PersistentData" ) );
        }

        return ret;
    }

    /// <summary>
    /// et may be null; then only Cauldron, Blessing, Fixture, LevelUp and a default Stats are
    /// created, and EntityTemplateId keeps its value.
    /// </summary>
    public void Initialize( GameObject et )
    {
        if( Cauldron == null )
        {
            Cauldron = new CauldronData();
            Cauldron.Data = this;
        }
        if( Blessing == null )
        {
            Blessing = new BlessComponentData { Data = this };
        }
        if( Fixture == null )
        {
            Fixture = new FixtureData { Data = this };
        }

        if( Harvest == null && et != null && et.HasComponent<HarvestComponent>() )
        {
            Harvest = new HarvestData();
            // Stores the projected server time in seconds as a double, e.g. 1500 ms becomes 1.5,
            // as the new section's last harvest time.
            Harvest.LastHarvestTime = ServiceLocator.time.projectedServerTimeInMilliseconds/1000d;
            Harvest.Data = this;
        }
        if( Hospital == null && et != null && et.HasComponent<HospitalComponent>() )
        {
            Hospital = new HospitalData
            {
                HospitalBeds = new Dictionary<string, int>(),
                Data = this
            };
        }
        if( MorphableBuilding == null && et != null && et.HasComponent<MorphableBuildingComponent>() )
            MorphableBuilding = new MorphableBuildingData();

        if( EventState == null && et != null && et.HasComponent<EventStateComponent>() )
            EventState = new EventStateData();

        if( BuildingEnergy == null && et != null && et.HasComponent<BuildingEnergyComponent>() )
        {
            BuildingEnergy = new BuildingEnergyData();
            BuildingEnergy.Init( et.GetComponent<BuildingEnergyComponent>() );
            BuildingEnergy.Data = this;
        }

        if( Job == null && et != null && et.HasComponent<JobComponent>() )
        {
            Job = new JobData();
            Job.Data = this;
        }

        if( Research == null && et != null && et.HasComponent<ResearchContainerComponent>() )
        {
            Research = new ResearchContainerData();
            Research.Init();
            Research.Data = this;
        }
        if( Quest == null && et != null && et.HasComponent<QuestComponent>() )
        {
            Quest = new QuestData();
            Quest.QuestHeroes = new List<string>();
            Quest.QuestProgress = new Dictionary<string, int>();
            Quest.Data = this;
        }
        if( Defensive == null && et != null && et.HasComponent<DefensiveComponent>() )
        {
            Defensive = new DefensiveData();
            Defensive.Data = this;
        }
        if( PvpCrafting == null && et != null && et.HasComponent<PvpCraftingComponent>() )
        {
            PvpCrafting = new PvpCraftingData();
            PvpCrafting.Init();
            PvpCrafting.Data = this;
        }
        if( Recruitment == null && et != null && et.HasComponent<RecruitmentComponent>() )
        {
            Recruitment = new RecruitmentData();
            Recruitment.Data = this;
        }
        if( Resource == null && et != null && et.HasComponent<ResourceComponent>() )
        {
            Resource = new ResourceData();
            Resource.Data = this;
        }
        if( Storage == null && et != null && et.HasComponent<StorageComponent>() )
        {
            Storage = new StorageData();
            Storage.Init();
            Storage.Data = this;
        }
        if( Processing == null && et != null && et.HasComponent<ProcessingComponent>() )
        {
            Processing = new ProcessingData();
            Processing.Init();
            Processing.Data = this;
        }
        if( LevelUp == null )
        {
            LevelUp = new LevelUpData();
            LevelUp.Data = this;
        }
        // Stats is always created; the template defaults below apply only when et is present and
        // carries a StatisticsComponent, and the template id at the end is likewise taken only from a non-null et.
        if( Stats == null )
        {
            Stats = new StatisticsData();
            if( et != null && et.HasComponent<StatisticsComponent>() )
            {
                StatisticsComponent stats = et.GetComponent<StatisticsComponent>();
                // Six empty equipment slots, matching the six enchantment levels set two lines
                // below.
                Stats.CurrentEquipment = new List<string>( new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty } );
                Stats.HairType = 1;
                Stats.EvolveLevel = 1;
                Stats.EnchantmentLevels = new int[6] { 0, 0, 0, 0, 0, 0 };
                Stats.Traits = new Dictionary<string, int>();
                // Only the first equipment level's TraitUnlock is granted, at rank 1; with a null
                // or empty EquipmentLevels the trait map stays empty.
                if( stats.EquipmentLevels != null && stats.EquipmentLevels.Length > 0 )
                {
                    Stats.Traits.Add( stats.EquipmentLevels[0].TraitUnlock, 1 );
                }
            }
            Stats.Data = this;
        }
        if( Upgrade == null && et != null && et.HasComponent<UpgradeComponent>() )
        {
            Upgrade = new UpgradeData();
            Upgrade.UpgradeLevel = 0;
            Upgrade.Data = this;
        }

        // When et is given, its template id overwrites any id read from the server.
        if( et != null )
            EntityTemplateId = et.GetEntityTemplateId();
    }

    /// <summary>
    /// A null componentData changes nothing, and absent or null keys leave current sections
    /// untouched. A value that is not a Dictionary&lt;string, object&gt; reaches LoadPersistentData
    /// as null through the as cast.
    /// </summary>
    public void Load( Dictionary<string, object> componentData )
    {
        if( componentData != null && componentData.ContainsKey( "Cauldron" ) && componentData[ "Cauldron" ] != null )
        {
            Cauldron = new CauldronData();
            Cauldron.LoadPersistentData( componentData[ "Cauldron" ] as Dictionary<string, object>, this );
        }
        if( componentData != null && componentData.ContainsKey( "Blessing" ) && componentData[ "Blessing" ] != null )
        {
            Blessing = new BlessComponentData();
            Blessing.LoadPersistentData( componentData[ "Blessing" ] as Dictionary<string, object>, this );
        }
        if( componentData != null && componentData.ContainsKey( "Defensive" ) && componentData[ "Defensive" ] != null )
        {
            Defensive = new DefensiveData();
            Defensive.LoadPersistentData( componentData[ "Defensive" ] as Dictionary<string, object>, this );
        }
        if( componentData != null && componentData.ContainsKey( "PvpCrafting" ) && componentData[ "PvpCrafting" ] != null )
        {
            PvpCrafting = new PvpCraftingData();
            PvpCrafting.LoadPersistentData( componentData[ "PvpCrafting" ] as Dictionary<string, object>, this );
            // Registers this entity id with the PvpCrafting manager, as is done for hospitals
            // below, so EntityId must already hold the server id.
            ServiceLocator.PvpCraftingManager.RegisterWarCollege( EntityId );
        }
        if( componentData != null && componentData.ContainsKey( "Fixture" ) && componentData[ "Fixture" ] != null )
        {
            Fixture = new FixtureData();
            Fixture.LoadPersistentData( componentData[ "Fixture" ] as Dictionary<string, object>, this );
        }
        if( componentData != null && componentData.ContainsKey( "MorphableBuilding" ) && componentData[ "MorphableBuilding" ] != null )
        {
            MorphableBuilding = new MorphableBuildingData();
            MorphableBuilding.LoadPersistentData( componentData[ "MorphableBuilding" ] as Dictionary<string, object>, this );
        }

        if( componentData != null && componentData.ContainsKey( "EventState" ) && componentData[ "EventState" ] != null )
        {
            EventState = new EventStateData();
            EventState.LoadPersistentData( componentData[ "EventState" ] as Dictionary<string, object>, this );
        }

        if( componentData != null && componentData.ContainsKey( "Harvest" ) && componentData[ "Harvest" ] != null )
        {
            Harvest = new HarvestData();
            Harvest.LoadPersistentData( componentData[ "Harvest" ] as Dictionary<string, object>, this );
        }
        if( componentData != null && componentData.ContainsKey( "Job" ) && componentData[ "Job" ] != null )
        {
            Job = new JobData();
            Job.LoadPersistentData( componentData[ "Job" ] as Dictionary<string, object>, this );
        }
        if( componentData != null && componentData.ContainsKey( "BuildingEnergy" ) && componentData[ "BuildingEnergy" ] != null )
        {
            BuildingEnergy = new BuildingEnergyData();
            BuildingEnergy.LoadPersistentData( componentData[ "BuildingEnergy" ] as Dictionary<string, object>, this );
        }
        if( componentData != null && componentData.ContainsKey( "Hospital" ) && componentData[ "Hospital" ] != null )
        {
            Hospital = new HospitalData();
            Hospital.LoadPersistentData( componentData[ "Hospital" ] as Dictionary<string, object>, this );
            // make sure to register this building as a valid hospital building
            ServiceLocator.HospitalManager.RegisterHospital( EntityId );
        }
        if( componentData != null && componentData.ContainsKey( "LevelUp" ) && componentData[ "LevelUp" ] != null )
        {
            LevelUp = new LevelUpData();
            LevelUp.LoadPersistentData( componentData[ "LevelUp" ] as Dictionary<string, object>, this );
        }
        if( componentData != null && componentData.ContainsKey( "Quest" ) && componentData[ "Quest" ] != null )
        {
            Quest = new QuestData();
            Quest.LoadPersistentData( componentData[ "Quest" ] as Dictionary<string, object>, this );
        }
        if( componentData != null && componentData.ContainsKey( "Recruitment" ) && componentData[ "Recruitment" ] != null )
        {
            Recruitment = new RecruitmentData();
            Recruitment.LoadPersistentData( componentData[ "Recruitment" ] as Dictionary<string, object>, this );
        }
        if( componentData != null && componentData.ContainsKey( "Resource" ) && componentData[ "Resource" ] != null )
        {
            Resource = new ResourceData();
            Resource.LoadPersistentData( componentData[ "Resource" ] as Dictionary<string, object>, this );
        }
        // The server key is "Statistics" while the field is named Stats.
        if( componentData != null && componentData.ContainsKey( "Statistics" ) && componentData[ "Statistics" ] != null )
        {
            Stats = new StatisticsData();
            Stats.LoadPersistentData( componentData[ "Statistics" ] as Dictionary<string, object>, this );
        }
        if( componentData != null && componentData.ContainsKey( "Storage" ) && componentData[ "Storage" ] != null )
        {
            Storage = new StorageData();
            Storage.LoadPersistentData( componentData[ "Storage" ] as Dictionary<string, object>, this );
        }
        if( componentData != null && componentData.ContainsKey( "Transient" ) && componentData[ "Transient" ] != null )
        {
            Transient = new TransientData();
            Transient.LoadPersistentData( componentData[ "Transient" ] as Dictionary<string, object>, this );
        }
        if( componentData != null && componentData.ContainsKey( "Processing" ) && componentData[ "Processing" ] != null )
        {
            Processing = new ProcessingData();
            Processing.LoadPersistentData( componentData[ "Processing" ] as Dictionary<string, object>, this );
        }
        // The server key is "ResearchContainer" while the field is named Research.
        if( componentData != null && componentData.ContainsKey( "ResearchContainer" ) && componentData[ "ResearchContainer" ] != null )
        {
            Research = new ResearchContainerData();
            Research.LoadPersistentData( componentData[ "ResearchContainer" ] as Dictionary<string, object>, this );
        }
        if( componentData != null && componentData.ContainsKey( "Upgrade" ) && componentData[ "Upgrade" ] != null )
        {
            Upgrade = new UpgradeData();
            Upgrade.LoadPersistentData( componentData[ "Upgrade" ] as Dictionary<string, object>, this );
        }
    }

    /// <summary>
    /// Returns a non-negative hash of the EntityId.
    /// </summary>
    /// <value>The entity identifier checksum.</value>
    public int EntityIdCheckSum
    {
        // new Guid throws when EntityId is null or not a GUID string.
        get { return Mathf.Abs( new System.Guid( EntityId ).GetHashCode() ); }
    }

    public GameObject EntityTemplate
    {
        get
        {
            // The template is looked up again on every read rather than cached, so Inherits and
            // AllStats repeat this lookup on each call.
            return ServiceLocator.EntityTemplates.getEntityTemplateByName( EntityTemplateId, false );
        }
    }

    public string Inherits
    {
        get
        {
            return EntityTemplate.GetComponent<JuiceboxGameObjectComponent>().Inherits;
        }
    }

    public Dictionary<string, Dictionary<string, float>> AllStats
    {
        get
        {
            // Display values come from the template's StatisticsComponent applied to this entity's
            // own Stats.
            return EntityTemplate.GetComponent<StatisticsComponent>().GetAllStatsForDisplay( Stats );
        }
    }

    /// <summary>
    /// Gets the class name and entity name as a label, preferring the custom name.
    /// Format is [class name]: [custom name if present | name]
    /// </summary>
    /// <returns>The name and class label.</returns>
    public string GetClassAndNameLabel()
    {
        string className = JB.Loc( EntityTemplateId, "Classes" );
        // A custom name equal to the localized class name falls back to the "_name" key, so the
        // label never reads like "Knight: Knight".
        if( !string.IsNullOrEmpty( Stats.CustomName ) && !string.Equals( Stats.CustomName, className ) )
        {
            className = className + ": " + Stats.CustomName;
        }
        else
        {
            className = className + ": " + JB.Loc( EntityTemplateId + "_name", "Classes" );
        }
        return className;
    }

    /// <summary>
    /// Gets the name from the persistant data, preferring the custom name.
    /// </summary>
    /// <returns>The name label.</returns>
    public string GetNameLabel()
    {
        // Unlike GetClassAndNameLabel, this returns the custom name even when it equals the class
        // name.
        return !string.IsNullOrEmpty( Stats.CustomName ) ? Stats.CustomName : JB.Loc( EntityTemplateId + "_name", "Classes" );
    }

    public string GetLevelLabel()
    {
        // The "N0" format adds group separators, e.g. 1200 becomes "1,200" in an English culture,
        // before the level and the class name fill the "level_class_label" text.
        return JB.LocWithParams( "level_class_label", Hash.Create( "level", Stats.Level.ToString( "N0" ), "class", JB.Loc( EntityTemplateId, "Classes" ) ) );
    }

    /// <summary>
    /// Determines whether this entity has an inactive EventState.
    /// </summary>
    public bool HasInactiveEventState()
    {
        // Returns false when there is no EventState or no EventId, and true only when an id is set
        // and the event manager reports that event inactive.
        return EventState != null && !string.IsNullOrEmpty( EventState.EventId ) && !ServiceLocator.EventManager.IsEventActive( EventState.EventId );
    }
}
