/*
 * Acts as the game's startup, panic and per-tick controller. Awake registers the first instance in
 * ServiceLocator and runs init, which loads the environment asynchronously. Its callback,
 * onEnvironmentLoaded, chooses the server URL and constants, creates core services and queues a
 * fixed list of dependency actions into a DependencyExecutor. The panic methods share the
 * IsPanicked flag: the first one to run wins and shows a popup whose button calls back into this
 * object by method name, usually Restart or Quit. Restart clears that flag and reloads the root
 * scene. FixedUpdate drives timers, Escape-key handling, idle and pause restarts, and the update
 * queue.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Only the first instance becomes ServiceLocator.MainGame and initializes; any later instance
/// skips init in Awake but is not destroyed here.
/// </summary>
public class MainGame : MonoBehaviour {
    /// <summary>
    /// Created in init, or lazily by queueDependency if an action is queued before init has run.
    /// </summary>
    protected DependencyExecutor m_dependencyExecutor;
    bool pauseNextFrame = false;
    /// <summary>
    /// Set to true by ResetSleepTimeout; nothing in this class clears it.
    /// </summary>
    public bool SleepTimerReset = false;
    /// <summary>
    /// A boolean indicating whether the MainGame singleton is in a panicked state.
    /// </summary>
    protected bool IsPanicked = false;
    /// <summary>
    /// Mirrors the last OnApplicationFocus call; starts true.
    /// </summary>
    public bool HasFocus = true;
    /// <summary>
    /// Scaled Time.time at the moment focus was lost; stays -1 until focus is first lost.
    /// </summary>
    protected float timeOfLastFocus = -1f;
    /// <summary>
    /// Wall-clock time of the last FixedUpdate past the warm-up ticks. The gap to the next tick
    /// reveals how long the app was paused. It starts at construction time, so the first check
    /// measures from object creation.
    /// </summary>
    protected DateTime lastUpdateTime= DateTime.UtcNow;
    /// <summary>
    /// Only written when a panic arrives while already panicked, so a repeated identical reason is
    /// logged once, not on every call.
    /// </summary>
    protected string PanicReason = "XoBeCiUj";

    /// <summary>
    /// The number of frames we have served.
    /// </summary>
    protected int frameCount = 0;
    /// <summary>
    /// Set by AssertAudioListener; null if no active object with that name exists.
    /// </summary>
    public GameObject Ears = null;
    /// <summary>
    /// Stays null until initializeAdjust runs, which ChangeAdjustToSandbox relies on.
    /// </summary>
    protected GameObject adjust = null;

    //GameState.X - we should not be storing anything in maingame. we should prefer the game 'state',
    //to the god object MainGame

    private float lastFlushTime = 0;
    /// <summary>
    /// Counts memory warnings; only the first one is logged and counted in stats.
    /// </summary>
    private int memoryCount = 0;
    
    /// <summary>
    /// Makes sure the speed-hack stat is counted at most once per instance.
    /// </summary>
    protected bool HasTrippedSpeedHack = false;

    /// <summary>
    /// Progress through the R-E-S-E-T key sequence, from 0 to 4; see CheckForHardReset.
    /// </summary>
    private int m_ResetState = 0;
    /// <summary>
    /// Progress through the W-I-N key sequence, from 0 to 2; see CheckForWin.
    /// </summary>
    private int m_WinState = 0;
    /// <summary>
    /// Escape state from the previous tick, used to detect a fresh press rather than a held key.
    /// </summary>
    private bool m_EscapeHeld = false;

    // Use this for initialization
    void Start () {

    }

	public void blankUpdate( float dy )
	{
	}

    /// <summary>
    /// Singleton guard: init runs only for the instance that claims the empty ServiceLocator slot.
    /// </summary>
    void Awake()
	{
		if( ServiceLocator.MainGame==null )
        {
			ServiceLocator.MainGame = this;
           	// The fixed name matters because cleanupScene keeps a root object named "MainGame" and
           	// destroys most other names.
           	gameObject.name = "MainGame";

            init();
        }
	}

    /// <summary>
    /// Records open and suspend events in stats and tracks focus state.
    /// </summary>
    void OnApplicationFocus(bool isFocus)
    {
        if (isFocus)
        {
            ServiceLocator.Stats.TrackOpen();


            HasFocus = true;
        }
        else
        {
            ServiceLocator.Stats.TrackSuspend();
            // Uses scaled game time, so a changed timeScale affects this value.
            timeOfLastFocus = Time.time;
            HasFocus = false;
        }
    }

    /// <summary>
    /// Returns screen sleep to the OS setting and immediately persists SAFEMODE as 0.
    /// </summary>
    public void ResetSleepTimeout()
    {
        SleepTimerReset = true;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
	    PlayerPrefs.SetInt("SAFEMODE",0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Enters the panicked state once. While panicked, later calls are only logged. The shared
    /// counter decides between quitting outright and showing a restart popup.
    /// </summary>
    public void Panic( string reason )
    {
        if( IsPanicked )
        {
            if (reason != PanicReason)
            {
                GameLog.info("Supressing subsequent panic because we are already OOS: " + reason);

                PanicReason = reason;
            }

            return;
        }

        GameLog.error( "[PANIC] " + reason );

        IsPanicked = true;
        // PANIC_COUNTER is static on GameConstants, and Restart here does not reset it, so it
        // keeps growing across restarts in one process. For example, if PANIC_COUNTER_MAX were 3,
        // the third panic would quit instead of showing a popup.
        GameConstants.PANIC_COUNTER ++;

        if (GameConstants.PANIC_COUNTER >= GameConstants.PANIC_COUNTER_MAX)
        {
            GameLog.error("TOO MANY PANICKS HARD QUITTING");
            Quit();
        }
        else
        {
            String body = "The connection to the server was lost. The game will now restart";
            // Players see a generic message; dev, editor and staging builds show the raw reason
            // instead.
            if (GameEnvironment.ENVIRONMENT == "dev" || GameConstants.isEditor || GameConstants.IS_STAGE_DEVICE)
            {
                body = reason;
            }

            if (GameConstants.IS_STAGE_DEVICE)
            {
                // Staging devices get a two-button popup: the first button calls Restart and the
                // second calls ExitStaging, both by method name on this object.
                TwoButtonPopup pop = ServiceLocator.UIManager.OpenPopupImmediate<TwoButtonPopup>("TwoButtonPopup");
                pop.Setup(JB.Loc("system_lost_connection", "System"), body, this, "Restart", "Exit Staging", this, "ExitStaging");
                // Depth 99 lifts the popup above the other UI layers.
                NGUITools.AdjustDepth(pop.gameObject, 99);
            }
            else
            {
                // Uses the root screen's panic popup rather than a UIManager popup; see
                // CreatePanicPopup.
                OneButtonPopup pop = CreatePanicPopup();
                pop.Setup(JB.Loc("system_lost_connection", "System"), body, JB.Loc("system_ok", "System"), this, "Restart");
                NGUITools.AdjustDepth(pop.gameObject, 99);
            }
            
            //We may have stopped the consumption of pending messages. We should wipe all pending state in the title scene.
            //The safeguards should prevent us from becoming corrupt but we need to restart to flush the system state.
            if (ServiceLocator.TitleScene != null)
            {
                ServiceLocator.TitleScene.EnableTipRotation = false;
            }

            // The reason is sent as the stat detail, so each panic cause can be counted
            // separately.
            ServiceLocator.Stats.Count("ui", "oos", reason);            
        }

    }

    /// <summary>
    /// The first warning is logged and counted. lastFlushTime advances at most once per 300 seconds
    /// of real time: warnings at 10 s, 200 s and 400 s leave it at 10, then 10, then 400.
    /// </summary>
    public void ReceivedMemoryWarning(string message)
    {
        // low-level iPhone callback.
        if (memoryCount == 0)
        {
            GameLog.warn("Client received memory warning");
            if (ServiceLocator.Stats != null)
            {
                ServiceLocator.Stats.Count("SYSTEM.MemoryWarningReceived");
            }
        }

        if (lastFlushTime == 0 || Time.realtimeSinceStartup - lastFlushTime > 300f)
        {
            lastFlushTime = Time.realtimeSinceStartup;
        }

        memoryCount++;
    }

    /// <summary>
    /// If Stats is null the flag stays unset, so a later call can still record the event.
    /// </summary>
    public void OnSpeedHackDetected()
    {
        //Stats event triggered by default in PlayerDebugger
        //Don't report again in prod.
        if (ServiceLocator.Stats != null && !HasTrippedSpeedHack)
        {
            HasTrippedSpeedHack = true;
            ServiceLocator.Stats.Count("fraud", "speed_hack_detected");
        }
    }

	/// <summary>
	/// Asks the server to forget this device; the success callback shows the restart popup.
	/// </summary>
	public void OnResetConfirmed()
	{
		AdminForgetDeviceTransaction t = new AdminForgetDeviceTransaction();	
		t.SuccessCallback = OnResetComplete;
		t.queue();
	}


	/// <summary>
	/// The OK button calls Restart through ServiceLocator.MainGame, not through this instance
	/// directly.
	/// </summary>
	public void OnResetComplete(BaseTransaction xact)
	{
		OneButtonPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultNoXPopup");
		popup.Setup(
			"Reset Complete!",
			"Your Account Has Been Reset, Click OK To Restart",
			"OK",
			ServiceLocator.MainGame,
			"Restart",
			false
			);
	}


    /// <summary>
    /// Same guard and flow as Panic, but the caller supplies the title and body. skipCounter only
    /// stops the increment: the max check still runs, so a counter already at the limit quits even
    /// when skipCounter is true.
    /// </summary>
    public void PanicExplicit( String reason, String title, String body, bool skipCounter = false)
    {
        if (IsPanicked)
        {
            if (reason != PanicReason)
            {
                GameLog.info("Supressing subsequent panic because we are already OOS: " + reason);

                PanicReason = reason;
            }

            return;
        }

        GameLog.error("[PANIC] " + reason);

        IsPanicked = true;
        if (!skipCounter)
        {
            GameConstants.PANIC_COUNTER++;
        }

        if (GameConstants.PANIC_COUNTER >= GameConstants.PANIC_COUNTER_MAX)
        {
            GameLog.error("TOO MANY PANICKS HARD QUITTING");
            Quit();
        }
        else
        {
            OneButtonPopup pop = CreatePanicPopup();
            pop.Setup(title, body, "Try Again", this, "Restart");
            //We may have stopped the consumption of pending messages. We should wipe all pending state in the title scene.
            //The safeguards should prevent us from becoming corrupt but we need to restart to flush the system state.
            if (ServiceLocator.TitleScene != null)
            {
                ServiceLocator.TitleScene.EnableTipRotation = false;
            }
        }

    }

    /// <summary>
    /// The zoom is reset and the popup is taken from RootScreen, so it can be shown even when
    /// UIManager cannot open popups. The caller must still call Setup on the result.
    /// </summary>
    protected OneButtonPopup CreatePanicPopup()
    {
        //Reset the camera zoom on the loading camera
        ServiceLocator.LoadingScreenCamera.zoomScale = 1f;
        //Enable the panic popup on the root (because UIManager might be totally missed)
        ServiceLocator.RootScreen.PanicPopup.SetActive(true);
        //Returned it to the caller
        return ServiceLocator.RootScreen.PanicPopup.GetComponent<OneButtonPopup>();
    }

    /// <summary>
    /// Sets the panicked state without touching PANIC_COUNTER and without a max check; its button
    /// leads to Restart.
    /// </summary>
    public void ManifestVersionPanic()
    {
        if( IsPanicked )
        {
            GameLog.info("Supressing subsequent version panic because we are already OOS");
            return;
        }
        IsPanicked = true;
        OneButtonPopup pop = CreatePanicPopup();
        pop.Setup( JB.Loc("content_update_title"), JB.Loc("content_update_body"), JB.Loc("content_update_reload"), this, "RedirectOnManifestRefresh");
    }

    /// <summary>
    /// Read-only view of the panic flag.
    /// </summary>
    public bool Panicked
    {
        get { return IsPanicked; }
    }

    protected void RedirectOnManifestRefresh()
    {
        Restart();
    }

    public void OnApplicationPause(bool paused) 
    {
        if (!paused)
        { 
        }
    }

    /// <summary>
    /// Counts toward PANIC_COUNTER but never checks the maximum. Its button opens the store page
    /// and then quits.
    /// </summary>
    public void VersionPanic()
    { 
        if( IsPanicked )
        {
            GameLog.info("Supressing subsequent version panic because we are already OOS");
            return;
        }
        IsPanicked = true;
        GameConstants.PANIC_COUNTER ++;

        OneButtonPopup pop = CreatePanicPopup();

        pop.Setup( JB.Loc("new_version_title"), JB.Loc("new_version_body"), JB.Loc("new_version_download"), this, "RedirectToUpdate");
    }

	/// <summary>
	/// Counts as a panic, like VersionPanic, and its only button calls Quit.
	/// </summary>
	public void BanPanic()
	{
		if( IsPanicked )
		{
			GameLog.info("Supressing subsequent version panic because we are already OOS");
			return;
		}
		IsPanicked = true;
        GameConstants.PANIC_COUNTER ++;

        OneButtonPopup pop = CreatePanicPopup();

        pop.Setup( "Account Suspended", "Your account has been suspended. Please reach out to support@gamestudio.example for details.","OKAY", this, "Quit");

	}

    /// <summary>
    /// Ignores its string argument and goes straight to the store redirect.
    /// </summary>
    protected void OnNativeDialogCLickedOk(String somethinClickedLol)
    {
        RedirectToUpdate();
    }

    /// <summary>
    /// Opens one of two store links depending on GameConstants.IS_KINDLE, then quits.
    /// </summary>
    protected void RedirectToUpdate()
    {
        if (GameConstants.IS_KINDLE)
        {
            Application.OpenURL(GameConstants.KINDLE_LINK);
        }
        else
        {
            Application.OpenURL(GameConstants.GOOGLE_PLAY_LINK);
        }
        Quit();
    }

    /// <summary>
    /// Resets SAFEMODE to 0 before quitting.
    /// </summary>
    public void Quit()
    {
        PlayerPrefs.SetInt("SAFEMODE", 0);
        Application.Quit();
    }

    /// <summary>
    /// Clears the panicked state so future panics can show again. It resets timing, music, stats
    /// and authentication, rebinds the font replacements, and reloads the "RootScreen" scene.
    /// </summary>
    public void Restart()
    {
        GameLog.warn("Restarting client");

        // Set first so that code running during the reload can see that a restart is in progress.
        GameState.IsRestarting = true;

        IsPanicked = false;

        TimeTracker.Reset();

        ServiceLocator.SoundManager.RemoveBackgroundMusic();

        ServiceLocator.Stats.MarkUninit();

        // A fresh Authentication discards the current login state.
        GameState.Authentication = new Authentication();

        // Resources.Load returns null for a missing asset, so a missing prefab makes the following
        // GetComponent call throw before the scene is reloaded.
        GameObject enUS = (GameObject)Resources.Load("Default-Font");
        GameObject ruRU = (GameObject)Resources.Load("Default-Default");
        GameObject jaJP = (GameObject)Resources.Load("Flavored1-Font");
        GameObject kurdish = (GameObject)Resources.Load("Flavored2");

        GameObject enUSSource = (GameObject)Resources.Load("Default-Source");
        GameObject ruRUSource= (GameObject)Resources.Load("Flavored1-Source");
        GameObject kurdishSource = (GameObject)Resources.Load("Flavored2-Source");

        enUS.GetComponent<UIFont>().replacement = enUSSource.GetComponent<UIFont>();
        ruRU.GetComponent<UIFont>().replacement = enUSSource.GetComponent<UIFont>();
        jaJP.GetComponent<UIFont>().replacement = ruRUSource.GetComponent<UIFont>();
        kurdish.GetComponent<UIFont>().replacement=kurdishSource.GetComponent<UIFont>();

        // Loads the root scene by name.
        Application.LoadLevel("RootScreen");
    }

    /// <summary>
    /// Persists DEV_DEVICE as FALSE before restarting, so the staging flag is off on the next
    /// start.
    /// </summary>
    public void ExitStaging()
    {
        ServiceLocator.persistence.setProperty("DEV_DEVICE", "FALSE");
        ServiceLocator.persistence.saveAll();

        Restart();
    }

    /// <summary>
    /// Destroys every root scene object except a fixed list of names. Targets are collected first
    /// and destroyed in a second loop, so the list being walked is never changed during the walk.
    /// </summary>
    public void cleanupScene()
    {
        List<GameObject> allChildren = gameObject.GetRootSceneGameObjects();
        var toKill = new List<GameObject>();
        for(int i=0;i<allChildren.Count;i++)
        {
            GameObject child = allChildren[i];

            if(child.name=="UI Roots" 
            || child.name=="Cameras" 
            || child.name=="Bookmarks" 
            || child.name=="EasyTouch"
            || child.name=="Prefabs"
            || child.name=="AudioListener"
            || child.name=="Scripts"
            || child.name=="MainGame"
            || child.name=="Stats"
            || child.name=="MasterPlaylistController"
            || child.name=="AmbiencePlaylistController"
            || child.name=="MasterAudio"
            )
                continue;


            toKill.Add(child);
        }

        for (int i = 0; i < toKill.Count; i++)
        {
            GameLog.info("Destroying " + toKill[i].name);
            Destroy(toKill[i]);

        }
    }


    /// <summary>
    /// GameObject.Find only finds active objects, so Ears is null if that camera is missing or
    /// inactive.
    /// </summary>
    public void AssertAudioListener()
	{
		Ears = GameObject.Find("_GameboardCamera");
    }

    protected void InitPerfPanel()
    {
        GameObject go = (GameObject)Instantiate(Resources.Load("RuntimePerf"));
    }	

    /// <summary>
    /// Picks the app token by platform and uses the production environment only when ENVIRONMENT is
    /// "prod". Both must be set before StartLogging is called.
    /// </summary>
    protected void initializeAdjust()
    {
		adjust = (GameObject)Instantiate(Resources.Load("Adjust"));
        if (Application.platform == RuntimePlatform.Android)
        {
            adjust.GetComponent<Adjust>().appToken = "YOUR_ANDROID_APP_TOKEN";
        }
        else {
            adjust.GetComponent<Adjust>().appToken = "YOUR_DEFAULT_APP_TOKEN";
        }

        if(GameEnvironment.ENVIRONMENT == "prod")
        {
            adjust.GetComponent<Adjust>().environment = com.adjust.sdk.AdjustUtil.AdjustEnvironment.Production;
        }
        else
        {
            adjust.GetComponent<Adjust>().environment = com.adjust.sdk.AdjustUtil.AdjustEnvironment.Sandbox;
        }

		adjust.GetComponent<Adjust>().StartLogging();
	}

    /// <summary>
    /// Does nothing if initializeAdjust has not run.
    /// </summary>
    public void ChangeAdjustToSandbox()
    {
      	if(adjust != null)
          	adjust.GetComponent<Adjust>().environment = com.adjust.sdk.AdjustUtil.AdjustEnvironment.Sandbox;
    }

    /// <summary>
    /// First startup stage. It marks the game non-interactive, creates the executor and sets the
    /// language and font flags. It then hands control to the asynchronous environment load, which
    /// continues in onEnvironmentLoaded.
    /// </summary>
    protected void init()
    {
        TimeTracker.StartTime("Total.Init");
        GameState.UpdateInteractive(false);

        m_dependencyExecutor = new DependencyExecutor();

        //READ SYSTEM SETTING LANGUAGE PREFERENCE
        GameConstants.CurrentLanguage = Language.DeriveCurrentLanguage();

        // Only Japanese starts with fonts marked as not yet loaded; every language marks fonts as
        // required.
        if (GameConstants.CurrentLanguage == LanguageCode.JA)
		{
			GameConstants.HasLoadedFonts = false;
            GameConstants.RequiresFonts = true;
		}
		else
		{
			GameConstants.HasLoadedFonts = true;
            GameConstants.RequiresFonts = true;
        }

        GameState.SessionId = StringExtensions2.GenerateShortUniqueId();

        GrowMobileSDK.reportOpen();

        // Startup continues in onEnvironmentLoaded once the environment is known.
        GameEnvironment.Load(onEnvironmentLoaded);
    }

    /// <summary>
    /// Second startup stage. Order matters: bundles from the old cache are unloaded before
    /// GameState.Clear and the new ResourceCache. The server URL is chosen before the
    /// environment-specific constants, and the services are created before the dependencies are
    /// queued.
    /// </summary>
    public void onEnvironmentLoaded()
    {

        bool isInitializedStats = false;
        // Stats survives a restart, so it is created and open is tracked only on the first run in
        // a process.
        if (ServiceLocator.Stats == null)
        {
            ServiceLocator.Stats = new StatsManager();
            ServiceLocator.Stats.Init();
            isInitializedStats = true;
        }

        try
        {

        }
        catch (Exception)
        {
            //fallback to falsse...
            ServiceLocator.Stats.ENABLE_ADJUST = false;
        }

        //Yeah we can't stop loading it so we're just going to make it a NOOP. Yeah...
        ServiceLocator.Stats.ENABLE_ADJUST = false;

        if (isInitializedStats)
        {
            ServiceLocator.Stats.TrackOpen();
        }
        if (GameConstants.SHOW_PERF_PANEL)
        {
            InitPerfPanel();
        }

        AssertAudioListener();

        // On a restart the previous cache still exists, and its bundles are released before it is
        // replaced.
        if (ServiceLocator.ResourceCache != null)
        {
            //If we are restarting we will flush the bundles
            ServiceLocator.ResourceCache.UnloadAllBundles();
        }

        GameState.Clear();

        ServiceLocator.ResourceCache = new ResourceCache();

        // This MonoBehaviour hosts coroutines for code that has no GameObject of its own.
        ServiceLocator.CoroutineEngine = this;

        GameConstants.OBNOXIOUS_EDITOR_ERRORS = false;
        // Only the macOS and Windows editor platforms count as the editor here.
        GameConstants.isEditor = Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor;

        if (GameConstants.isEditor)
        {
            GameConstants.ENABLE_PVP_GUIDE = false;
            // In the editor a PlayerDebugger is added and placed under "Scripts" when that object
            // exists; otherwise it stays at the root.
            GameObject b = new GameObject("PlayerDebugger");
            PlayerDebugger d = b.AddComponent<PlayerDebugger>();

            GameObject container = GameObject.Find("Scripts");

            if (container != null)
            {
                b.transform.parent = container.transform;
            }
        }

        

        PlayerPreferences.WarnSampling++;

        // Any other ENVIRONMENT value leaves BASE_SERVER_URL and LOCAL_MAPS unchanged by this
        // block.
        if (GameEnvironment.ENVIRONMENT == "prod")
        {
            GameConstants.BASE_SERVER_URL = "https://api-prod.gamestudio.example/";
            GameConstants.LOCAL_MAPS = true;
        }
        else if (GameEnvironment.ENVIRONMENT == "staging")
        {
            GameConstants.BASE_SERVER_URL = "https://api-staging.gamestudio.example/";
            GameConstants.LOCAL_MAPS = true;
            GameLog.warn("GameEnvironment: staging");
        }
        else if (GameEnvironment.ENVIRONMENT == "dev")
        {
            GameConstants.BASE_SERVER_URL = "https://api-dev.gamestudio.example/";
            GameConstants.LOCAL_MAPS = true;
            GameLog.warn("GameEnvironment: dev");
        }

        // Editor runs choose the server by OS account name. Listed accounts use a local server on
        // port 62337; all others fall back to the dev server and are logged. One comparison is
        // case-insensitive, and one account matches only on the macOS editor.
        if(GameConstants.isEditor)
		{
            if (System.Environment.UserName == "devuser1" ||
                (System.Environment.UserName == "devuser2" && Application.platform == RuntimePlatform.OSXEditor) ||
                System.Environment.UserName == "devuser3" ||
                System.Environment.UserName == "devuser4" ||
                System.Environment.UserName.ToLower() == "devuser5" ||
                System.Environment.UserName == "devuser6" ||
                System.Environment.UserName == "devuser7" ||
                System.Environment.UserName == "devuser8" ||
                System.Environment.UserName == "devuser9" ||
                System.Environment.UserName == "Dev User Ten")
            {
                GameConstants.BASE_SERVER_URL = "http://localhost:62337/";
            }
            else
            {
                GameLog.warn("Non-Developer User: " + System.Environment.UserName);
                GameConstants.BASE_SERVER_URL = "https://api-dev.gamestudio.example/";
            }

            GameConstants.PARSE_ENTITY_TEMPLATES = true;
            GameConstants.LOCAL_MAPS = false;
		}
		else
		{
			GameConstants.LOCAL_MAPS = true;
        }

        // A server URL handed in by the host page (ExternalInterface) wins over both choices above.
        if (!string.IsNullOrEmpty(GameConstants.BASE_SERVER_URL_OVERRIDE))
        {
            GameConstants.BASE_SERVER_URL = GameConstants.BASE_SERVER_URL_OVERRIDE;
        }

        // These flags are set after SetConstantsForDevelopmentEnvironment, so they hold whatever
        // that call sets.
        if (GameConstants.isEditor)
		{
            GameConstants.SetConstantsForDevelopmentEnvironment();

            GameConstants.PARSE_ENTITY_TEMPLATES = true;
            GameConstants.LOCAL_MAPS = false;

            GameConstants.USE_BUNDLE_PREFABS = false;

		}

        // The dev panel is enabled in the editor and in the dev environment.
        if (GameConstants.isEditor || GameEnvironment.ENVIRONMENT == "dev")
        {
            GameConstants.ENABLE_DEV_PANEL = true;
        }

        ServiceLocator.Stats.Count("system", "load_start");

        // FixedUpdate uses time, UpdateQueue and SceneManager, which are created here.
        ServiceLocator.time = new GameTime();
        ServiceLocator.UpdateQueue = new UpdateQueue();
        ServiceLocator.SceneManager = new SceneManager();

        this.queueDependencies();
    }

    public DependencyExecutor MainDependencyExecutor
    {
        get
        {
            return this.m_dependencyExecutor;
        }
    }

    /// <summary>
    /// Adds the startup actions in a fixed order and starts them. With forceSerial false, how they
    /// overlap is left to DependencyExecutor.
    /// </summary>
    protected void queueDependencies()
    {        
        m_dependencyExecutor.forceSerial = false;

        m_dependencyExecutor.addAction(new UnityInitDependencyAction());

        m_dependencyExecutor.addAction(new InstallCheckDependencyAction());

        m_dependencyExecutor.addAction(new FontDependencyAction());

        m_dependencyExecutor.addAction(new LiveContentDependencyAction());

        m_dependencyExecutor.addAction(new ExternalPersistenceDependencyAction());

		m_dependencyExecutor.addAction(new InternetConnectivityDependencyAction());

        m_dependencyExecutor.addAction(new LocalizationInitDependencyAction());
		
	
		m_dependencyExecutor.addAction(new AssetPrefetchDependencyAction());

        m_dependencyExecutor.addAction(new ServiceLocatorDependencyAction());
        m_dependencyExecutor.addAction(new UserIdentityDependencyAction());
        m_dependencyExecutor.addAction(new EntityTemplateDependencyAction());


        m_dependencyExecutor.addAction(new GameTuningDependencyAction());
        m_dependencyExecutor.addAction(new IAPDependencyAction());


        m_dependencyExecutor.addAction(new ManifestLoadDependencyAction());
        m_dependencyExecutor.addAction(new JSONCacheInitDependencyAction());

        //Prefetch bundles that may be useful later on the server so they will be more likely to be ready when needed.
        m_dependencyExecutor.addAction(new BundlePrefetchDependencyAction());
		

        m_dependencyExecutor.addAction(new ExperimentEntitiesDependencyAction());

		m_dependencyExecutor.addAction(new ChatInitDependencyAction());

		m_dependencyExecutor.addAction(new VideoAdsDependencyAction());

        m_dependencyExecutor.addAction(new IAPWarningDependencyAction());

        // Starts running the queued actions.
        m_dependencyExecutor.execute();
    }

	/// <summary>
	/// Queue a dependency at runtime.
	/// </summary>
	/// <param name="action">Action.</param>
    public void queueDependency(IDependencyAction action)
    {
        // Lets callers queue actions even before init has created the executor.
        if (m_dependencyExecutor == null)
        {
            m_dependencyExecutor = new DependencyExecutor();
        }
        m_dependencyExecutor.addAction(action);
    }

    /// <summary>
    /// A null value means the device model has not been checked yet.
    /// </summary>
    private bool? m_isKindle = null;
    public bool IsKindle
    {
        get
        {
            if (m_isKindle == null)
            {
                // Compares against five fixed model strings once and caches the result.
                if (SystemInfo.deviceModel == "Amazon KFAPWA" || SystemInfo.deviceModel == "Amazon KFAPWI" || SystemInfo.deviceModel == "Amazon KFTHWA" || SystemInfo.deviceModel == "Amazon KFTHWI" || SystemInfo.deviceModel == "Amazon KFSOWI")
                {
                    m_isKindle = true;
                }
                else
                    m_isKindle = false;
            }
            return m_isKindle.Value;
        }
    }

    /// <summary>
    /// On the listed devices a left-landscape device reading sets screen LandscapeRight, and the
    /// reverse. Other orientations and other devices are left alone.
    /// </summary>
    void CheckOrientation()
    {
            if (IsKindle)
			{
				if( Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
				{
					Screen.orientation = ScreenOrientation.LandscapeRight;
				}
				else if( Input.deviceOrientation == DeviceOrientation.LandscapeRight)
				{
					Screen.orientation = ScreenOrientation.LandscapeLeft;
				}
			}	
    }

    /// <summary>
    /// Forwards to the two-argument overload with the title "Alert".
    /// </summary>
    public static void Alert(string message)
    {
        Alert("Alert", message);
    }

    public static void Alert(string title, string message)
    {
    }

    public static void Confirm(string message, Callback callback)
    {
    }

    public static void DelayedConfirm(string title, string body, float timeout, Callback callback)
    {
    }

	public static void DelayedConfirm(string title, string body, Callback callback)
	{
	}

    public void OnAlertClosed()
    {
    }

    /// <summary>
    /// Restarts after R, E, S, E, T is typed. The trace is R:0→1, E:1→2, S:2→3, E:3→4, then T at 4
    /// triggers the reset. Any of these keys out of order drops the state to 0, and R pressed again
    /// mid-sequence also resets it. Other keys are ignored.
    /// </summary>
    public void CheckForHardReset()
    {
        bool isReset = false;

        if(Input.GetKeyDown(KeyCode.R))
        {
            if(m_ResetState == 0)
            {
                m_ResetState++;
            }
            else
            {
                m_ResetState = 0;
            }
        }
        if(Input.GetKeyDown(KeyCode.E))
        {
            if(m_ResetState == 1 || m_ResetState == 3)
            {
                m_ResetState++;
            }
            else
            {
                m_ResetState = 0;
            }
        }
        if(Input.GetKeyDown(KeyCode.S))
        {
            if(m_ResetState == 2)
            {
                m_ResetState++;
            }
            else
            {
                m_ResetState = 0;
            }
        }
        if(Input.GetKeyDown(KeyCode.T))
        {
            if(m_ResetState == 4)
            {
                isReset = true;
            }
            else
            {
                m_ResetState = 0;
            }
        }

        if (isReset)
        {
            // Flushes persistence before the restart reloads the scene.
            ServiceLocator.persistence.flush();

            Restart();
        }
    }

    /// <summary>
    /// Only works during active combat. Typing W, I, N in order calls AutoWin and clears the state;
    /// any of these keys out of order resets it to 0.
    /// </summary>
    public void CheckForWin()
    {
        if(ServiceLocator.CombatManager == null || ServiceLocator.CombatManager.isActive == false)
            return;

        bool winFlag = false;

        if(Input.GetKeyDown(KeyCode.W))
        {
            if(m_WinState == 0)
            {
                m_WinState++;
            }
            else
            {
                m_WinState = 0;
            }
        }
        if(Input.GetKeyDown(KeyCode.I))
        {
            if(m_WinState == 1)
            {
                m_WinState++;
            }
            else
            {
                m_WinState = 0;
            }
        }
        if(Input.GetKeyDown(KeyCode.N))
        {
            if(m_WinState == 2)
            {
                winFlag = true;
            }
            else
            {
                m_WinState = 0;
            }
        }

        if(winFlag)
        {
            m_WinState = 0;

            ServiceLocator.CombatManager.AutoWin();
        }
    }

    /// <summary>
    /// Runs on every physics tick, not every rendered frame, so frameCount counts fixed steps.
    /// </summary>
    private void FixedUpdate()
    {
        CheckOrientation();

        frameCount ++;

        // Timers advance on every tick, including the warm-up ticks.
        ServiceLocator.time.updateTimers();

        // The first two ticks skip everything below.
        if( frameCount > 2 ) //this fix was to wait an extra frame for UIcamera to get allocated sometimes on android devices
        {
            //Stuff that should not run on the first frame

            bool escapeHeld = Input.GetKey(KeyCode.Escape);
            // True only on the tick the key goes down. Holding Escape for five ticks gives a
            // single press.
            bool escapePressed = escapeHeld && !m_EscapeHeld;
            m_EscapeHeld = escapeHeld;

            if(escapePressed)
            {
                // Escape is ignored while a UI hook runs or while the loading screen is active;
                // the ! test also treats a destroyed loading screen as absent.
                if(!ServiceLocator.UIHookManager.IsRunningHook())
                {
                    if (!ServiceLocator.LoadingScreen || !ServiceLocator.LoadingScreen.gameObject.activeSelf)
                    {
                        PopupBehavior pop = ServiceLocator.UIManager.CurrentPopup;

                        // Priority order: an open popup whose open animation has finished, then
                        // the map scene, then the PvP scene.
                        if (pop != null && pop.isOpenAnimComplete)
                        {
                            pop.HandleEscapeIntent();
                        }
                        else if (ServiceLocator.SceneManager.ActiveScene != null && ServiceLocator.SceneManager.ActiveScene == "MapScene")
                        {
                            // On the map, Escape first deselects a fixture, then closes an open
                            // chat, then offers an exit popup unless a OneButtonPopup is already
                            // open.
                            if (((MapScene)ServiceLocator.SceneManager.GetActiveScene()).SelectedFixture != null)
                            {
                                ((MapScene)ServiceLocator.SceneManager.GetActiveScene()).DeselectActiveFixture(true);
                            }
                            //If the chat is out, put the chat away
                            else if (ServiceLocator.Chat.GetChatView().IsOut)
                            {
                                ServiceLocator.Chat.GetChatView().OnNubClicked();
                            }
                            else if (!ServiceLocator.UIManager.HasSpecificPopup<OneButtonPopup>())
                            {
                                OneButtonPopup popbutan = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup");
                                // The exit popup's button calls Quit on this object.
                                popbutan.Setup(JB.Loc("exit_title"), JB.Loc("exit_body"), JB.Loc("button_label_ok"), this, "Quit", false);
                            }
                        }
                        else if (ServiceLocator.SceneManager.ActiveScene != null && ServiceLocator.SceneManager.ActiveScene == "PvpMapScene")
                        {
                            PvpMapScene pvmpMap = (PvpMapScene)ServiceLocator.SceneManager.GetActiveScene();
                            if (pvmpMap.HUD != null && pvmpMap.HUD.HasComponent<PvpCombatHUD>())
                            {
                                PvpCombatHUD hderp = pvmpMap.HUD.GetComponent<PvpCombatHUD>();
                                // A retreat confirmation is offered only when End Battle is
                                // visible and no popup is open.
                                if (hderp.EndBattleButton.gameObject.activeSelf && ServiceLocator.UIManager.NumPopups == 0)
                                {
                                    OneButtonPopup popbutan = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup");
                                    popbutan.Setup2Buttons(JB.Loc("retreat_title"), JB.Loc("retreat_body"), JB.Loc("button_label_retreat"), JB.Loc("button_label_fight"), hderp, "OnQuitConfirmClick", null);

                                    // The HUD keeps a reference to the popup it is shown.
                                    hderp.RetreatPopup = popbutan;
                                }
                            }
                            else if (pvmpMap.HUD != null && pvmpMap.HUD.HasComponent<PvpViewOpponentHUD>())
                            {
                                PvpViewOpponentHUD vpp = pvmpMap.HUD.GetComponent<PvpViewOpponentHUD>();
                                vpp.OnBackClick();
                            }
                        }

                    }

                }

                // While a hook spotlights a button, Escape closes the current popup only if that
                // button's onClick includes a "Close" delegate targeting that popup.
                if(ServiceLocator.UIHookManager.IsRunningHook() && ServiceLocator.UIHookManager.SpotlightedUI != null && ServiceLocator.UIHookManager.SpotlightedUI.HasComponent<UIButton>())
                {
                    PopupBehavior dParent = ServiceLocator.UIManager.CurrentPopup;

                    UIButton closebutton = ServiceLocator.UIHookManager.SpotlightedUI.GetComponent<UIButton>();
                    foreach(EventDelegate del in closebutton.onClick)
                    {
                        if(dParent != null && del.methodName=="Close" && del.target.gameObject==dParent.gameObject)
                        {
                            dParent.HandleEscapeIntent();
                        }
                    }
                }
            }

            // Restarts after 1800 seconds (30 minutes) without a transaction, but only when
            // SPEED_SCALE is 1.
            if (ServiceLocator.TransactionManager != null && ServiceLocator.TransactionManager.SecondsSinceLastTransaction >= 1800 && GameConstants.SPEED_SCALE == 1)
            {
                ServiceLocator.TransactionManager.m_LastBatchReceivedAbsoluteTime = 0; //so the restart doesnt wait 14 minutes to do a hard restart
                GameLog.warn("Xactmanager was idle for more than 30m, restarting");
                Restart();
            }

            DateTime now = DateTime.UtcNow;

            // A gap of more than 600 seconds between ticks means the app was suspended. For
            // example, resuming after 15 minutes shows a 900 s gap and restarts a player who has
            // finished the FTUE and registered for PvP.
            if ((now - lastUpdateTime).TotalSeconds > ( 10 * 60 ) && GameState.Player != null && GameState.Player.HasCompletedFTUE && GameState.Player.HasRegisteredForPVP)
            {
                GameLog.warn("Application was paused for more than 10m and player may have been attacked, restarting");
                Restart();
            }
            // A gap of 30 seconds or more during a PvP battle restarts the game, except in the
            // editor.
            if ((now - lastUpdateTime).TotalSeconds >= 30 && GameState.Player != null && GameState.Player.HasCompletedFTUE && ServiceLocator.SceneManager.ActiveScene == "PvpMapScene" && ServiceLocator.PvpManager.IsPvp)
            {
                GameLog.warn("Application was paused in combat, restarting");
                if (!GameConstants.isEditor)
                {
                    Restart();
                }
            }

            // Updated after the checks, so the next gap measures only one tick.
            lastUpdateTime = now;

			// Lets the log system handle its batch on each tick.
			GameLog.checkBatch();

            // Pumps queued updates once per tick after the warm-up.
            ServiceLocator.UpdateQueue.Update();

            // Sound is updated only once a SoundManager exists.
            if(ServiceLocator.SoundManager != null)
            { 
                ServiceLocator.SoundManager.Update();
            }

        }
    }
}
