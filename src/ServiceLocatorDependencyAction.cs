/*
 * Creates and registers the game's manager services in ServiceLocator, in the order their setup
 * calls need. It lists no dependencies, so it can run first, and other startup actions name it as
 * a dependency. On a device whose stored DEV_DEVICE property is "TRUE", it switches the client to
 * the staging environment and asks the player whether to stay there. Managers that may already
 * exist from an earlier run, the recording manager and the object pool, are cleared or replaced
 * rather than stacked. The executor is notified at the very end, once every service is in place.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ServiceLocatorDependencyAction : IDependencyAction
{
    #region IDependencyAction
    private DependencyExecutor m_executor;
    public DependencyExecutor Executor
    {
        get { return m_executor; }
        set { m_executor = value; }
    }

    public string Name
    {
        get { return "ServiceLocatorDependencyAction"; }
    }

    public string FriendlyName
    {
        get { return "Initializing Services"; }
    }

    public List<string> Dependencies
    {
        get
        {
            List<string> result = new List<string>();
            return result;
        }
    }

    public void Execute()
    {
        //Setup any manager service objects
        GameObject cmObject = new GameObject("ChatManager");

        // The flag picks which of two chat components is attached to the same "ChatManager"
        // object.
        if(GameConstants.USE_PUBNUB_CHAT)
        {
            ServiceLocator.Chat = cmObject.AddComponent<PubChatManager>();
        }
        else
        {
            ServiceLocator.Chat = cmObject.AddComponent<ChatManager>();
        }

        ServiceLocator.ResourceCache.init();

        ServiceLocator.persistence = new PersistenceManager();
        // Persistence must be initialised before getProperty, because the dev-device check reads
        // from it.
        ServiceLocator.persistence.init();

        string isDevClient = ServiceLocator.persistence.getProperty("DEV_DEVICE");
        if (isDevClient == "TRUE")
        {
            GameLog.warn("ServiceLocatorDependencyAction: got dev device, setting up staging not prod.");
            // A configured override URL takes precedence; otherwise the fixed staging URL is used.
            GameConstants.BASE_SERVER_URL = GameConstants.BASE_SERVER_URL_OVERRIDE ?? "https://api-staging.game.example/";
            GameConstants.IS_STAGE_DEVICE = true;
            GameEnvironment.ENVIRONMENT = "staging";
            GameConstants.ENABLE_DEV_PANEL = true;
            
            OneButtonPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
            // The popup offers "Exit Staging", which calls ExitStaging on MainGame, or "Continue",
            // which keeps the staging settings made above.
            popup.Setup2Buttons("Select Environment", "Continue on Staging?", "Exit Staging", "Continue", ServiceLocator.MainGame, "ExitStaging", null);
        }

        // On a repeat run the existing RecordingManager is cleared and kept, instead of being
        // replaced.
        if(ServiceLocator.RecordingManager == null)
        {
            ServiceLocator.RecordingManager = new RecordingManager();
            ServiceLocator.RecordingManager.Init();
        }
        else
        {
            ServiceLocator.RecordingManager.Clear();
        }

        //we need to get the readonly transaction setup before the transaction manager is setup
        ServiceLocator.ReadOnlyTransactionManager = new ReadOnlyTransactionManager();
        ServiceLocator.ReadOnlyTransactionManager.Init();

        //user identification has to be setup early
        ServiceLocator.userIdManager = new UserIdentificationManager();

        //setup the shader manager
        ServiceLocator.ShaderManager = new ShaderManager();
        ServiceLocator.ShaderManager.Init();

        //this is more for testing, but normal transactions need to be setup before we initiate user identification
        ServiceLocator.TransactionManager = new TransactionManager();
        ServiceLocator.TransactionManager.Init();

        ServiceLocator.EntityTemplates = new EntityTemplateManager();

        ServiceLocator.LtoManager = new LtoManager();
        ServiceLocator.Guilds       = new GuildManager();

        ServiceLocator.Rewards      = new RewardManager();
        ServiceLocator.Inbox        = new InboxManager();
        ServiceLocator.Inbox.Init();
        ServiceLocator.TriggerManager = new TriggerManager();

        //add as game object so unity update/onSceneChange can work
        GameObject go = new GameObject();
        go.name = "HookManager";
        // Added as a component on a GameObject so the UI hook manager gets Unity's update and
        // scene-change calls.
        ServiceLocator.UIHookManager = go.AddComponent<UIHookManager>();
        go.name = "UIHookManager";
        // Each accepted button click may end the running tutorial step.
        UIButton.onAnyButtonClick = delegate(UIButton button) { ServiceLocator.UIHookManager.TryEndOnUIClick(button.gameObject); };
        
        ServiceLocator.RecruitmentManager = new RecruitmentManager();
        ServiceLocator.HospitalManager = new HospitalManager();

        ServiceLocator.PvpCraftingManager = new PvpCraftingManager();
        ServiceLocator.HeroManager = new HeroManager();
        ServiceLocator.MOTDManager = new MOTDManager();
        ServiceLocator.DailyBonusManager = new DailyBonusManager();
        ServiceLocator.LocalNotifManager = new LocalNotifManager();
        // Pending local notifications are cancelled on each run of this setup.
        ServiceLocator.LocalNotifManager.CancelLocalNotifs();
        ServiceLocator.AchievementManager = new AchievementManager();
        ServiceLocator.SoundManager = new SoundManager();
        ServiceLocator.SoundManager.Init();
        ServiceLocator.AudioClipRegistry = new AudioClipRegistry();
        // The loading theme starts only after SoundManager.Init has run.
        ServiceLocator.SoundManager.AddBackgroundMusic("LoadingTheme", false, 0.25f, 36.0f);
        ServiceLocator.GrowthCurveManager = new GrowthCurveManager();
        
        ServiceLocator.QuestManager = new QuestManager();
        ServiceLocator.QuestCollectionManager = new QuestCollectionManager();
        ServiceLocator.VipManager = new VipManager();

        ServiceLocator.PvpManager = new PvpManager();
        ServiceLocator.PvpManager.Init();
        
        ServiceLocator.EventManager = new EventManager();
        ServiceLocator.EventManager.Init();
        
        ServiceLocator.JobManager = new JobManager();
        ServiceLocator.BlackMarketManager = new BlackMarketManager();
        ServiceLocator.BlackMarketEventManager = new BlackMarketEventManager();

        ServiceLocator.EnchantmentManager = new EnchantmentManager();
        ServiceLocator.CombatManager = new CombatManager();

        ServiceLocator.GearManager = new GearManager();
        ServiceLocator.GameTuningManager = new GameTuningManager();
        ServiceLocator.JSONCache = new JSONCacheManager();
        ServiceLocator.ShopManager = new ShopManager();

        //only clear the object pool if there is an existing one
        if(ServiceLocator.MultiObjectPoolManager != null)
        {
            ServiceLocator.MultiObjectPoolManager.Clear();
        }
        ServiceLocator.MultiObjectPoolManager = new MultiObjectPoolManager();

        ServiceLocator.Color = new ColorManager();
        ServiceLocator.Color.init();

        ServiceLocator.Experiments = new ExperimentManager();
        ServiceLocator.Raffle = new RaffleTicketManager();


        ServiceLocator.AppReview = new AppReviewManager();
        ServiceLocator.VideoAds = new VideoAdsManager();

        //for returning players - keeps track of items between scenes
        GameState.CrossSceneState = new CrossSceneState();

        //better make sure this is the last thing we do
        Executor.onActionComplete(this);
    }
    #endregion
    
}
