/*
 * Maps the component names used in template data to component types, so that a name read from data
 * can become a type to add. GetComponent builds the name table on first use and answers hits from
 * it. On a miss it checks a second table of names that map to no type: those return null quietly,
 * and any other miss logs a warning and also returns null. Both tables live in static fields and
 * are filled lazily, so no setup call is needed first.
 */
using System;
using System.Collections.Generic;

public class ComponentRegistry
{
	/// <summary>
	/// Name-to-type table, null until GenerateRegistry runs. Keys use the default string comparer,
	/// so lookups are case-sensitive: "combat" does not match "Combat".
	/// </summary>
	static Dictionary<string, Type> m_Registry;
	/// <summary>
	/// Only the keys are read; GetComponent never consults the int values.
	/// </summary>
	static Dictionary<string, int> m_BlacklistRegistry;

	/// <summary>
	/// Replaces the table with a new one on each call rather than adding to the existing one.
	/// Dictionary.Add throws on a repeated key, so each name must appear only once in the list
	/// below.
	/// </summary>
	public static void GenerateRegistry()
	{
		m_Registry = new Dictionary<string, Type>();
		// A new component type needs an entry here under the exact key used in template Components
		// data, or lookups for it log a warning and return null.
		m_Registry.Add ("Base", typeof(BaseComponent));
		m_Registry.Add ("Achievement", typeof(AchievementComponent));
		m_Registry.Add ("Animation", typeof(AnimationComponent));
		m_Registry.Add ("Asset", typeof(AssetComponent));
		m_Registry.Add ("BlackMarket", typeof(BlackMarketComponent));
		m_Registry.Add ("BlackMarketCollection", typeof(BlackMarketCollectionComponent));
		m_Registry.Add ("BlackMarketEventCollection", typeof(BlackMarketEventCollectionComponent));
		m_Registry.Add ("Bless", typeof(BlessComponent));
		m_Registry.Add ("BuildingEnergy", typeof(BuildingEnergyComponent));
		m_Registry.Add ("Cauldron", typeof(CauldronComponent));
		m_Registry.Add ("CharacterAudio", typeof(CharacterAudioComponent));
		m_Registry.Add ("Collection", typeof(CollectionComponent));
		m_Registry.Add ("Combat", typeof(CombatComponent));
		m_Registry.Add ("CombatAI", typeof(CombatAIComponent));
		m_Registry.Add ("CombatAction", typeof(CombatActionComponent));
		m_Registry.Add ("CombatEntry", typeof(CombatEntryComponent));
		m_Registry.Add ("CreatureRig", typeof(CreatureRigComponent));
		m_Registry.Add ("DailyBonus", typeof(DailyBonusComponent));
		m_Registry.Add ("DailyMessage", typeof(DailyMessageComponent));
		m_Registry.Add ("Defensive", typeof(DefensiveComponent));
		m_Registry.Add ("Enchantment", typeof(EnchantmentComponent));
		m_Registry.Add ("EnchantmentMaterial", typeof(EnchantmentMaterialComponent));
		m_Registry.Add ("EnchantmentModifier", typeof(EnchantmentModifierComponent));
		m_Registry.Add ("Event", typeof(EventComponent));
		m_Registry.Add ("EventState", typeof(EventStateComponent));
		m_Registry.Add ("Excavate", typeof(ExcavateComponent));
		m_Registry.Add ("Fixture", typeof(FixtureComponent));
		m_Registry.Add ("Forge", typeof(ForgeComponent));
		m_Registry.Add ("Formation", typeof(FormationComponent));
		m_Registry.Add ("Fx", typeof(FxComponent));
		m_Registry.Add ("GenericData", typeof(GenericDataComponent));
		m_Registry.Add ("GlobalBuff", typeof(GlobalBuffComponent));
		m_Registry.Add ("GrowthCurve", typeof(GrowthCurveComponent));
		m_Registry.Add ("GuildLevelCurve", typeof(GuildLevelCurveComponent));
		m_Registry.Add ("GuildManagement", typeof(GuildManagementComponent));
		m_Registry.Add ("Harvest", typeof(HarvestComponent));
		m_Registry.Add ("HeroTrain", typeof(HeroTrainComponent));
		m_Registry.Add ("HeroAppearance", typeof(HeroAppearanceComponent));
		m_Registry.Add ("HeroNaming", typeof(HeroNamingComponent));
		m_Registry.Add ("HitArea", typeof(HitAreaComponent));
		m_Registry.Add ("Hospital", typeof(HospitalComponent));
		m_Registry.Add ("Icon", typeof(IconComponent));
		m_Registry.Add ("InAppPurchase", typeof(InAppPurchaseComponent));
		m_Registry.Add ("Info", typeof(InfoComponent));
		m_Registry.Add ("Item", typeof(ItemComponent));
		m_Registry.Add ("Job", typeof(JobComponent));
		m_Registry.Add ("JobGroup", typeof(JobGroupComponent));
		m_Registry.Add ("JuiceboxGameObject", typeof(JuiceboxGameObjectComponent));
		m_Registry.Add ("LevelCurve", typeof(LevelCurveComponent));
		m_Registry.Add ("LevelUp", typeof(LevelUpComponent));
		m_Registry.Add ("LimitedTimeOffer", typeof(LimitedTimeOfferComponent));
		m_Registry.Add ("LimitedTimeOfferSet", typeof(LimitedTimeOfferSetComponent));
		m_Registry.Add ("Localization", typeof(LocalizationComponent));
		m_Registry.Add ("Loot", typeof(LootComponent));
		m_Registry.Add ("Market", typeof(MarketComponent));
		m_Registry.Add ("MasterTuning", typeof(MasterTuningComponent));
		m_Registry.Add ("Mission", typeof(MissionComponent));
		m_Registry.Add ("MorphableBuilding", typeof(MorphableBuildingComponent));
		m_Registry.Add ("Narrative", typeof(NarrativeComponent));
		m_Registry.Add ("Processing", typeof(ProcessingComponent));
		m_Registry.Add ("PvpCrafting", typeof(PvpCraftingComponent));
		m_Registry.Add ("PvpUnit", typeof(PvpUnitComponent));
		m_Registry.Add ("Quest", typeof(QuestComponent));
		m_Registry.Add ("QuestCollection", typeof(QuestCollectionComponent));
		m_Registry.Add ("QuestSuccess", typeof(QuestSuccessComponent));
		m_Registry.Add ("Research", typeof(ResearchComponent));
		m_Registry.Add ("ResearchContainer", typeof(ResearchContainerComponent));
		m_Registry.Add ("Recruitment", typeof(RecruitmentComponent));
		m_Registry.Add ("RecruitmentTable", typeof(RecruitmentTableComponent));
		m_Registry.Add ("Resource", typeof(ResourceComponent));
		m_Registry.Add ("ResourceProtection", typeof(ResourceProtectionComponent));
		m_Registry.Add ("Rig", typeof(RigComponent));
		m_Registry.Add ("Roll", typeof(RollComponent));
		m_Registry.Add ("ScratchCard", typeof(ScratchCardComponent));
		m_Registry.Add ("Shop", typeof(ShopComponent));
		m_Registry.Add ("ShopConfiguration", typeof(ShopConfigurationComponent));
		m_Registry.Add ("ShopItemConfiguration", typeof(ShopItemConfigurationComponent));
		m_Registry.Add ("Sound", typeof(SoundComponent));
		m_Registry.Add ("Statistics", typeof(StatisticsComponent));
		m_Registry.Add ("Storage", typeof(StorageComponent));
		m_Registry.Add ("StoreFront", typeof(StoreFrontComponent));
		m_Registry.Add ("Subscription", typeof(SubscriptionComponent));
		m_Registry.Add ("TimedContent", typeof(TimedContentComponent));
		m_Registry.Add ("Trait", typeof(TraitComponent));
		m_Registry.Add ("Trigger", typeof(TriggerComponent));
		m_Registry.Add ("UIHook", typeof(UIHookComponent));
		m_Registry.Add ("Upgrade", typeof(UpgradeComponent));
	}

	/// <summary>
	/// GetComponent treats the names here as expected misses: they return null without a warning,
	/// so the caller skips them.
	/// </summary>
	public static void GenerateBlacklistRegistry()
	{
		m_BlacklistRegistry = new Dictionary<string, int>();
		m_BlacklistRegistry.Add("Ability", 1);
		m_BlacklistRegistry.Add("Gratis", 1);
		m_BlacklistRegistry.Add("Injury", 1);
	}

	/// <summary>
	/// Returns the registered type for the name, or null when none is registered. A null name makes
	/// ContainsKey throw ArgumentNullException.
	/// </summary>
	public static Type GetComponent(string componentType)
	{
		// The first lookup pays the cost of filling the table.
		if(m_Registry == null)
		{
			GenerateRegistry();
		}

		if(m_Registry.ContainsKey(componentType))
		{
			return m_Registry[componentType];
		}
		else
		{
			// The blacklist is built only on the first miss, so lookups that always hit never
			// create it.
			if(m_BlacklistRegistry == null)
			{
				GenerateBlacklistRegistry();
			}

			// Example: "Injury" is absent from the registry but present here, so it returns null
			// with no log output.
			if(m_BlacklistRegistry.ContainsKey(componentType))
			{
				//Don't print an error, just return null
				return null;
			}
			// Reached for any name that is neither registered nor blacklisted, such as a
			// misspelled key like "Combatt". The caller still gets null.
			GameLog.warn("Couldn't find a component of type " + componentType + " this needs to be added to the component registry!!!");
			return null;
		}
	}
}
