/*
 * Global registry of game services, cameras and UI roots held in static fields. Four services are
 * created with the class. Every other field stays null until code assigns it, so readers such as
 * BaseAIAction.Update and the AI actions' Init depend on that assignment having run first.
 */
using UnityEngine;


public class ServiceLocator {

    public static VideoAdsManager VideoAds;
    public static IChatManager Chat;
    public static ExperimentManager Experiments;
    /// <summary>
    /// Created with the class, unlike most fields.
    /// </summary>
    public static TextCacheManager Text = new TextCacheManager();
    public static MainGame MainGame;
    public static MonoBehaviour CoroutineEngine;
    public static RootScreenController RootScreen;
    public static GameTime time;
    public static UpdateQueue UpdateQueue;
    public static GuildManager Guilds;
    public static RewardManager Rewards;
    public static ColorManager Color = new ColorManager();
    public static InventoryReportingManager InventoryReportingManager = new InventoryReportingManager();
    public static UserIdentificationManager userIdManager;
    public static MOTDManager MOTDManager;
    public static DailyBonusManager DailyBonusManager;
    public static PersistenceManager persistence;
    public static RaffleTicketManager Raffle;
    public static ExternalInterface ExternalInterface;
    public static BaseScreenController currentScreen;
    /// <summary>
    /// The AI actions use this to load a fallback template when an entity has no AI config.
    /// </summary>
    public static EntityTemplateManager EntityTemplates;
    public static TransactionManager TransactionManager;
    public static ReadOnlyTransactionManager ReadOnlyTransactionManager;
    public static ShaderManager ShaderManager;
    public static PushNotifManager PushNotifManager;
    public static RecordingManager RecordingManager;
    public static AchievementManager AchievementManager;
    public static LtoManager LtoManager;
    public static GearManager GearManager;
    public static TriggerManager TriggerManager;
    public static UIHookManager UIHookManager;
    public static RecruitmentManager RecruitmentManager;
    public static HospitalManager HospitalManager;
    public static PvpCraftingManager PvpCraftingManager;
    public static HeroManager HeroManager;
    public static InboxManager Inbox;
    public static EventManager EventManager;
    public static LoadingScreen LoadingScreen;
    public static SceneManager SceneManager;
    public static LocalNotifManager LocalNotifManager;
    public static GuildLevelCurveManager GuildLevelCurveManager;
    public static VipManager VipManager;
    public static PvpManager PvpManager;
    /// <summary>
    /// Read by every AI action tick: a BattleSpeed of 0 stops all action clocks, and values below 1
    /// slow them. The hero routine also idles when isActive is false.
    /// </summary>
    public static CombatManager CombatManager;
    public static GameTuningManager GameTuningManager;
    public static AppReviewManager AppReview;
    public static SoundManager SoundManager;
    public static PremiumCurrencyManager PremiumCurrencyManager;
    public static CurrencyExchangeManager CurrencyExchange;
    public static JSONCacheManager JSONCache;
    public static AudioClipRegistry AudioClipRegistry;
    public static BuffManager BuffManager = new BuffManager();
    public static ResourceCache ResourceCache;
    
    public static TitleScene TitleScene;
    public static MultiObjectPoolManager MultiObjectPoolManager;

    public static IIAPManager IAP;
    public static IExtLeaderboardManager ExternalLeaderboards;
    public static IExtPersistManager ExternalPersistence;
    public static UIManager UIManager;
    public static QuestManager QuestManager;
    public static QuestCollectionManager QuestCollectionManager;
    public static JobManager JobManager;
    public static BlackMarketManager BlackMarketManager;
    public static BlackMarketEventManager BlackMarketEventManager;
    public static EnchantmentManager EnchantmentManager;
    public static UICamera HUDCamera;
    public static tk2dCamera GameboardCamera;
    public static tk2dCamera BlurCamera;
    public static tk2dCamera BoardUICamera;
    public static UICamera DialogCamera;
    public static tk2dCamera Dialog2Camera;
    public static tk2dCamera Dialog3Camera;
    public static tk2dCamera ToasterCamera;
    public static tk2dCamera SpotlightCamera;
    public static tk2dCamera SlideOutCamera;
    public static tk2dCamera SlideOutMaskCamera;
    public static tk2dCamera LoadingScreenCamera;
    public static tk2dCamera TOPCamera;
    public static tk2dSprite GameboardAlpha;
    public static tk2dSprite GameboardAdditive;
    public static tk2dSprite GameboardSpotlight;
    public static GameObject GameboardUIRoot;
    public static GameObject HUDUIRoot;
    public static GameObject OverlayUIRoot;
    public static StatsManager Stats;
    public static GrowthCurveManager GrowthCurveManager;
    public static PlatformGamingNetworkManager PlatformGamingNetworkManager;
    public static ShopManager ShopManager;


    /// <summary>
    /// Every member is static, so an instance carries no state.
    /// </summary>
    public ServiceLocator() {
    }

}
