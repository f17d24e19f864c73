/*
 * Runs the town gameboard scene. OnShow builds the isometric ground layer, camera, HUD and rigs,
 * then loads each persisted fixture, first as a placeholder that is later swapped for its real
 * asset; OnFinishedLoading runs once the map, rig and fixture-count flags are all set. Touch input
 * arrives through static EasyTouch events whose handlers are subscribed and removed in guarded
 * pairs. Drags are routed by MapState to the move and placement logic, while swipes and pinches
 * set velocities that UpdateCamera applies and decays every frame within bounds derived from the
 * zoom. FixtureMap, keyed by each fixture's lower-left tile, must stay in step with GameState.Map
 * as fixtures are placed, moved, upgraded and removed, and GetTilePosition and
 * GetTileFracAtPosition convert between tiles and world positions. The remaining methods drive
 * auto popups, hero placement flows, storage fill visuals and building rushes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// Derived scenes can override the virtual members, such as InitMap, InitHUD,
/// GetConstrainedPosition and OnFinishedLoading; CloseGate tests for PvpMapScene to add the gate
/// sound and the camera shake.
/// </summary>
public class MapScene : BaseScene
{
	/// <summary>
	/// The current value lives in m_state and is written through State; IsMovementState and
	/// IsPlacementState group these values, and the drag, click and guide-layer logic branch on
	/// them.
	/// </summary>
	public enum MapState
	{
		Default,
		Move,
		BuyPlacement,
		BuyMovement,
		Placement,
		HeroPlacement,
		HeroProcessing,
	}
	/// <summary>
	/// Passed to StartupController.Init in the dev environment, and reused by
	/// SyncStorageForResource as the visual state name for a storage fixture under 6 percent full.
	/// </summary>
	public const string STARTUP_ACTION = "Default";

	protected MapState m_state;
	
	// Map
	public float tileWidth = 123;
	/// <summary>
	/// tileWidth above and tileHeight are the full width and height of one isometric tile diamond
	/// in world units. The tile math moves half of each per step, so one step in tile X shifts a
	/// position by (61.5, +36) and one step in tile Y shifts it by (61.5, -36).
	/// </summary>
	public float tileHeight = 72;
	
	/// <summary>
	/// Camera position limits. They start equal to WorldMin and WorldMax and are overwritten by
	/// UpdateCameraBounds, which shrinks the world rectangle by half of the visible area at the
	/// current zoom.
	/// </summary>
	public float MinY = 410;
	public float MaxY = 4190;
	public float MinX = 2065;
	public float MaxX = 7090;
	/// <summary>
	/// Fixed extents of the playable world, read by UpdateCameraBounds and CalculateMinZoom; the
	/// four Min/Max fields above are derived from these.
	/// </summary>
	public Vector2 WorldMax = new Vector2(7090, 4190);
	public Vector2 WorldMin = new Vector2(2065, 410);
	public Vector2 TransitionZoomBounds = new Vector2(2133, 1333);
	
	/// <summary>
	/// World z used for a fixture being placed or dragged, for the default overlay depth and for
	/// the ambience sound positions.
	/// </summary>
	public const int PLACEMENT_DEPTH = -4000;

	protected Vector3 slideAmount = new Vector3(0,0,0);
	
	/// <summary>
	/// Set by other code to swallow a single tap. OnClick clears it and returns on the first tap
	/// that gets past its earlier checks.
	/// </summary>
	public bool IgnoreNextClick = false;
	
	/// <summary>
	/// Fixture GameObjects keyed by the lower-left tile X, then tile Y, of their footprint as
	/// stored in GameState.Map. Removed, moved and upgraded fixtures leave a null value behind
	/// rather than removing the key, so lookups must handle both a missing key and a null entry.
	/// </summary>
	protected Dictionary<int, Dictionary<int, GameObject>> FixtureMap = new Dictionary<int, Dictionary<int, GameObject>>();
	/// <summary>
	/// Per-tile counters keyed by direction, then tile X, then tile Y; IncTileCount and
	/// DecTileCount maintain them.
	/// </summary>
	protected Dictionary<int, Dictionary<int, Dictionary<int, int>>> TileCounts = new Dictionary<int, Dictionary<int, Dictionary<int, int>>>();

	/// <summary>
	/// Loading flags. OnFinishedLoading runs once the ground layer callback (mapLoaded,
	/// boardLoaded), OnRigsLoaded (rigsLoaded) and the last OnFixtureLoaded (fixturesLoaded) have
	/// all reported, and whichever finishes last triggers it.
	/// </summary>
	protected bool rigsLoaded = false;
	/// <summary>
	/// Passed into the Init of each InteractionController and ExcavateInteractionController that
	/// LoadFixture creates.
	/// </summary>
	protected bool isReadOnly = false;
	protected bool fixturesLoaded = false;
	protected bool mapLoaded = false;
	protected bool boardLoaded = false;

	protected tk2dTileMap tileMap;
	protected tk2dTileMapData tileMapData;
	
	/// <summary>
	/// Lower-left tile and footprint size of the fixture under the placement cursor.
	/// RenderPlacementContainer compares against these and recomputes CanPlace whenever the
	/// position or size differs from the stored values.
	/// </summary>
	protected int cursorX = -3;
	protected int cursorY = -3;
	protected int cursorDx = -3;
	protected int cursorDy = -3;
	/// <summary>
	/// Floor for the computed minimum zoom. CalculateMinZoom returns a higher value when the world
	/// would otherwise not fill the visible area.
	/// </summary>
	public const float GLOBAL_MIN_ZOOM = 0.21f;
	public float minZoom = 0.21f;
	public float maxZoom = 1.5f;

	/// <summary>
	/// Template id currently shown in PlacementContainer. A different id makes the render methods
	/// destroy the preview and create a new one; EnableMoveState sets it to the moved fixture's own
	/// template so that no preview is created during a move.
	/// </summary>
	protected string cursorET;
	/// <summary>
	/// Building ids highlighted with active set; ClearBuildingHighlights replays them with active
	/// false.
	/// </summary>
	protected List<string> highlightedBuildings = new List<string>();
	
	// Gameboard
	public GameObject FixtureContainer = null;

	/// <summary>
	/// During buy placement this is a preview object created from the template's fixture asset.
	/// During a move, EnableMoveState points it at the real fixture, so a move ends by clearing the
	/// reference (FinishMoveState, DeselectActiveFixture), while PlaceFixture and
	/// CancelBuyPlacement destroy the object.
	/// </summary>
	protected GameObject PlacementContainer = null;
	protected GameObject CachedContainer = null;
	/// <summary>
	/// Fixture whose highlight carries the arrow. HighlightFixture turns off the previous one
	/// before arrowing a new one, and DisableAllFixtureInteractions leaves this one interactive.
	/// </summary>
	protected GameObject HighlightedFixture = null;
	/// <summary>
	/// Indexes 0 to 3 hold the NW, NE, SE and SW arrow prefabs fetched in OnShow;
	/// UpdateMovementArrows places each at the midpoint of one footprint edge.
	/// </summary>
	protected GameObject[] MovementArrows = new GameObject[4];
	public GameObject Overlay = null;

	/// <summary>
	/// Position from Util.GetTouchPosition, taken on the first finger down over the selected
	/// fixture. CheckMoveState and UpdateMoveState add (current touch minus this value) to the
	/// screen position of the fixture's centre, so the fixture follows the drag offset rather than
	/// jumping under the finger.
	/// </summary>
	protected Vector3 InitialTouchPos = Vector3.zero;
	
	/// <summary>
	/// AttachFootprint does nothing unless this holds the default value or contains PvPGroundLayer.
	/// </summary>
	protected string groundLayerAsset = "Gameboard:GroundLayer";
	public Vector3 groundLayerPosition = new Vector3(-738, -369, 100);

	protected string buyPlacementEntityId;
	protected string heroPlacementEntityId;
	protected string currentBuildingEntityId;
	
	public float initialCameraZoom = 0.6f;
	public float transitionCameraZoom = 0.3f;
	public Vector3 initialCameraPosition = new Vector3(3700, 2180, -5000);

	public GameObject SelectedFixture { get; protected set; }
	/// <summary>
	/// Result of the last GameState.Map.CanPlaceFixtureAtPosition check made for the cursor;
	/// UpdateFootprint colours the footprint from it.
	/// </summary>
	public bool CanPlace { get; protected set; }
	public GameObject HUD { get; protected set; }
	public override bool HUDEnabled { get { return true; } }

	/// <summary>
	/// Created in OnShow only when the scene starts in the Placement state; Update reads its
	/// selected asset and forwards scroll-wheel cycling to it.
	/// </summary>
	protected MapExplorationHUD PlacementHUD;

	public MapRigsManager MapRigsManager;

	/// <summary>
	/// Assigned in the ground layer callback of InitMap. GuideLayerShown below mirrors whether the
	/// guide layer has been toggled on, so UpdateGuideVisibility toggles only on a change.
	/// </summary>
	public TerrainLayer Terrain;
	public bool GuideLayerShown;
	
	/// <summary>
	/// Storage controllers per resource id. OnShow creates lists for three resources before any
	/// fixture loads, and RegisterStorageFixture ignores any other id.
	/// </summary>
	protected Dictionary<string, List<InteractionController>> ResourceStorageFixtures = new Dictionary<string,List<InteractionController>>();
	
	protected tk2dCamera sceneCamera;
	/// <summary>
	/// Visible area in world units at zoom factor 1. InitCamera derives it from the screen size,
	/// the asset platform and the native resolution, and the camera bounds and minimum zoom are
	/// computed from it.
	/// </summary>
	protected Vector2 targetResolution;
	protected Vector2 nativeResolution;
	protected Vector2 screenDimensions;
	
	/// <summary>
	/// The pinch point as an offset from the screen centre in pixels. UpdateZoom divides it by the
	/// zoom factor to find how far the point moves in world space when the zoom changes.
	/// </summary>
	protected Vector2 zoomPoint = Vector2.zero;
	protected float zoomVelocity = 0;
	/// <summary>
	/// Each frame without a zoom target, the velocity is multiplied by zoomFriction raised to
	/// deltaTime; at 60 fps that is 0.0005^(1/60), about 0.88, so roughly 12 percent is lost per
	/// frame.
	/// </summary>
	protected float zoomFriction = 0.0005f;
	protected float zoomMultiplier = 0.04f;
	protected float zoomVelocityMin = 0.3f;
	protected float zoomVelocityMax = 2.0f;
	/// <summary>
	/// Zoom factor at which UpdateCamera stops once it is passed in the direction of travel; 0
	/// means no target.
	/// </summary>
	protected float zoomFactorTarget = 0;

	protected Vector3 cameraPositionTarget = Vector3.zero;
	
	/// <summary>
	/// Fling velocity in world units per frame. UpdateCamera pans by it and decays it by
	/// swipeFriction^deltaTime, about 0.915 per frame at 60 fps, and snaps components below
	/// swipeVelocityMin to zero.
	/// </summary>
	protected Vector2 swipeVelocity = Vector2.zero;
	protected float swipeFriction = 0.005f;
	protected float swipeMultiplier = 1.1f;
	protected float swipeVelocityMin = 0.3f;
	protected float swipeVelocityMax = 10f;
	
	/// <summary>
	/// Subscription flags. Each enable method subscribes its EasyTouch handlers only while its flag
	/// is false, so repeated enables do not stack duplicate handlers.
	/// </summary>
	protected bool zoomEnabled = false;
	protected bool swipeEnabled = false;
	protected bool swipe2FingerEnabled = false;
	protected bool dragEnabled = false;
	protected bool otherCameraInteractionsEnabled = false;
	
	/// <summary>
	/// Number of fixtures OnShow asked to load. OnFixtureLoaded compares loadedFixtures against it,
	/// and SyncStorageFixtures waits until the two match.
	/// </summary>
	protected int requestedFixtures = 0;
	public List<InteractionController> FixtureControllers = new List<InteractionController>();
	
	/// <summary>
	/// Fingers that went down on the selected movable fixture; while any remain, swipe and zoom
	/// stay unsubscribed.
	/// </summary>
	private List<int> selectedFingers = new List<int>();
	/// <summary>
	/// Finger that owns the current drag, or -1. activeDrags lists every finger that is dragging,
	/// so that a second finger cannot take over until its own drag ends.
	/// </summary>
	private int dragFingerId = -1;
	private List<int> activeDrags = new List<int>();
	protected int loadedFixtures = 0;
	/// <summary>
	/// Counts wall fixtures as they load: OnFixtureLoaded gives the second wall its Active sprite,
	/// the third its Collect sprite and the others Default.
	/// </summary>
	protected int wallCounter = 0;

	/// <summary>
	/// World-space delta of the latest swipe frame; OnSwipeEnd turns it into the fling velocity.
	/// </summary>
	private Vector3 lastDelta = Vector3.zero;
	private Vector2 delta = Vector2.zero;

	/// <summary>
	/// Set by ReportBattleLog when the defense history has entries newer than the persisted marker;
	/// MaybeDoBattleAutoPop reads it.
	/// </summary>
	protected bool hasNewBattleToSee = false;
	/// <summary>
	/// Popups counted during one ProcessAutoPopups pass; the HUD-dependent popups require it to be
	/// below 2.
	/// </summary>
	private int m_PopupsShown = 0;

	private Vector3 origin;
	/// <summary>
	/// Cursor tile from the previous drag update; a difference from the current cursor plays the
	/// snap sound.
	/// </summary>
	private int lastX;
	private int lastY;
	
	/// <summary>
	/// Setting the state re-applies HUD interaction and the fixture button tweens on every
	/// assignment, even of the same value. OnStateTransition, which updates the guide layer, runs
	/// only when the value actually changes.
	/// </summary>
	protected MapState state
	{
		get
		{
			return m_state;
		}
		set
		{
			MapState old = m_state;
			m_state = value;

			switch (m_state)
			{
          	    // Default is the only state with HUD interaction on; fixture buttons get a tween
          	    // target of 1.1 there and 1.0 in every other state.
          	    case MapState.Default:
					ServiceLocator.UIManager.EnableHUDInteraction();
					SetBuildingButtonTweens(1.1f);
                  	break;
              	default:
					ServiceLocator.UIManager.DisableHudInteraction();
					SetBuildingButtonTweens(1.0f);
                  	break;
			}
			
			if (old != m_state)
			{
				OnStateTransition(old, m_state);
			}
		}
	}

	/// <summary>
	/// Runs scene setup in a fixed order: ground layer and camera first, then the HUD, prefetches,
	/// rigs, fixtures, arrows and PvP follow-ups. The Load.Rigs and Load.Fixtures timers started at
	/// the end are stopped by OnRigsLoaded and OnFixtureLoaded.
	/// </summary>
	public override void OnShow()
	{
		TimeShim.PrepareForNormalPlay();
		
		TimeTracker.StartTime("Total.Scene");
		TimeTracker.StartTime("Exec.OnShow");
		// Clears any viewing-another-player state so the scene shows the local player's town.
		GameState.ViewPlayer = null;
		GameState.IsViewingAnotherPlayer = false;
		
		TimeTracker.StartTime("Exec.InitMap");
		InitMap();
		TimeTracker.DeltaTime("Exec.InitMap", true);

		ServiceLocator.QuestManager.RecalculateNumberOfAvailableQuests();

		InitCamera();
		
		// In the editor's map-editor mode the scene enters Placement before any HUD exists, which
		// selects the placement HUD below instead of the town HUD.
		if (ServiceLocator.RootScreen.MapEditorMode && GameConstants.isEditor)
		{
			State = MapState.Placement;
		}

		if (State != MapState.Placement)
		{
			TimeTracker.StartTime("Exec.InitHUD");
			InitHUD();
			TimeTracker.DeltaTime("Exec.InitHUD", true);
		}
		else
		{
			// The placement HUD supplies SelectedAsset and the left/right cycling that Update
			// uses.
			this.PlacementHUD = ServiceLocator.ResourceCache.FetchPrefabFromDisk("MapExplorationHUD").GetComponent<MapExplorationHUD>();
			PlacementHUD.Init();
		}
		
		TimeTracker.StartTime("Exec.Prefetch");
		// Prefabs loaded into the resource cache ahead of use.
		List<string> prefetch = new List<string>() { "Underlay", "ClickInterceptor", "FlyupText", "MiniFlyupText", "GameboardFlyupText"};
		foreach (string pre in prefetch)
		{
			ServiceLocator.ResourceCache.Prefetch(pre);
		}
		
		// Prefetch icons for things we can build, so we can show them in the upsell popup.
		
		var shopConfigEnt = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_shop_configuration");
		// Icons are prefetched only for shop buildings whose Visible requirement check passes and
		// that name an icon; missing templates and templates without a ShopComponent are skipped.
		var shopConfigComp = shopConfigEnt.GetComponent<ShopConfigurationComponent>();
		var buildingShelf = shopConfigComp.GetShelfData("Buildings");
		foreach (var buildingEntry in buildingShelf.Contents)
		{
			var buildingEnt = ServiceLocator.EntityTemplates.getEntityTemplateByName(buildingEntry.EntityId);
			if (buildingEnt != null && buildingEnt.HasComponent<ShopComponent>())
			{
				var shopComp = buildingEnt.GetComponent<ShopComponent>();
				var checkResults = shopComp.ShopRequirements.Check("Visible");
				if (checkResults.Success)
				{
					var assetComp = buildingEnt.GetComponent<AssetComponent>();
					if (!string.IsNullOrEmpty(assetComp.Icon))
					{
						ServiceLocator.ResourceCache.Prefetch(assetComp.Icon);
					}
				}
			}
		}
		
		TimeTracker.DeltaTime("Exec.Prefetch", true);

		TimeTracker.StartTime("Exec.ProcessRigs");
		// The rigs are built synchronously, so rigsLoaded is set here before any fixture starts
		// loading.
		MapRigsManager = new MapRigsManager(this, GameState.Map, GameState.Player, false);
		OnRigsLoaded();
		TimeTracker.DeltaTime("Exec.ProcessRigs", true);

		TimeTracker.StartTime("Exec.ProcessFixtures");
			
		// The storage lists must exist before LoadFixture runs, so that controllers created during
		// loading can register through RegisterStorageFixture.
		ResourceStorageFixtures["e_resource_coin"] = new List<InteractionController>();
		ResourceStorageFixtures["e_resource_upgradematerials"] = new List<InteractionController>();			
		ResourceStorageFixtures["e_resource_food"] = new List<InteractionController>();			
		
		// Set before the loop because the ResourceCache callbacks that end in OnFixtureLoaded
		// compare against it.
		requestedFixtures = GameState.Map.Fixtures.Count;
		foreach (KeyValuePair<string, EntityPersistentData> fixture in GameState.Map.Fixtures)
		{
			// Each persisted fixture is loaded from its template's FixtureComponent and
			// AssetComponent at its stored tile.
			GameObject fxEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(fixture.Value.EntityTemplateId);
			FixtureComponent fc = fxEt.GetComponent<FixtureComponent>();
			AssetComponent ac = fxEt.GetComponent<AssetComponent>();

			LoadFixture(fc, ac, fixture.Value);
		}
		TimeTracker.DeltaTime("Exec.ProcessFixtures", true);
		
		ServiceLocator.PvpManager.SyncDefense(false);
		
		// Arrows are parented to the gameboard UI root at the origin. UpdateMovementArrows moves
		// them into place, and ShowMovementArrows and DisableMovementArrows set their alpha.
		MovementArrows[0] = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ArrowNW");
		ServiceLocator.GameboardUIRoot.AddChild(MovementArrows[0]);
		MovementArrows[0].transform.localPosition = Vector3.zero;

		MovementArrows[1] = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ArrowNE");
		ServiceLocator.GameboardUIRoot.AddChild(MovementArrows[1]);
		MovementArrows[1].transform.localPosition = Vector3.zero;

		MovementArrows[2] = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ArrowSE");
		ServiceLocator.GameboardUIRoot.AddChild(MovementArrows[2]);
		MovementArrows[2].transform.localPosition = Vector3.zero;
		
		MovementArrows[3] = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ArrowSW");
		ServiceLocator.GameboardUIRoot.AddChild(MovementArrows[3]);
		MovementArrows[3].transform.localPosition = Vector3.zero;

		// The under-attack popup needs both the PvP lock and a recorded attacker.
		if (ServiceLocator.PvpManager.PvpLocked && !string.IsNullOrEmpty(GameState.Player.AttackerId))
		{			
			ServiceLocator.PvpManager.ShowUnderAttackPopup();
		}

		// An unresolved defender id is handled first; the dev environment runs the startup
		// controller only when there is none.
		if (!string.IsNullOrEmpty(GameState.Player.DefenderId))
		{
			ServiceLocator.PvpManager.HandleUnresolvedCombat();
		}
		else if (GameEnvironment.ENVIRONMENT == "dev")
		{
			StartupController randomSO = new StartupController();
			randomSO.Init(STARTUP_ACTION);
		}

		ServiceLocator.AchievementManager.CheckAchievementProgress(AchievementManager.STRONGHOLD_LEVEL);
		ServiceLocator.AchievementManager.CheckAchievementProgress("e_quest_014_mq03_02_completions");
		ServiceLocator.AchievementManager.CheckAchievementProgress("e_quest_020_mq04_04_completions");
		ServiceLocator.AchievementManager.CheckAchievementProgress("e_quest_018_mq05_03_completions");

		TimeTracker.DeltaTime("Exec.OnShow", true);

		TimeTracker.StartTime("Load.Rigs");
		TimeTracker.StartTime("Load.Fixtures");
	}

	/// <summary>
	/// Starts looping ambience clips at fixed world positions; StopAmbienceSources stops them by
	/// clip name.
	/// </summary>
	public virtual void SetupAmbienceSources() 
	{		
		ServiceLocator.SoundManager.PlayClip("GM_waterfall_loop_01", true, new Vector3(4667, 937, PLACEMENT_DEPTH));
		ServiceLocator.SoundManager.PlayClip("GM_waterfall_loop_01", true, new Vector3(6510, 3002, PLACEMENT_DEPTH));
		ServiceLocator.SoundManager.PlayClip("GM_ocean_clif_ambience_01", true, new Vector3(7205, 630, PLACEMENT_DEPTH));
	}
	
	public virtual void StopAmbienceSources()
	{
		ServiceLocator.SoundManager.StopClip("GM_waterfall_loop_01");
		ServiceLocator.SoundManager.StopClip("GM_ocean_clif_ambience_01");
	}

	/// <summary>
	/// Touch handlers are subscribed here, after the transition, rather than in OnShow. Auto popups
	/// run before the HUD is shown, and the HUD appears only if no popup ended up current.
	/// </summary>
	public override void OnSceneTransitionComplete()
	{	
		InitEasyTouch();
		
		ProcessAutoPopups();

		// show HUD after popups if there was a screen switch
		// ProcessAutoPopups checks for existence of popup before triggering popup
		if (ServiceLocator.UIManager.CurrentPopup == null && ServiceLocator.UIManager.TownHUD != null) 
		{
			ServiceLocator.UIManager.TownHUD.ShowHud();
		}

		MapRigsManager.RefreshHeroes();
		
		GameState.Player.ActivateEventMissions();
	}
	
	/// <summary>
	/// Before the scene appears, it summarises new defense battles, starts the town music and
	/// ambience, and begins platform sign-in.
	/// </summary>
	public override void OnSceneIsAboutToBeShown() 
	{
		ReportBattleLog();
		ServiceLocator.SoundManager.AddBackgroundMusic("TownTheme", true);

		ServiceLocator.SoundManager.EnableAmbience();
		SetupAmbienceSources();

		InitGC();
	}

	void OnApplicationFocus(bool isFocus)
	{
		if (isFocus) // coming back from a pause, gamecenter might have popped up over the screen causing buttons to no longer be clickable
		{
			// The short timeout runs the refresh just after the focus change rather than inside
			// this callback.
			this.SetTimeout(0.01f, RefreshAllInteractions);
		}
	}

	void OnApplicationPause(bool paused)
	{
		if (!paused)  // coming back from a pause, gamecenter might have popped up over the screen causing buttons to no longer be clickable
		{
			this.SetTimeout(0.01f, RefreshAllInteractions);
		}
	}
	
	/// <summary>
	/// Scans the defense history for battles newer than the persisted last_battle_reported
	/// timestamp and totals wins, losses, trophy change and looted coins and materials. It then
	/// stores the newest timestamp and sends one stats count. Example: a stored 100 and entries at
	/// 90, 120 and 150 count the last two, store 150 and set hasNewBattleToSee.
	/// </summary>
	protected void ReportBattleLog()
	{
		string lastReported = ServiceLocator.persistence.getProperty("last_battle_reported");
		double lastBattleReported = 0;
		double newestBattleReported = 0;

		if (!string.IsNullOrEmpty(lastReported))
		{
			lastBattleReported = Convert.ToDouble(lastReported);
		}

		int defenseGold = 0;
		int defenseMats = 0;
		int lost = 0;
		int won = 0;
		int trophyDelta = 0;
		if (GameState.Player.DefenseHistory != null)
		{
			foreach(PvpBattleResult battleLogEntry in GameState.Player.DefenseHistory)
			{
				if (battleLogEntry.BattleTimestamp > lastBattleReported)
				{			
					if (battleLogEntry.BattleTimestamp > newestBattleReported)
					{
						newestBattleReported = battleLogEntry.BattleTimestamp;
					}
				
					hasNewBattleToSee = true;

					trophyDelta += battleLogEntry.DefenderTrophyDelta;
					// A VictoryStars value of zero or less counts toward lost; the coin and
					// material totals are summed only from the other entries.
					if (battleLogEntry.VictoryStars <= 0)
					{
						lost++;
					}
					else
					{
						won++;
						defenseGold += battleLogEntry.TotalCoins;
						defenseMats += battleLogEntry.TotalMaterials;
					}
				}
			}
		}
		
		// When no entry is newer, both the stored marker and the stats are left untouched.
		if (newestBattleReported > 0)
		{
			ServiceLocator.persistence.setProperty("last_battle_reported", newestBattleReported.ToString());
			ServiceLocator.Stats.Count("pvp", "defense_summary", won.ToString(), lost.ToString(), trophyDelta.ToString(), defenseGold.ToString(), defenseMats.ToString());
		}

	}

	/// <summary>
	/// Shows at most one exclusive popup, then the queued ones, and resets the counter so the next
	/// call starts at zero.
	/// </summary>
	public void ProcessAutoPopups()
	{
        m_PopupsShown = 0;
        // only auto-pop if the screen has no popup or HUD (such as during a screen transition)
		if (ServiceLocator.UIManager.CurrentPopup == null && ServiceLocator.UIManager.TownHUD != null)
		{
		    ProcessExclusiveAutoPopups();
		}
        else
		{
		    // Counting the existing popup leaves room for just one more HUD-dependent queued popup
		    // under their below-2 checks.
		    m_PopupsShown++; // if there's already a popup showing don't pop up anything else
		}

	    ProcessQueuedAutoPopups();
        m_PopupsShown = 0;
	}

    /// <summary>
    /// Tries the popups in priority order and stops at the first that shows, so exclusive popups do
    /// not stack within one pass.
    /// </summary>
    protected void ProcessExclusiveAutoPopups()
    {
// We don't want to interrupt the flow of a scripted event
        if (!string.IsNullOrEmpty(ServiceLocator.UIHookManager.CurrentScriptEtID) || ServiceLocator.TransactionManager.WaitForExplicitFlush)
        {
            return;
        }

        if (MaybeDoQuestAutoPop())
        {
            m_PopupsShown++;
            return;
        }

        if (MaybeDoRateAppPopup())
        {
            m_PopupsShown++;
            return;
        }

        if (MaybeRequestPushNotifPerms())
        {
            m_PopupsShown++;
            return;
        }

        // only real auto-pop if player's been making progress
        if (MaybeDoMaxLevelPopup()) 
        {
            m_PopupsShown++;
            return;
        }

        if (MaybeDoMOTD())
        {
            m_PopupsShown++;
            return;
        }

        if (MaybeDoLTO())
        {
            m_PopupsShown++;
            return;
        }

        if (MaybeDoW2E())
        {
            m_PopupsShown++;
            return;
        }
    }

    /// <summary>
    /// Util.DoOnceEveryXDays is the last operand, so by &amp;&amp; short-circuiting it is reached
    /// only when the player has finished FTUE and a purchasable offer exists.
    /// </summary>
    protected bool MaybeDoLTO()
    {
        bool result = false;
        if (GameState.Player.HasCompletedFTUE && ServiceLocator.LtoManager.CurrentOffer != null &&
            ServiceLocator.LtoManager.CurrentOffer.CanBePurchased && Util.DoOnceEveryXDays("lto_offer", 1))
        {
            LTODetailsPopup popup = ServiceLocator.UIManager.QueuePopup<LTODetailsPopup>("LTOPopup", true, false, -1);
            popup.Setup(ServiceLocator.LtoManager.CurrentOffer);
            result = true;
        }

        return result;
    }

    /// <summary>
    /// DoOnceEveryXDays is evaluated only after eligibility and video availability both pass.
    /// </summary>
    protected bool MaybeDoW2E()
    {
        bool result = false;
        if (ServiceLocator.VideoAds.IsEligible && ServiceLocator.VideoAds.IsVideoAvailable() &&
            Util.DoOnceEveryXDays("video_ad_prompt", 1))
        {
            W2EPromptPopup popup = ServiceLocator.UIManager.QueuePopup<W2EPromptPopup>("W2EConfirmPopup", true, false, -1);
            popup.Setup();
            result = true;
        }

        return result;
    }

	/// <summary>
	/// DoOnceEveryXDays runs before requestPushNotifPerms, so the permission request is attempted
	/// only when that check lets it through; true from both counts as a shown popup.
	/// </summary>
	protected bool MaybeRequestPushNotifPerms()
	{
		if (!GameState.Player.HasCompletedFTUE)
		{
			return false;
		}

		if(Util.DoOnceEveryXDays("pn_prompt_repeat", 3) && ServiceLocator.PushNotifManager.requestPushNotifPerms())
		{
			return true;
		}
		
		return false;
	}

    /// <summary>
    /// Util.DoOnce is checked after IsAtMaxLevel, so it is reached only for max-level players.
    /// </summary>
    protected bool MaybeDoMaxLevelPopup()
    {
        bool result = false;
        if (GameState.Player.IsAtMaxLevel && Util.DoOnce("max_level_popup"))
        {
            result = true;
            OneButtonPopup pp = ServiceLocator.UIManager.QueuePopup<OneButtonPopup>("ThanksForPlayingPopup", true, false, -1);
            pp.Setup(JB.Loc("thanks_for_playing_title"), JB.Loc("thanks_for_playing_body"), "OK", null, null, false);
        }

        return result;
    }
    protected bool MaybeDoRateAppPopup()
    {
        if (ServiceLocator.AppReview.PromptAppReview())
        {
            return true;
        }

        return false;
    }

	// these popups are safe to show WHILE the town HUD is still visible
	// this function should NOT be used for popups that need the HUD to be visible to work properly
	// while the popup is shown it will block the HUD - this represents a significant extra cost 
	//  when the HUD needs to be opened, so care should be taken not to overwhelm the player with 
	//  consecutive popups.
    protected void ProcessQueuedAutoPopups()
    {
	    // Unlike the exclusive chain, every check here runs. Each hit raises m_PopupsShown, which
	    // the later HUD-dependent checks compare against 2.
	    if (MaybeDoFailedPVP())
	    {
			m_PopupsShown++;
	    }
        if (MaybeDoLevelUp())
        {
            m_PopupsShown++;
        }

        if (MaybeDoDailyBonus())
        {
            m_PopupsShown++;
        }

		if (MaybeDoBattleAutoPop())
		{
		    m_PopupsShown++;
		}

        if(MaybeDoRafflePop())
        {
            m_PopupsShown++;
        }
    }

    protected bool MaybeDoRafflePop()
    {
        return ServiceLocator.Raffle.PumpRaffleQueue();       
    }

	// these popups really need the HUD to be visible, so we apply a limit to the number of HUD open/closes per frame
	protected bool MaybeDoBattleAutoPop()
	{
		bool result = false;
		// Example: with an existing popup counted by ProcessAutoPopups and a level-up shown,
		// m_PopupsShown is 2, so the battle log is not queued on this pass; this method does not
		// clear hasNewBattleToSee.
		if (hasNewBattleToSee && m_PopupsShown < 2)
		{
			result = true;
			BattleLogPopup logPop = ServiceLocator.UIManager.QueuePopup<BattleLogPopup>("GatehouseLogPopup", true, true, -1);
			logPop.Setup(GameState.Player.DefenseHistory);
		}
		
		return result;
	}
	
	protected bool MaybeDoFailedPVP()
	{
		// The flag is cleared before the popup so the notice appears once. This popup opens
		// immediately rather than being queued and has no count limit.
		if (GameState.FailedPVP)
		{
			GameState.FailedPVP = false;
			
			ServiceLocator.Stats.Count("pvp", "no_opponents", GameState.Player.GuildhallLevel.ToString());
			
			OneButtonPopup pp = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultNoXPopup", true, false);
			pp.Setup(JB.Loc("no_opps_title"), JB.Loc("no_opps_body"), JB.Loc("shop_okay"), null, null, false);
			return true;
		}
		return false;
	}

	protected bool MaybeDoLevelUp()
    {
        bool result = false;
        // The stored level is converted to int for the popup, and then the key is removed so the
        // same level-up is not shown twice.
        if (GameState.Player.SessionState.ContainsKey("DidLevelUp") && m_PopupsShown < 2)
        {
            InfluenceLevelUpPopup levelUp = ServiceLocator.UIManager.QueuePopup<InfluenceLevelUpPopup>("InfluenceLevelUp", true, true, -1);
            levelUp.Setup(Convert.ToInt32(GameState.Player.SessionState["DidLevelUp"]));
            GameState.Player.SessionState.Remove("DidLevelUp");
            result = true;
        }

        return result;
    }

    protected bool MaybeDoMOTD()
    {
        // Requires a positive NumberOfAutoPopMOTDs, no earlier auto-pop recorded in the
        // cross-scene state, completed FTUE and at least one message. HasAutoPoppedMOTD is set
        // just before queueing.
        int popMOTDs = GameState.NumberOfAutoPopMOTDs;
        if (popMOTDs > 0)
        {
            List<DailyMessageComponent> motds = ServiceLocator.MOTDManager.GetAllDailyMessages();
            if (GameState.CrossSceneState.HasAutoPoppedMOTD)
            {
                return false;
            }

            if (!GameState.Player.HasCompletedFTUE)
            {
	            return false;
            }

            if (motds == null || motds.Count == 0)
            {
                return false;
            }

            GameState.CrossSceneState.HasAutoPoppedMOTD = true;

            // MOTD is based on day/time of day - don't need to persist
            MOTDPopup motdPop = ServiceLocator.UIManager.QueuePopup<MOTDPopup>("MOTDPopup", true, true, -1);
            motdPop.Setup(motds);
            return true;
        }
        return false;
    }
    
	/// <summary>
	/// Public entry that repeats the scripted-event guard of the exclusive chain. The popup is
	/// queued only when the current bonus index lies within the bonus list, so an index past the
	/// end shows nothing.
	/// </summary>
	public bool MaybeDoDailyBonus()
    {
        // We don't want to interrupt the flow of a scripted event
        if(!string.IsNullOrEmpty(ServiceLocator.UIHookManager.CurrentScriptEtID) || ServiceLocator.TransactionManager.WaitForExplicitFlush)
        {
            return false;
        }

		if (ServiceLocator.DailyBonusManager.IsDailyBonusAvailable() && ServiceLocator.DailyBonusManager.CanViewDailyBonus() && m_PopupsShown < 2)
		{
            List<DailyBonusElement> bonuses = ServiceLocator.DailyBonusManager.GetDailyBonuses();

            if(ServiceLocator.DailyBonusManager.GetCurrentBonusIndex() < bonuses.Count)
            {
                DailyBonusPopup daily = ServiceLocator.UIManager.QueuePopup<DailyBonusPopup>("DailyBonusPopup", true, true, -1);
                daily.Setup(bonuses);

                return true;
            }
		}

        return false;
    }

    /// <summary>
    /// A quest id stored in SessionState takes precedence and is consumed. Otherwise the
    /// AutoPopQuestDetails flag opens the popup with a null id, and that flag is reset whenever no
    /// session id was found.
    /// </summary>
    protected bool MaybeDoQuestAutoPop()
    {
        bool result = false;
        if (GameState.Player.SessionState.ContainsKey("AutoPopQuestETID"))
        {
            result = true;
            QuestDetailsPopup qPop = ServiceLocator.UIManager.QueuePopup<QuestDetailsPopup>("QuestDetailsNew", true, true, -1);
            qPop.Init(GameState.Player.SessionState["AutoPopQuestETID"] as string);
            GameState.Player.SessionState.Remove("AutoPopQuestETID");
        }

        if (!result)
        {
            if (GameState.AutoPopQuestDetails)
            {
                result = true;
                QuestDetailsPopup qPop = ServiceLocator.UIManager.QueuePopup<QuestDetailsPopup>("QuestDetailsNew", true, true, -1);
                qPop.Init(null);
            }
            GameState.AutoPopQuestDetails = false;
        }
		
		return result;
	}
	
	/// <summary>
	/// The ground layer is created through a ResourceCache callback that initialises the terrain,
	/// captures the tk2d tile map, rebuilds layer 0 and marks the board and map loaded.
	/// FixtureContainer is created right after the request, so fixtures loaded in OnShow have a
	/// parent whatever the callback's timing.
	/// </summary>
	protected virtual void InitMap()
	{
		// Reset here so that guide-layer tinting starts from an empty list.
		ColoredPairs = new List<KeyValuePair<int, int> >();
		ServiceLocator.ResourceCache.Create(groundLayerAsset, gameObject, delegate (GameObject go)
		{
			go.name = "GroundLayer";
			go.transform.position = groundLayerPosition;
			Terrain = go.GetComponent<TerrainLayer>();
			Terrain.Init();

			if (ServiceLocator.RootScreen.MapEditorMode && GameConstants.isEditor)
			{
				Terrain.ToggleGuideLayer(true);
				GuideLayerShown = true;
			}
			
			tileMap = go.GetComponent<tk2dTileMap>();
			tileMapData = tileMap.data;

			RebuildLayer(0);
			
			boardLoaded = true;
			mapLoaded = true;
			// If fixtures and rigs are already done, this callback is the last step to finish and
			// starts OnFinishedLoading.
			if (fixturesLoaded && rigsLoaded)
			{
				OnFinishedLoading();
			}
		}, false);

		FixtureContainer = new GameObject();
		FixtureContainer.name = "MapFixtures";
		FixtureContainer.transform.position = Vector3.zero;
	}

	/// <summary>
	/// Reuses the TownHUD kept by UIManager when one exists. Otherwise it instantiates the HUD
	/// prefab, registers it as TownHUD and parents it to the HUD UI root. Both paths finish in
	/// OnHUDReady.
	/// </summary>
	protected virtual void InitHUD()
	{
		if (ServiceLocator.UIManager.TownHUD != null)
		{
			HUD = ServiceLocator.UIManager.TownHUD.gameObject;
			HUD.SetActive(true);
			OnHUDReady();
		}
		else
		{
			HUD = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HUD");
			ServiceLocator.UIManager.TownHUD = HUD.GetComponent<TownHUD>();
			ServiceLocator.HUDUIRoot.AddChild(HUD);
			OnHUDReady();
		}
	}
	
	/// <summary>
	/// Hides the PvP settings button and, before FTUE is complete, the main buttons, resource roots
	/// and submenu. It then resets the HUD transform and unblocks showing.
	/// </summary>
	protected virtual void OnHUDReady()
	{
		ServiceLocator.UIManager.TownHUD.PVPSettingsButton.SetActive(false);

		if (!GameState.Player.HasCompletedFTUE)
		{
			ServiceLocator.UIManager.TownHUD.HeroesButton.gameObject.SetActive(false);
			ServiceLocator.UIManager.TownHUD.QuestButton.gameObject.SetActive(false);
			ServiceLocator.UIManager.TownHUD.PvpButton.gameObject.SetActive(false);
			ServiceLocator.UIManager.TownHUD.ShopButton.gameObject.SetActive(false);
			ServiceLocator.UIManager.TownHUD.BuildButton.gameObject.SetActive(false);
			ServiceLocator.UIManager.TownHUD.FeedbackButton.gameObject.SetActive(false);

			ServiceLocator.UIManager.TownHUD.CoinRootGO.SetActive(false);
			ServiceLocator.UIManager.TownHUD.MaterialRootGO.SetActive(false);
			ServiceLocator.UIManager.TownHUD.PremiumRoot.SetActive(false);
			ServiceLocator.UIManager.TownHUD.BuilderRoot.SetActive(false);
			ServiceLocator.UIManager.TownHUD.Submenu.gameObject.SetActive(false);
		}
		
		HUD.transform.localPosition = new Vector3(0, 0, -5);
		HUD.transform.localScale = Vector3.one;
		ServiceLocator.UIManager.TownHUD.BlockShow = false;
		
		ServiceLocator.UIManager.TownHUD.PrepHud();
	}
	
	/// <summary>
	/// Derives targetResolution, the world area visible at zoom 1. It starts at the screen size and
	/// is halved on the 2x asset platform. It is set back to the full screen size when a safe area
	/// is needed, and otherwise fitted to the native resolution, keeping the screen's aspect ratio,
	/// when it is larger.
	/// </summary>
	protected virtual void InitCamera()
	{
		sceneCamera = ServiceLocator.GameboardCamera;
		nativeResolution = sceneCamera.NativeResolution;
		screenDimensions = new Vector2(Screen.width, Screen.height);
		// for assetpatch2x games -- assume that the targetResolution should not be higher than the native res
		targetResolution = screenDimensions;
		if (GameConstants.ASSET_PLATFORM == "2x")
		{
			targetResolution /= 2;
		}

		float screenAspectRatio = screenDimensions.x/screenDimensions.y;
		float nativeAspectRatio = nativeResolution.x/nativeResolution.y;

		if (GameConstants.NEEDS_SAFE_AREA)
		{
            targetResolution = screenDimensions;
			GameLog.warn("MapScene: Resolution: no scale on X");
		}
		// we allow the camera to be scaled to a higher resolution if the initial screen size is higher than the native resolution
		// if this happens on an iPhone then that's the desired behavior -- on iPad we don't want this behavior if the aspect ratio
		// is not 4:3
		else if (targetResolution.x > nativeResolution.x || targetResolution.y > nativeResolution.y)
		{
			// Example with a native resolution of 1024x768 and a 2436x1125 screen: the aspect
			// ratio of 2.165 exceeds 1.333, so the target becomes 1024 by 1024/2.165, about 473.
			if (screenAspectRatio > nativeAspectRatio)
			{
				targetResolution = new Vector2(nativeResolution.x, nativeResolution.x/screenAspectRatio);
			}
			else if (screenAspectRatio < nativeAspectRatio)
			{
				targetResolution = new Vector2(nativeResolution.y*screenAspectRatio, nativeResolution.y);
			}
			else
			{
				targetResolution = new Vector2(nativeResolution.x, nativeResolution.y);
			}
		}
		
		// The initial zoom is raised so the starting zoom is not below what CalculateMinZoom
		// allows.
		minZoom = CalculateMinZoom(GLOBAL_MIN_ZOOM);
		initialCameraZoom = Math.Max(initialCameraZoom, minZoom);

		ServiceLocator.GameboardCamera.transform.localPosition = initialCameraPosition;
		ServiceLocator.GameboardCamera.ZoomFactor = initialCameraZoom;
		this.UpdateCameraAudioPosition();

		// Camera bounds are computed by a coroutine at the end of the current frame rather than
		// immediately.
		StartCoroutine(UpdateCameraBoundsCoroutine());
	}
	
	/// <summary>
	/// Sets the EasyTouch tolerances, doubling the stationary tolerance on the 2x asset platform,
	/// then subscribes every touch handler.
	/// </summary>
	protected void InitEasyTouch()
	{
		EasyTouch.SetSwipeTolerance(1f);
		
		EasyTouch.SetStationnaryTolerance(4f);
		if (GameConstants.ASSET_PLATFORM == "2x")
		{
			EasyTouch.SetStationnaryTolerance(8f);
		}

		EasyTouch.SetEnableAutoSelect(true);

		EnableAllTouchInteractions();
	}

	/// <summary>
	/// The EasyTouch events are static, so the handlers are removed here; otherwise they would keep
	/// referencing this destroyed scene.
	/// </summary>
	void OnDestroy()
	{
		DisableAllTouchInteractions();
	}
	
	/// <summary>
	/// Raycasts from the gameboard camera through the screen point against physics colliders, such
	/// as the quads AttachColider adds, and returns the first object hit or null.
	/// </summary>
	protected GameObject CheckBoardHit(Vector2 screenPos)
	{
		Ray ray = ServiceLocator.GameboardCamera.GetComponent<Camera>().ScreenPointToRay(screenPos);
		RaycastHit hit;
		if(Physics.Raycast(ray, out hit, float.MaxValue))
		{
			return hit.collider.gameObject;
		}
		else
		{
			return null;
		}
	}

	public GameObject HudObjectTouched { get; protected set; }

	/// <summary>
	/// Touches over the HUD submenu or the chat view belong to those views; the touch handlers here
	/// return early when this is true.
	/// </summary>
	public bool IsFingerOnSubmenu(Vector3 position)
	{
		bool retVal = false;

		if (ServiceLocator.UIManager.TownHUD != null && ServiceLocator.UIManager.TownHUD.Submenu != null)
		{
			retVal = ServiceLocator.UIManager.TownHUD.Submenu.IsFingerOnSubmenu(position);
		}

		if (!retVal)
		{
			var chatView = ServiceLocator.Chat.GetChatView();
			if (chatView != null)
			{
				retVal = chatView.IsFingerOnSubmenu(position);
			}
		}

		return retVal;
	}

	protected bool startedOnHud = false;
	
	/// <summary>
	/// Records HUD hits and, for a touch on the selected movable fixture, switches off camera
	/// gestures so that the drag moves the fixture instead of the camera.
	/// </summary>
	public void OnTouchStart(Gesture gesture)
	{
		if (IsFingerOnSubmenu(gesture.position))
		{
			return;
		}

		GameState.UpdateInteractive(false);

		// Check for rigs clicks
		GameObject rigHUDButton = ServiceLocator.UIManager.CheckHudHit(gesture.position);
		// startedOnHud makes OnClick skip the empty-board deselect for this touch; OnTouchEnd
		// clears it.
		if (rigHUDButton != null)
		{
			disableSwipe();
			HudObjectTouched = rigHUDButton;
			startedOnHud = true;
		}

		// clear any fading tip text
		if (ServiceLocator.UIManager.TownHUD != null)
		{
			ServiceLocator.UIManager.TownHUD.HideToolTip();
			if (ServiceLocator.UIManager.TownHUD.Submenu != null)
			{
				ServiceLocator.UIManager.TownHUD.Submenu.Retract();
			}
		}

		if (gesture.pickObject == SelectedFixture && SelectedFixture != null && SelectedFixture.HasComponent<InteractionController>() && SelectedFixture.GetComponent<InteractionController>().CanMove)
		{
			// Only record the gesture position if this is the first tap
			// This way the fixture will look like it's moving in the
			// direction of the drag
			if (selectedFingers.Count == 0)
			{
				// Camera swipe and zoom stay unsubscribed until OnTouchEnd sees the last of these
				// fingers lift.
				InitialTouchPos = Util.GetTouchPosition(SelectedFixture);
				disableSwipe();	
				disable2FingerSwipe();
				disableZoom();
			}

			if (!selectedFingers.Contains(gesture.fingerIndex))
			{
				selectedFingers.Add(gesture.fingerIndex);
			}
		}
	}
	
	/// <summary>
	/// Unlike the other handlers, this one updates interactivity before the submenu check.
	/// </summary>
	public void OnTouchEnd(Gesture gesture)
	{	
		GameState.UpdateInteractive(false);
		
		if (IsFingerOnSubmenu(gesture.position))
		{
			return;
		}

		if (startedOnHud)
		{
			startedOnHud = false;
			HudObjectTouched = null;
		}

		selectedFingers.Remove(gesture.fingerIndex);

		// No more active touches. Enable scrolling were allowed
		if (selectedFingers.Count == 0)
		{
			// These enable calls do nothing for gestures that are already subscribed, because each
			// one checks its flag.
			enableSwipe();	
			enable2FingerSwipe();
			enableZoom();
		}
	}

	/// <summary>
	/// The flag guard prevents a second subscription, and enabling also stops any fling in
	/// progress.
	/// </summary>
	public void enableSwipe()
	{
		if (!swipeEnabled)
		{
			swipeEnabled = true;
			EasyTouch.On_Swipe += OnSwipe;
			EasyTouch.On_SwipeStart += OnSwipeStart;
			EasyTouch.On_SwipeEnd += OnSwipeEnd;
			swipeVelocity = Vector2.zero;			
		}
	}

	protected void disableSwipe()
	{
		// Removal runs without checking the flag; removing a handler that is not subscribed leaves
		// a C# event unchanged.
		swipeEnabled = false;
		EasyTouch.On_Swipe -= OnSwipe;
		EasyTouch.On_SwipeStart -= OnSwipeStart;
		EasyTouch.On_SwipeEnd -= OnSwipeEnd;
	}
	
	protected void enable2FingerSwipe()
	{
		if (!swipe2FingerEnabled)
		{
			swipe2FingerEnabled = true;
			EasyTouch.On_Swipe2Fingers += OnSwipe;
			EasyTouch.On_SwipeStart2Fingers += OnSwipeStart;
			EasyTouch.On_SwipeEnd2Fingers += OnSwipeEnd;
		}		
	}
	
	protected void disable2FingerSwipe()
	{
		swipe2FingerEnabled = false;
		EasyTouch.On_Swipe2Fingers -= OnSwipe;
		EasyTouch.On_SwipeStart2Fingers -= OnSwipeStart;
		EasyTouch.On_SwipeEnd2Fingers -= OnSwipeEnd;
	}
	
	protected void enableZoom()
	{
		if (!zoomEnabled)
		{
			zoomEnabled = true;
			EasyTouch.On_PinchOut += OnZoomOut;
			EasyTouch.On_PinchIn += OnZoomIn;
			EasyTouch.On_PinchEnd += OnZoomEnd;
			zoomVelocity = 0;
		}
	}
	
	protected void disableZoom()
	{
		zoomEnabled = false;
		EasyTouch.On_PinchOut -= OnZoomOut;
		EasyTouch.On_PinchIn -= OnZoomIn;
		EasyTouch.On_PinchEnd -= OnZoomEnd;
	}
	
	protected void enableDrag()
	{
		if (!dragEnabled)
		{
			dragEnabled = true;
			EasyTouch.On_Drag += OnDrag;
			EasyTouch.On_DragEnd += OnDragEnd;
		}
	}
	
	protected void disableDrag()
	{
		dragEnabled = false;
		EasyTouch.On_Drag -= OnDrag;
		EasyTouch.On_DragEnd -= OnDragEnd;
	}
	
	protected void enableOtherCameraInteractions()
	{
		if (!otherCameraInteractionsEnabled)
		{
			otherCameraInteractionsEnabled = true;
			// A simple tap and the end of a long tap both route to OnClick.
			EasyTouch.On_SimpleTap += OnClick;
			EasyTouch.On_LongTapEnd += OnClick;
			EasyTouch.On_TouchStart += OnTouchStart;
			EasyTouch.On_TouchUp += OnTouchEnd;
		}
	}
	
	protected void disableOtherCameraInteractions()
	{
		otherCameraInteractionsEnabled = false;
		EasyTouch.On_SimpleTap -= OnClick;
		EasyTouch.On_LongTapEnd -= OnClick;
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_TouchUp -= OnTouchEnd;
	}

	public void EnableAllTouchInteractions()
	{
		// Clears the finger list first, so fingers recorded earlier cannot keep swipe and zoom
		// turned off.
		selectedFingers.Clear();
		enableDrag();
		enableOtherCameraInteractions();
		enableSwipe();
		enable2FingerSwipe();
		enableZoom();
	}
	
	public void DisableAllTouchInteractions()
	{
		selectedFingers.Clear();
		disableDrag();
		disableOtherCameraInteractions();
		disableSwipe();
		disable2FingerSwipe();
		disableZoom();
	}

	/// <summary>
	/// Polled from Update. The request flag is cleared after the panic call, so each request
	/// triggers a single panic.
	/// </summary>
	public void CheckForSoftSync()
	{
		if (GameState.CrossSceneState.SoftSyncRequested)
		{
			ServiceLocator.MainGame.PanicExplicit("SoftSync", JB.Loc("soft_sync_title"), JB.Loc("soft_sync_body"), true);
			GameState.CrossSceneState.SoftSyncRequested = false;
		}
	}
	
	/// <summary>
	/// Runs camera momentum each frame. In the editor Placement state, the scroll wheel cycles the
	/// placement HUD's asset, the preview follows the pointer, and the method returns before the
	/// zoom handling. In other states, while zoom is subscribed and the game has focus, the scroll
	/// wheel sets the zoom velocity to plus or minus zoomVelocityMax, except when the OS user name
	/// equals the tested string.
	/// </summary>
	public void Update()
	{
		UpdateCamera();
		CheckForSoftSync();
		
		if (State == MapState.Placement)
		{
			if (Input.GetAxis("Mouse ScrollWheel") > 0) // back
			{
				PlacementHUD.OnLeftClick();
			}
			else if (Input.GetAxis("Mouse ScrollWheel") < 0) // forward
			{
				PlacementHUD.OnRightClick();
			}
			
			if (PlacementHUD != null && PlacementHUD.SelectedAsset != null)
			{
				buyPlacementEntityId = PlacementHUD.SelectedAsset.GetEntityTemplateId();
				
				Vector3 touchPosition = Util.GetTouchPosition(null);
				// A zero position from Util.GetTouchPosition is treated as no pointer and skips
				// the preview update.
				if (touchPosition == Vector3.zero)
				{
					return;
				}
				
				GameState.UpdateInteractive(false);
				RenderPlacementContainer(buyPlacementEntityId, touchPosition);
			}
			return;
		}
		
		if (zoomEnabled && ServiceLocator.MainGame.HasFocus && System.Environment.UserName != "localdev")
		{
			if (Input.GetAxis("Mouse ScrollWheel") > 0) // back
			{
				zoomVelocity = zoomVelocityMax;
			}
			else if (Input.GetAxis("Mouse ScrollWheel") < 0) // forward
			{
				zoomVelocity = -zoomVelocityMax;
			}
		}
	}

	/// <summary>
	/// The first finger to drag becomes dragFingerId and drives the drag; any other dragging finger
	/// is only recorded in activeDrags. Example: finger 0 drags and owns the drag, then finger 1
	/// drags and is ignored. Even after finger 0 ends, finger 1 cannot take over until its own
	/// OnDragEnd removes it from activeDrags.
	/// </summary>
	public void OnDrag(Gesture gesture)
	{
		if (IsFingerOnSubmenu(gesture.position))
		{
			return;
		}
		
		GameState.UpdateInteractive(false);
		if (dragFingerId == -1 && !activeDrags.Contains(gesture.fingerIndex))
		{
			dragFingerId = gesture.fingerIndex;
			activeDrags.Add(gesture.fingerIndex);
		}
		else if (dragFingerId != -1 && dragFingerId == gesture.fingerIndex)
		{ 
			// don't add to active drags
		} 
		else
		{
			if (!activeDrags.Contains(gesture.fingerIndex))
			{
				activeDrags.Add(gesture.fingerIndex);
			}
			return;
		}
		
		switch (State)
		{
		// In Default, dragging the selected movable fixture after FTUE can switch to Move once the
		// drag crosses a tile.
		case MapState.Default:
			if (SelectedFixture && SelectedFixture.HasComponent<InteractionController>() && SelectedFixture.GetComponent<InteractionController>().CanMove && GameState.Player.HasCompletedFTUE)
			{
				CheckMoveState(gesture);
			}
			break;
		case MapState.BuyMovement:
			OnUpdatePlacement(gesture);
			break;
		case MapState.Move:
			UpdateMoveState(gesture);
			break;
		// The editor Placement state pans the camera by the world-space drag delta, without the
		// bounds clamp of MoveWorld.
		case MapState.Placement:
			Vector3 amount = sceneCamera.GetComponent<Camera>().ScreenToWorldPoint(gesture.deltaPosition) - sceneCamera.GetComponent<Camera>().ScreenToWorldPoint(Vector3.zero);
			sceneCamera.transform.Translate(-amount);
			break;
		}
	}
	
	/// <summary>
	/// Ends the move interaction on the selected fixture and on the placement preview, and frees
	/// the drag owner when its finger lifts.
	/// </summary>
	public void OnDragEnd(Gesture gesture)
	{
		GameState.UpdateInteractive(false);
		
		if (IsFingerOnSubmenu(gesture.position))
		{
			return;
		}
		
		if (activeDrags.Contains(gesture.fingerIndex))
		{
			activeDrags.Remove(gesture.fingerIndex);
		}
		
		if (SelectedFixture == null && PlacementContainer == null)
		{
			return;
		}
		
		if (SelectedFixture != null && SelectedFixture.HasComponent<InteractionController>())
		{
			InteractionController ic = SelectedFixture.GetComponent<InteractionController>();
			ic.CancelMoveInteraction();
		}
		
		if (PlacementContainer != null && PlacementContainer.HasComponent<PurchaseInteractionController>())
		{
			PurchaseInteractionController ic = PlacementContainer.GetComponent<PurchaseInteractionController>();
			ic.CancelMoveInteraction();
		}
		
		if (dragFingerId == gesture.fingerIndex)
		{
			dragFingerId = -1;
		}
	}

	public void OnSwipeStart(Gesture gesture)
	{
		if (IsFingerOnSubmenu(gesture.position))
		{
			return;
		}

		GameState.UpdateInteractive(false);
		swipeVelocity = Vector2.zero;
	}

	/// <summary>
	/// Converts the screen delta to a world delta by projecting both it and the screen origin and
	/// subtracting. The camera moves by the negative, so the board follows the finger.
	/// </summary>
	public void OnSwipe(Gesture gesture)
	{
		if (IsFingerOnSubmenu(gesture.position))
		{
			return;
		}

		GameState.UpdateInteractive(false);
		Vector3 amount = sceneCamera.GetComponent<Camera>().ScreenToWorldPoint(gesture.deltaPosition) - sceneCamera.GetComponent<Camera>().ScreenToWorldPoint(Vector3.zero);
		lastDelta = amount;
		MoveWorld(-amount);
	}
	
	/// <summary>
	/// Seeds the fling from the last frame's delta times swipeMultiplier and drops components below
	/// 2. Example: a last delta of (10, 1.5) gives (11, 1.65); y then becomes 0, leaving (11, 0).
	/// </summary>
	public void OnSwipeEnd(Gesture gesture)
	{
		if (IsFingerOnSubmenu(gesture.position))
		{
			return;
		}
		
		GameState.UpdateInteractive(false);
		
		swipeVelocity = (Vector2)((lastDelta) * swipeMultiplier);
		if (Mathf.Abs(swipeVelocity.x) < 2)
		{
			swipeVelocity.x = 0;
		}
		if (Mathf.Abs(swipeVelocity.y) < 2)
		{
			swipeVelocity.y = 0;
		}
	}

	/// <summary>
	/// Camera pans through here go through GetConstrainedPosition, which keeps the camera inside
	/// MinX..MaxX and MinY..MaxY.
	/// </summary>
	public void MoveWorld(Vector3 amount)
	{
		sceneCamera.transform.position = GetConstrainedPosition(amount);
		TimeShim.CatchUp();
	}

	public void DestroyFixture(string entityId)
	{
		GameObject fixture = GetFixtureByEntityId(entityId);
		if (fixture != null)
		{
			fixture.GetComponent<InteractionController>().DestroyFixture();
		}
	}

	/// <summary>
	/// Drives the preview during BuyMovement from the raw finger position, and plays the snap sound
	/// when the cursor tile changes.
	/// </summary>
	public void OnUpdatePlacement(Gesture gesture)
	{
		Vector3 touchPosition = gesture.position;
		if (touchPosition == Vector3.zero)
		{
			return;
		}
		
		RenderPlacementContainer(buyPlacementEntityId, touchPosition);

		if (lastX != cursorX || lastY != cursorY)
		{
			ServiceLocator.SoundManager.PlayClip("GM_move_building_snap_to_grid_01");
		}

		lastX = cursorX;
		lastY = cursorY;
	}

	/// <summary>
	/// Projects the screen point onto the guide layer plane, converts the hit to a tile, and shifts
	/// the tile back by half the footprint so the finger sits over the footprint's centre. Example:
	/// a hit on tile (20, 15) with a 3x3 footprint gives x 19 and y 14, since 3/2 is 1 in integer
	/// division.
	/// </summary>
	public void RenderPlacementContainer(string entityTemplateID, Vector3 inputPosition)
	{
		Vector3 tileOrigin = new Vector3(0, 0, 0);
		// TransformDirection of a zero vector is zero, so the plane passes through the guide
		// layer's position, facing along its forward axis.
		tileOrigin = Terrain.GuideLayerTileMap.transform.TransformDirection(tileOrigin);
		Plane horizonPlane = new Plane(Terrain.GuideLayerTileMap.transform.forward, Terrain.GuideLayerTileMap.transform.position + tileOrigin);
		Ray screenTouch = ServiceLocator.GameboardCamera.GetComponent<Camera>().ScreenPointToRay(inputPosition);
		
		float enter = 0.0f;
		GameObject placementAsset = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateID);
		FixtureComponent fc = placementAsset.GetComponent<FixtureComponent>();
		if (horizonPlane.Raycast(screenTouch, out enter))
		{
			int x;
			int y;
			GetTileFracAtPosition(screenTouch.GetPoint(enter), out x, out y);
			x -= fc.XSize / 2;
			y -= fc.YSize / 2;
						
			// A new template destroys the old preview and requests the new one. The preview is
			// assigned in the ResourceCache callback, with its collider built for the tile
			// computed now.
			if (cursorET != entityTemplateID)
			{
				cursorET = entityTemplateID;
				if (PlacementContainer != null)
				{
					UnityEngine.Object.Destroy(PlacementContainer);
				}
				AssetComponent ac = placementAsset.GetComponent<AssetComponent>();
				ServiceLocator.ResourceCache.Create(ac.Fixture, Terrain.GuideLayerTileMap.gameObject, delegate (GameObject fixtureObj)
				{
					AttachColider(fixtureObj, fc, x, y);
					PlacementContainer = fixtureObj;
				}, false);
			}
			
			if (PlacementContainer != null)
			{
				// Positions the sprite from the footprint's lower-left corner: a quarter tile per
				// footprint unit moves it to the centre, and the renderer term raises it by half
				// its height minus half its width scaled by tileHeight/tileWidth. Example: a 2x2
				// footprint adds (123, 0), and a 246 by 200 sprite then adds 100 - 72 = 28 in y.
				Vector3 lowerLeftPos = GetTilePosition(x, y);
				Vector3 lowerRightPos = GetTilePosition(x + fc.XSize, y);
				lowerLeftPos.z = PLACEMENT_DEPTH;
				lowerLeftPos.x += ((fc.XSize + fc.YSize) * (tileWidth / 4.0f));
				lowerLeftPos.y += ((fc.XSize - fc.YSize) * (tileHeight / 4.0f));
				if (PlacementContainer.HasComponent<Renderer>())
				{
					lowerLeftPos.y += PlacementContainer.GetComponent<Renderer>().bounds.size.y/2 - PlacementContainer.GetComponent<Renderer>().bounds.size.x/(2*tileWidth/tileHeight );
				}

				PlacementContainer.transform.position = lowerLeftPos;
				PlacementContainer.layer = GameConstants.FOREGROUND_LAYER;
			
				UpdateMovementArrows(fc, x, y);
				TimeShim.CatchUp();
			}
			
			// CanPlace is recomputed and the footprint retinted only when the cursor tile or the
			// footprint size has changed since the last call.
			if (cursorX != x || cursorY != y || cursorDx != fc.XSize || cursorDy != fc.YSize)
			{
				cursorX = x;
				cursorY = y;
				cursorDx = fc.XSize;
				cursorDy = fc.YSize;
				CanPlace = GameState.Map.CanPlaceFixtureAtPosition(fc, x, y);
				UpdateFootprint(PlacementContainer);
			}
		}
	}
	
	/// <summary>
	/// Guide-layer tiles tinted by ColorTileGreen and ColorTileRed; ClearColoredTiles resets them
	/// to sprite 11 and starts a new list.
	/// </summary>
	public List<KeyValuePair<int, int>> ColoredPairs;
	
	public void ColorTileGreen(int x, int y)
	{
		SetTile(Terrain.GuideLayerTileMap, x, y, 0, 1);
		ColoredPairs.Add(new KeyValuePair<int, int>(x, y));
	}
	
	public void ColorTileRed(int x, int y)
	{
		SetTile(Terrain.GuideLayerTileMap, x, y, 0, 0);
		ColoredPairs.Add(new KeyValuePair<int, int>(x, y));
	}
	
	public void ClearColoredTiles()
	{
		foreach (KeyValuePair<int, int> coordinate in ColoredPairs)
		{
			SetTile(Terrain.GuideLayerTileMap, coordinate.Key, coordinate.Value, 0, 11);
		}
		
		ColoredPairs = new List<KeyValuePair<int, int>>();
	}

	/// <summary>
	/// Uses the same projection as RenderPlacementContainer, but when the spot under the point is
	/// blocked it searches outward for the nearest free one. It can also attach a
	/// PurchaseInteractionController and a footprint to the preview, and it refocuses the camera
	/// when the preview is within 100 pixels of a screen edge or off screen.
	/// </summary>
	public void ValidRenderPlacementContainer(string entityTemplateID, Vector3 inputPosition, bool attachPurchaseInteraction = false)
	{
		Vector3 tileOrigin = new Vector3(0, 0, 0);
		tileOrigin = Terrain.GuideLayerTileMap.transform.TransformDirection(tileOrigin);
		Plane horizonPlane = new Plane(Terrain.GuideLayerTileMap.transform.forward, Terrain.GuideLayerTileMap.transform.position + tileOrigin);
		Ray screenTouch = ServiceLocator.GameboardCamera.GetComponent<Camera>().ScreenPointToRay(inputPosition);
		
		float enter = 0.0f;
		GameObject placementAsset = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateID);
		FixtureComponent fc = placementAsset.GetComponent<FixtureComponent>();
		if (horizonPlane.Raycast(screenTouch, out enter))
		{
			int x;
			int y;
			GetTileFracAtPosition(screenTouch.GetPoint(enter), out x, out y);
			x -= fc.XSize / 2;
			y -= fc.YSize / 2;
			
			CanPlace = GameState.Map.CanPlaceFixtureAtPosition(fc, x, y);
			int range = 1;
			// Searches square rings of growing radius around the start tile, testing only the
			// border cells of each ring. Example: range 1 tests the eight neighbours in i-then-j
			// order, starting at (-1, -1). Setting i and j past range and breaking ends both loops
			// at the first hit. After ring 17, range reaches 18 and the search stops; if nothing
			// fits, x and y stay at the start and CanPlace stays false.
			while (!CanPlace)
			{
				for (int i = (range * -1); i <= range; i++)
				{
					for (int j = (range * -1); j <= range; j++)
					{
						if (Math.Abs(i) >= range || Math.Abs(j) >= range)
						{
							if (GameState.Map.CanPlaceFixtureAtPosition(fc, x + i, y + j))
							{
								CanPlace = true;
								x += i;
								y += j;
								i = range + 1;
								j = range + 1;
								break;
							}
						}
					}
				}
				range++;
				if (range >= 18) { break; }
			}
			
			// Unlike in RenderPlacementContainer, the cursor is written unconditionally, using the
			// searched position.
			cursorX = x;
			cursorY = y;
			cursorDx = fc.XSize;
			cursorDy = fc.YSize;
						
			if (cursorET != entityTemplateID)
			{
				cursorET = entityTemplateID;
				if (PlacementContainer != null)
				{
					UnityEngine.Object.Destroy(PlacementContainer);
				}
				AssetComponent ac = placementAsset.GetComponent<AssetComponent>();
				// The callback places the new preview itself, with the same offsets, purchase
				// controller and footprint as the block below.
				ServiceLocator.ResourceCache.Create(ac.Fixture, Terrain.GuideLayerTileMap.gameObject, delegate (GameObject fixtureObj)
				{
					AttachColider(fixtureObj, fc, x, y);
					PlacementContainer = fixtureObj;

					Vector3 lowerLeftPos = GetTilePosition(x, y);
					Vector3 lowerRightPos = GetTilePosition(x + fc.XSize, y);
					lowerLeftPos.z = PLACEMENT_DEPTH;
					lowerLeftPos.x += ((fc.XSize + fc.YSize) * (tileWidth / 4.0f));
					lowerLeftPos.y += ((fc.XSize - fc.YSize) * (tileHeight / 4.0f));
					
					if(PlacementContainer.GetComponent<Renderer>())
						lowerLeftPos.y += PlacementContainer.GetComponent<Renderer>().bounds.size.y/2 - PlacementContainer.GetComponent<Renderer>().bounds.size.x/(2*tileWidth/tileHeight );
					
					PlacementContainer.transform.position = lowerLeftPos;
					PlacementContainer.layer = GameConstants.FOREGROUND_LAYER;
					if (attachPurchaseInteraction)
					{
						PurchaseInteractionController pc = PlacementContainer.GetComponent<PurchaseInteractionController>();
						if (pc == null)
						{
							GameObject gridPrefab = AttachFootprint(PlacementContainer, "Grid", x, y, fc.XSize, fc.YSize);
							pc = PlacementContainer.AddComponent<PurchaseInteractionController>();
							pc.Init(entityTemplateID, gridPrefab);
						}
					}
					UpdateMovementArrows(fc, x, y);
					TimeShim.CatchUp();

					UpdateFootprint(PlacementContainer);
				}, false);
			}
			
			if (PlacementContainer != null)
			{
				Vector3 lowerLeftPos = GetTilePosition(x, y);
				Vector3 lowerRightPos = GetTilePosition(x + fc.XSize, y);
				lowerLeftPos.z = PLACEMENT_DEPTH;
				lowerLeftPos.x += ((fc.XSize + fc.YSize) * (tileWidth / 4.0f));
				lowerLeftPos.y += ((fc.XSize - fc.YSize) * (tileHeight / 4.0f));
				
				if(PlacementContainer.GetComponent<Renderer>())
					lowerLeftPos.y += PlacementContainer.GetComponent<Renderer>().bounds.size.y/2 - PlacementContainer.GetComponent<Renderer>().bounds.size.x/(2*tileWidth/tileHeight );
				
				PlacementContainer.transform.position = lowerLeftPos;
				PlacementContainer.layer = GameConstants.FOREGROUND_LAYER;
				if (attachPurchaseInteraction)
				{
					PurchaseInteractionController pc = PlacementContainer.GetComponent<PurchaseInteractionController>();
					if (pc == null)
					{
						GameObject gridPrefab = AttachFootprint(PlacementContainer, "Grid", x, y, fc.XSize, fc.YSize);
						pc = PlacementContainer.AddComponent<PurchaseInteractionController>();
						pc.Init(entityTemplateID, gridPrefab);
					}
				}
				
				UpdateMovementArrows(fc, x, y);
				// IsObjectOnScreen tests the preview's pivot with a 100-pixel margin.
				if (!IsObjectOnScreen(PlacementContainer, 100, 100))
				{
					FocusOnFixture(lowerLeftPos);
				}
				TimeShim.CatchUp();
			}
			UpdateFootprint(PlacementContainer);
		}
	}
	
	/// <summary>
	/// Tests only the object's transform position, projected to screen space, against the screen
	/// rectangle shrunk by the margins.
	/// </summary>
	public bool IsObjectOnScreen(GameObject go, float marginX = 0.0f, float marginY = 0.0f)
	{
		Vector3 position = ServiceLocator.GameboardCamera.GetComponent<Camera>().WorldToScreenPoint(go.transform.position);
		return (position.x > marginX && position.x < screenDimensions.x - marginX
			&& position.y > marginY && position.y < screenDimensions.y - marginY);
	}
	
	/// <summary>
	/// Builds the prefab name from the prefix, the literal Footprint and the size (Dirt with 3x3
	/// gives DirtFootprint3x3). It parents the prefab to the fixture and centres it between the
	/// footprint's lower-left and opposite corners, 5 units behind the fixture in z. Returns null
	/// when the ground layer is neither the default nor a PvP one, or when no prefab comes back.
	/// </summary>
	public GameObject AttachFootprint(GameObject fixture, string prefix, int tileX, int tileY, int sizeX, int sizeY)
	{
		if (groundLayerAsset != "Gameboard:GroundLayer" && !groundLayerAsset.Contains("PvPGroundLayer"))
		{
			return null;
		}
		
		Vector3 lowerLeftPos = GetTilePosition(tileX, tileY);
		Vector3 lowerRightPos = GetTilePosition(tileX + sizeX, tileY + sizeY);

		GameObject grid = ServiceLocator.ResourceCache.FetchPrefabFromDisk(prefix + "Footprint" + sizeX + "x" + sizeY, true);
		if (grid != null)
		{
			fixture.AddChild(grid);
			grid.transform.localScale = Vector3.one;
			grid.transform.position = new Vector3((lowerLeftPos.x + lowerRightPos.x) / 2.0f, (lowerLeftPos.y + lowerRightPos.y) / 2.0f, fixture.transform.position.z + 5);
		}
		return grid;
	}
	
	/// <summary>
	/// Colours the footprint of the given fixture or preview from CanPlace. Objects without either
	/// controller, or without a footprint, are left unchanged.
	/// </summary>
	public void UpdateFootprint(GameObject fixture)
	{
		if (fixture != null)
		{
			GameObject footprint = null;
			if (fixture.HasComponent<InteractionController>())
			{
				footprint = fixture.GetComponent<InteractionController>().Footprint;
			}
			else if (fixture.HasComponent<PurchaseInteractionController>())
			{
				footprint = fixture.GetComponent<PurchaseInteractionController>().Footprint;
			}
			if (footprint != null)
			{
				footprint.GetComponent<tk2dSprite>().color = CanPlace ? InteractionController.CAN_PLACE_COLOR : InteractionController.CANNOT_PLACE_COLOR;
			}
		}
	}

	/// <summary>
	/// Shows the arrows while a preview or a selection exists, and fades them otherwise. Each arrow
	/// sits at the midpoint of one footprint edge, going NW, NE, SE and SW from the corners (x, y),
	/// (x+XSize, y), (x+XSize, y+YSize) and (x, y+YSize). The first two arrows take the preview's
	/// or selection's depth plus 1.
	/// </summary>
	public virtual void UpdateMovementArrows(FixtureComponent fc, int x, int y)
	{
		if (PlacementContainer != null || SelectedFixture != null)
		{
			ShowMovementArrows();
		}
		else
		{
			DisableMovementArrows();
			return;
		}
		
		float placementDepth = PLACEMENT_DEPTH;
		if (PlacementContainer != null)
		{
			placementDepth = PlacementContainer.transform.position.z;	
		}
		else if (SelectedFixture != null)
		{
			placementDepth = SelectedFixture.transform.position.z;
		}

		MovementArrows[0].transform.position = GetTilePosition(x , y) + new Vector3(tileWidth/2*fc.XSize/2, tileHeight/2*fc.XSize/2, placementDepth + 1);
		MovementArrows[1].transform.position = GetTilePosition(x + fc.XSize, y) + new Vector3(tileWidth/2*fc.YSize/2, -tileHeight/2*fc.YSize/2, placementDepth + 1);
		MovementArrows[2].transform.position = GetTilePosition(x + fc.XSize, y + fc.YSize) + new Vector3(-tileWidth/2*fc.XSize/2, -tileHeight/2*fc.XSize/2, PLACEMENT_DEPTH);
		MovementArrows[3].transform.position = GetTilePosition(x, y + fc.YSize) + new Vector3(-tileWidth/2*fc.YSize/2, tileHeight/2*fc.YSize/2, PLACEMENT_DEPTH);
	}

	public virtual void ShowMovementArrows()
	{
		// Stops a running fade by its iTween name, so it cannot drive the alpha back down after
		// the arrows are shown.
		iTween.StopByName("disablingArrows");
		for (int i = 0; i < MovementArrows.Length; i++)
		{
			if (MovementArrows[i] != null)
			{
				Color current = MovementArrows[i].GetComponentInChildren<tk2dSprite>().color;
				MovementArrows[i].GetComponentInChildren<tk2dSprite>().color = new Color(current.r, current.g, current.b, 1.0f);
			}
		}
	}
	
	public virtual void AnimateMovementArrows()
	{
		for (int i = 0; i < MovementArrows.Length; i++)
		{
			MovementArrows[i].GetComponentInChildren<TweenPosition>().ResetToBeginning();
			MovementArrows[i].GetComponentInChildren<TweenPosition>().PlayForward();
		}
	}

	/// <summary>
	/// Fades all arrows from arrow 0's current alpha to 0 over 0.25 s. iTween calls
	/// UpdateArrowAlpha on this object by name on each update, and the tween's name lets
	/// ShowMovementArrows cancel it.
	/// </summary>
	public virtual void DisableMovementArrows()
	{
		iTween.ValueTo(gameObject, iTween.Hash("name", "disablingArrows", "from", MovementArrows[0].GetComponentInChildren<tk2dSprite>().color.a, "to", 0f, "time", 0.25f, "onupdate", "UpdateArrowAlpha"));
	}
	
	public void UpdateArrowAlpha(float alpha)
	{
		for (int i = 0; i < MovementArrows.Length; i++)
		{
			Color current = MovementArrows[i].GetComponentInChildren<tk2dSprite>().color;
			MovementArrows[i].GetComponentInChildren<tk2dSprite>().color = new Color(current.r, current.g, current.b, alpha);
		}
	}

	/// <summary>
	/// Adds a MeshCollider shaped as the footprint's flat diamond, so raycasts hit the tiles the
	/// fixture covers rather than its sprite. An object that already has a MeshCollider is left
	/// untouched. The four corners are stored relative to goPos, the position the render methods
	/// give the fixture, so the quad lines up with the tiles once the object is placed there.
	/// </summary>
	public void AttachColider(GameObject go, FixtureComponent fc, int x, int y)
	{
		if (!go.HasComponent<MeshCollider>())	// No existing Collider - Add it
		{
			go.AddComponent<MeshCollider>();
		}
		else									// Exiting collider - don't add more	
		{
			return;
		}
		
		MeshFilter meshFilter = go.GetComponent<MeshFilter>();
		
		// create new colliders vertices and triangles
		Mesh goMesh = new Mesh();
		Vector3[] goVertices = new Vector3[4];
		
		// Fixture position transforms
		Vector3 goPos = GetTilePosition(x, y);
		goPos.x += ((fc.XSize + fc.YSize) * (tileWidth / 4.0f));
		goPos.y += ((fc.XSize - fc.YSize) * (tileHeight / 4.0f));
		
		if (go.HasComponent<Renderer>())
		{
			goPos.y += go.GetComponent<Renderer>().bounds.size.y/2 - go.GetComponent<Renderer>().bounds.size.x/(2*tileWidth/tileHeight);
		}

		goVertices[0] = GetTilePosition(x, y) - goPos;
		goVertices[1] = GetTilePosition(x + fc.XSize, y) - goPos;
		goVertices[2] = GetTilePosition(x, y + fc.YSize) - goPos;
		goVertices[3] = GetTilePosition(x + fc.XSize, y + fc.YSize) - goPos;
				
		// Two triangles, (0, 1, 2) and (2, 1, 3), split the quad along the diagonal between
		// corners 1 and 2.
		int[] goTriangles = new int[6];
		goTriangles[0] = 0;
		goTriangles[1] = 1;
		goTriangles[2] = 2;
		goTriangles[3] = 2;
		goTriangles[4] = 1;
		goTriangles[5] = 3;
		
		// The mesh takes this scene object's name, not the fixture's.
		goMesh.name = name;
		goMesh.vertices = goVertices;
		goMesh.triangles = goTriangles;
		goMesh.RecalculateNormals();
		goMesh.RecalculateBounds();
		
		MeshCollider fixCollider = go.GetComponent<MeshCollider>();
		fixCollider.sharedMesh = goMesh;
	}
	
	public MapState State
	{
		get
		{
			return state;
		}
		set
		{
			state = value;
		}
	}
	
	/// <summary>
	/// Returns the entity id of the first fixture, in the enumeration order of Fixtures, whose
	/// template has a ForgeComponent, or null if there is none.
	/// </summary>
	public string FindForgeBuilding()
	{
		foreach (EntityPersistentData data in GameState.Map.Fixtures.Values)
		{
			GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
			ForgeComponent recruitment = et.GetComponent<ForgeComponent>();
			if (recruitment == null)
				continue;
			return data.EntityId;
		}
		return null;
	}
			
	/// <summary>
	/// Collects the ids of fixtures that have processing data and whose template's
	/// ProcessingComponent accepts the hero's template.
	/// </summary>
	public List<string> FindProcessingBuildingsForEntity(EntityPersistentData entity)
	{
		GameObject heroTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entity.EntityTemplateId);
		List<string> result = new List<string>();
		foreach (EntityPersistentData data in GameState.Map.Fixtures.Values)
		{
			if(data.Processing == null)
				continue;
			
			GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
			ProcessingComponent processing = et.GetComponent<ProcessingComponent>();
			if (processing == null)
				continue;
			
			if (processing.CanStore(data, heroTemplate))
			{
				result.Add(data.EntityId);
			}
		}
		return result;
	}

	/// <summary>
	/// Collects the ids of PvP crafting fixtures with at least as many free slots as the crafted
	/// item's ShopComponent requires.
	/// </summary>
	public List<string> FindPvpCraftingBuildingsForEntity(EntityPersistentData entity)
	{
		GameObject craftedItemTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entity.EntityTemplateId);
		List<string> result = new List<string>();
		foreach (EntityPersistentData data in GameState.Map.Fixtures.Values)
		{
			if(data.PvpCrafting == null)
				continue;
			
			GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
			PvpCraftingComponent crafting = et.GetComponent<PvpCraftingComponent>();
			if (crafting == null)
				continue;
			
			if (crafting.GetSpaceLeft(data.PvpCrafting) >= craftedItemTemplate.GetComponent<ShopComponent>().RequiredSlots)
			{
				result.Add(data.EntityId);
			}
		}
		return result;
	}
			
	/// <summary>
	/// Collects the ids of fixtures that have storage data and whose template's StorageComponent
	/// accepts the hero's template.
	/// </summary>
	public List<string> FindStorageBuildingsForEntity(EntityPersistentData entity)
	{
		GameObject heroTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entity.EntityTemplateId);
		List<string> result = new List<string>();
		foreach (EntityPersistentData data in GameState.Map.Fixtures.Values)
		{
			if(data.Storage == null)
				continue;
			
			GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
			StorageComponent storage = et.GetComponent<StorageComponent>();
			if (storage == null)
				continue;
			
			if (storage.CanStore(data, heroTemplate))
			{
				result.Add(data.EntityId);
			}
		}
		return result;
	}

	/// <summary>
	/// Finds processing buildings for the hero recruited at buildingId, highlights them, focuses on
	/// the first, and stores the hero there at once through ProcessHero. When none is available it
	/// shows an error flyup and returns false.
	/// </summary>
	public bool StartHeroProcessingFlow(string buildingId, string entityId)
	{
		EntityPersistentData hero = GameState.Map.Fixtures[buildingId].Recruitment.HeroResult;
		List<string> boards = FindProcessingBuildingsForEntity(hero);
		if (boards.Count > 0)
		{
			for (int i = 0; i < boards.Count; i++)
			{
				HighlightFixture(boards[i], true, showArrow: true);
			}

			FocusOnFixture(boards[0]);
			
			EnableHeroProcessing(buildingId, entityId);
			ProcessHero(boards[0]);
		}
		else
		{
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("e_oathstone_empty_prompt"), FlyupTextBehavior.ERROR);
			return false;
		}
		
		return true;
	}


	public void EnableHeroProcessing(string buildingId, string entityId)
	{
		heroPlacementEntityId = entityId;
		currentBuildingEntityId = buildingId;

		State = MapState.HeroProcessing;
	}

	/// <summary>
	/// Stores the recruited hero held by currentBuildingEntityId into the given processing
	/// building, then fires the recruiter quest hook and resets the recruitment. The hook reads the
	/// recruiter class names before Recruitment.Init runs on the same data. Returns without any
	/// change if the building has no ProcessingComponent or cannot store the hero.
	/// </summary>
	public void ProcessHero(string buildingId)
	{
		EntityPersistentData dbEt = GameState.Map.Fixtures[buildingId];
		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(dbEt.EntityTemplateId);
		
		if (!et.HasComponent<ProcessingComponent>())
		{
			return;
		}

		EntityPersistentData holder = GameState.Map.Fixtures[currentBuildingEntityId].Recruitment.HeroResult;
		GameObject het = ServiceLocator.EntityTemplates.getEntityTemplateByName(holder.EntityTemplateId);
		ProcessingComponent pr = et.GetComponent<ProcessingComponent>();

		if (!pr.CanStore(dbEt, het))
		{
			return;
		}

		pr.StoreHero(dbEt, currentBuildingEntityId, holder);
		
		ServiceLocator.QuestManager.HandleRequirementHook("SendRecruiterRequirement", GameState.Map.Fixtures[currentBuildingEntityId].Recruitment.GetRecruiterClassNamesAsString(), 1);
		GameState.Map.Fixtures[currentBuildingEntityId].Recruitment.Init();
		ServiceLocator.PvpManager.SyncDefense(false);
		ServiceLocator.Stats.Count("building", "oathstone_start", dbEt.EntityTemplateId, string.Empty, holder.EntityTemplateId, holder.EntityTemplate.GetComponent<StatisticsComponent>().Sex);
		currentBuildingEntityId = null;
		
		heroPlacementEntityId = null;
		// Clears the highlights, re-enables fixtures and rigs, and returns to Default.
		ResetToDefaultBuildingInteraction();

		if (holder.EntityTemplateId != GameConstants.FIRST_DARK_MAGE)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("hero_placed", new Dictionary<string, string> { {"class", JB.Loc(holder.EntityTemplateId, "Classes")}} ), FlyupTextBehavior.DEFAULT);
		}
	}

	/// <summary>
	/// Highlights every storage building that accepts the hero, with an arrow only on the first. It
	/// disables all other fixtures, hides the rigs behind the overlay and enters HeroPlacement, and
	/// the instruction text follows 0.15 s later. When none is available it shows an error flyup
	/// and returns false.
	/// </summary>
	public bool StartHeroPlacementFlow(string buildingId, EntityPersistentData heroPersistData)
	{
		List<string> boards = FindStorageBuildingsForEntity(heroPersistData);
		if (boards.Count > 0)
		{
			for (int i = 0; i < boards.Count; i++)
			{
				HighlightFixture(boards[i], true, showArrow: i == 0);
			}
			
			foreach (var data in GameState.Map.Fixtures.Values)
			{
				if(!boards.Contains(data.EntityId))
				{
					EnableFixture(data.EntityId, false);
				}
			}

			MapRigsManager.HideRigs();
			this.ShowOverlay();
			FocusOnFixture(boards[0]);
			EnableHeroPlacement(buildingId, heroPersistData.EntityId);
			
			this.SetTimeout(0.15f, delegate()
			{
			
				GameObject hero = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroPersistData.EntityTemplateId);
				StatisticsComponent sc = hero.GetComponent<StatisticsComponent>();
				string gender = JB.Loc(sc.Sex == "Male" ? "gender_his" : "gender_her");
				
				ServiceLocator.UIManager.ShowPersistentText(JB.LocWithParams("recruitment_placing_instructions", new Dictionary<string, string> { {"name", heroPersistData.Stats.CustomName}, {"gender", gender} }), FlyupTextBehavior.DEFAULT);
			});
		}
		else
		{
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc(heroPersistData.EntityTemplateId + "_hallneeded", "Classes"), FlyupTextBehavior.ERROR);
			return false;
		}
		
		return true;
	}
		

	/// <summary>
	/// The cancel button calls ResetToDefaultBuildingInteraction by name and is offered only after
	/// FTUE.
	/// </summary>
	public void EnableHeroPlacement(string buildingId, string entityId)
	{
		heroPlacementEntityId = entityId;
		currentBuildingEntityId = buildingId;
		
		State = MapState.HeroPlacement;

		if (GameState.Player.HasCompletedFTUE)
		{
			ServiceLocator.UIManager.ShowCancelButton(this, "ResetToDefaultBuildingInteraction", JB.Loc("context_menu_cancel"));
		}
	}
	
	/// <summary>
	/// Creates the underlay once, at a fixed local position under the gameboard UI root; a call
	/// while one exists does nothing.
	/// </summary>
	public void ShowOverlay(float depth = PLACEMENT_DEPTH)
	{
		if(Overlay != null)
		{
			return;
		}
		if (GameConstants.IS_LOW_MEM_DEVICE)
			Overlay = ServiceLocator.ResourceCache.FetchPrefabFromDisk("UnderlayLowMem");
		else
			Overlay = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Underlay");
		ServiceLocator.GameboardUIRoot.AddChild(Overlay);
		Overlay.transform.localPosition = new Vector3(4300, 760, depth);
	}
	
	public void RemoveOverlay()
	{
		if (Overlay == null)
		{
			return;
		}
		
		UnityEngine.Object.Destroy(Overlay);
		Overlay = null;
	}

	/// <summary>
	/// Ends the hero flows: Default state, highlights cleared, fixtures enabled, rigs shown,
	/// overlay and persistent text removed, and the UI cancel handled.
	/// </summary>
	public void ResetToDefaultBuildingInteraction()
	{
		State = MapState.Default;
		ClearBuildingHighlights();
		EnableAllFixtures();
		MapRigsManager.ShowRigs();
		RemoveOverlay();
		ServiceLocator.UIManager.RemovePersistentText();
		ServiceLocator.UIManager.OnCancel();
	}

	/// <summary>
	/// Moves the first resident of the processing building currentBuildingEntityId into the given
	/// storage building: the hero is added to the player's heroes and stored, and the processing
	/// data is reset. Returns without any change if the target has no StorageComponent or cannot
	/// store that hero.
	/// </summary>
	public void PlaceHero(string buildingId)
	{
		EntityPersistentData dbEt = GameState.Map.Fixtures[buildingId];
		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(dbEt.EntityTemplateId);
		
		if (!et.HasComponent<StorageComponent>())
		{
			return;
		}

		EntityPersistentData holder = GameState.Map.Fixtures[currentBuildingEntityId].Processing.Residents[0];
		GameObject het = ServiceLocator.EntityTemplates.getEntityTemplateByName(holder.EntityTemplateId);
		StorageComponent sc = et.GetComponent<StorageComponent>();

		if (!sc.CanStore(dbEt, het))
		{
			return;
		}

		GameState.Player.Heroes[holder.EntityId] = holder;
		sc.StoreHero(dbEt, currentBuildingEntityId, heroPlacementEntityId);
		
		GameState.Map.Fixtures[currentBuildingEntityId].Processing.Init();
		currentBuildingEntityId = null;
		
		heroPlacementEntityId = null;
		ResetToDefaultBuildingInteraction();

		if (holder.EntityTemplateId != GameConstants.FIRST_DARK_MAGE)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("e_flyup_heroplaced_message", new Dictionary<string, string> { {"className", JB.Loc(holder.EntityTemplateId, "Classes")} }));
		}
		
		ServiceLocator.UIManager.TownHUD.SyncHUD();
		ServiceLocator.UIHookManager.TryEndOnHeroPlace();
	}

	/// <summary>
	/// Starts buying a fixture. Entering BuyPlacement shows the guide layer; a ray through the
	/// screen centre then picks the start tile, and ValidRenderPlacementContainer puts a
	/// purchase-ready preview at the nearest free spot. Child interactions on all fixtures, and the
	/// rigs, are hidden until placement ends.
	/// </summary>
	public void EnableBuyPlacementState(string entityTemplateId)
	{
		buyPlacementEntityId = entityTemplateId;
		State = MapState.BuyPlacement;
		
		Vector3 tileOrigin = new Vector3(0, 0, 0);
		tileOrigin = Terrain.GuideLayerTileMap.transform.TransformDirection(tileOrigin);
		Plane horizonPlane = new Plane(Terrain.GuideLayerTileMap.transform.forward, Terrain.GuideLayerTileMap.transform.position + tileOrigin);
		float halfWidth = GameConstants.SCREEN_WIDTH / 2f;
		float halfHeight = GameConstants.SCREEN_HEIGHT / 2f;
		// On the 2x asset platform the centre coordinates are doubled before the ray is cast.
		if (GameConstants.ASSET_PLATFORM == "2x")
		{
			halfHeight *= 2f;
			halfWidth *= 2f;
		}
		Ray screenTouch = ServiceLocator.GameboardCamera.GetComponent<Camera>().ScreenPointToRay(new Vector3(halfWidth, halfHeight, 0));
		
		float enter = 0.0f;
		GameObject placementAsset = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		FixtureComponent fc = placementAsset.GetComponent<FixtureComponent>();
		if (horizonPlane.Raycast(screenTouch, out enter))
		{
			int x;
			int y;
			GetTileFracAtPosition(screenTouch.GetPoint(enter), out x, out y);
			x -= fc.XSize / 2;
			y -= fc.YSize / 2;
			// The plane hit is projected back to screen space because
			// ValidRenderPlacementContainer takes a screen position.
			ValidRenderPlacementContainer(entityTemplateId, ServiceLocator.GameboardCamera.GetComponent<Camera>().WorldToScreenPoint(screenTouch.GetPoint(enter)), attachPurchaseInteraction: true);
		}

		foreach (EntityPersistentData data in GameState.Map.Fixtures.Values)
		{
			SetInteractionVisible(data.EntityId, false);
		}
		
		MapRigsManager.HideRigs();
		
		ServiceLocator.SoundManager.PlayClip("GM_pick_up_building_02");
	}

	/// <summary>
	/// State must still be BuyPlacement while PlaceFixture runs, because that selects the player
	/// placement transaction and makes LoadFixture use the construction asset. LoadFixture fills
	/// FixtureMap synchronously through the placeholder callback, so the new fixture can be read
	/// back at the cursor tile straight after.
	/// </summary>
	public bool TryBuyPlacement()
	{
		RefreshAllInteractions();
		if (PlaceFixture(buyPlacementEntityId, cursorX, cursorY))
		{
			State = MapState.Default;
			ServiceLocator.UIManager.TownHUD.SyncHUD();
			GameObject target = FixtureMap[cursorX][cursorY];
			target.GetComponent<InteractionController>().ShowContextMenu();
			GameLog.SessionLog("Placed " + target.GetComponent<InteractionController>().EntityTemplateId);
			foreach (InteractionController ic in FixtureControllers)
			{
				ic.SetChildInteractionsVisible(true);
			}
			MapRigsManager.ShowRigs();
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// Destroys the preview, clears the selection and the cursor template, fades the arrows, and
	/// restores fixture child interactions and the rigs.
	/// </summary>
	public void CancelBuyPlacement()
	{
		State = MapState.Default;
		UnityEngine.Object.Destroy(PlacementContainer);
		PlacementContainer = null;
		SelectedFixture = null;
		cursorET = null;
		DisableMovementArrows();
		
		
		foreach (EntityPersistentData data in GameState.Map.Fixtures.Values)
		{
			SetInteractionVisible(data.EntityId, true);
		}
		
		GameObject fixture = ServiceLocator.EntityTemplates.getEntityTemplateByName(buyPlacementEntityId);
		FixtureComponent fixtureComponent = fixture.GetComponent<FixtureComponent>();		
		
		MapRigsManager.ShowRigs();
	}
	
	/// <summary>
	/// Projects the selected fixture's centre plus the drag offset onto the guide plane, and enters
	/// Move once the tile that would become the lower-left corner differs from the fixture's
	/// current one. Example: a 2x2 fixture at (10, 10) dragged until its centre lands in tile (12,
	/// 11) gives the corner (11, 10) and starts the move.
	/// </summary>
	public void CheckMoveState(Gesture gesture)
	{
		Vector3 touchPosition = gesture.position;
		
		InteractionController ic = SelectedFixture.GetComponent<InteractionController>();
		GameObject container = ServiceLocator.EntityTemplates.getEntityTemplateByName(ic.EntityTemplateId);
		FixtureComponent fixtureComponent = container.GetComponent<FixtureComponent>();
		
		Vector3 modifiedTouch = ServiceLocator.GameboardCamera.GetComponent<Camera>().WorldToScreenPoint(GetTilePosition(ic.XPos + (fixtureComponent.XSize / 2.0f),ic.YPos + (fixtureComponent.YSize / 2.0f))) + touchPosition - InitialTouchPos;

		Vector3 tileOrigin = new Vector3(0, 0, 0);
		tileOrigin = Terrain.GuideLayerTileMap.transform.TransformDirection(tileOrigin);
		Plane horizonPlane = new Plane(Terrain.GuideLayerTileMap.transform.forward, Terrain.GuideLayerTileMap.transform.position + tileOrigin);
		Ray screenTouch = ServiceLocator.GameboardCamera.GetComponent<Camera>().ScreenPointToRay(modifiedTouch);
		
		float enter = 0.0f;
		if (horizonPlane.Raycast(screenTouch, out enter))
		{
			int tileX;
			int tileY;
			GetTileFracAtPosition(screenTouch.GetPoint(enter), out tileX, out tileY);
			tileX -= fixtureComponent.XSize / 2;
			tileY -= fixtureComponent.YSize / 2;	
	
			if (tileX != ic.XPos || tileY != ic.YPos)
			{
				EnableMoveState(SelectedFixture);
			}
		}
	}

	/// <summary>
	/// Makes the real fixture the placement container and frees its footprint cells in the
	/// collision map, so the placement checks during the move do not collide with the fixture
	/// itself. DeselectActiveFixture marks the stored cells as taken again.
	/// </summary>
	public void EnableMoveState(GameObject target)
	{
		PlacementContainer = target;
		
		InteractionController ic = target.GetComponent<InteractionController>();
		cursorET = ic.EntityTemplateId;
		State = MapState.Move;
		
		EntityPersistentData dbEt = GameState.Map.Fixtures[ic.EntityId]; 
		int oldTileX = dbEt.Fixture.XPos;
		int oldTileY = dbEt.Fixture.YPos;
		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(ic.EntityTemplateId);
		FixtureComponent fc = et.GetComponent<FixtureComponent>();
		for (int i = 0; i < fc.XSize; i++)
		{
			for (int j = 0; j < fc.YSize; j++)
			{
				GameState.Map.CollisionMap[(int)oldTileX + i][(int)oldTileY + j] = false;
			}
		}

		cursorX = ic.XPos;
		cursorY = ic.YPos;
		
		UpdateMovementArrows(fc, cursorX, cursorY);

		ServiceLocator.SoundManager.PlayClip("GM_pick_up_building_02");
		
		// The pick-up spot starts as placeable, so the footprint gets the can-place colour.
		CanPlace = true;
		ic.EnableAlphaHighlight(false);
		if(ic.Footprint != null)
		{
			ic.Footprint.GetComponent<tk2dSprite>().SetSprite(fc.XSize + "x" + fc.YSize + "_grid");
		}
		UpdateFootprint(PlacementContainer);
		
		foreach (EntityPersistentData data in GameState.Map.Fixtures.Values)
		{
			if (data != dbEt)
			{
				SetInteractionVisible(data.EntityId, false);
			}
		}
		
		MapRigsManager.HideRigs();
	}

	
	/// <summary>
	/// Hero placement counts as a movement state; IsPlacementState covers only the two buy states.
	/// </summary>
	public bool IsMovementState()
	{
		return State == MapState.Move || State == MapState.BuyPlacement || State == MapState.BuyMovement || State == MapState.HeroPlacement;
	}
	
	public bool IsPlacementState()
	{
		return State == MapState.BuyPlacement || State == MapState.BuyMovement;
	}

	/// <summary>
	/// Reuses RenderPlacementContainer with the fixture's own template. cursorET already holds that
	/// template from EnableMoveState, so no preview is created, and the real fixture is moved and
	/// its CanPlace rechecked.
	/// </summary>
	public void UpdateMoveState(Gesture gesture)
	{
		Vector3 touchPosition = gesture.position;

		InteractionController ic = PlacementContainer.GetComponent<InteractionController>();
		GameObject container = ServiceLocator.EntityTemplates.getEntityTemplateByName(ic.EntityTemplateId);
		FixtureComponent fixtureComponent = container.GetComponent<FixtureComponent>();
		RenderPlacementContainer(ic.EntityTemplateId, ServiceLocator.GameboardCamera.GetComponent<Camera>().WorldToScreenPoint(GetTilePosition(ic.XPos + (fixtureComponent.XSize / 2.0f),ic.YPos + (fixtureComponent.YSize / 2.0f))) + touchPosition - InitialTouchPos);
		ic.UpdateMoveStateUI();
		if (lastX != cursorX || lastY != cursorY)
		{
			ServiceLocator.SoundManager.PlayClip("GM_move_building_snap_to_grid_01");
		}

		lastX = cursorX;
		lastY = cursorY;
	}
	
	public void RegisterStorageFixture(string resource, InteractionController fixture)
	{
		if (ResourceStorageFixtures.ContainsKey(resource))
		{
			ResourceStorageFixtures[resource].Add(fixture);
		}
	}

	/// <summary>
	/// Skipped during combat and until every requested fixture has loaded; any exception is logged
	/// rather than thrown.
	/// </summary>
	public virtual void SyncStorageFixtures()
	{
		if (ServiceLocator.PvpManager.IsCombatRunning || loadedFixtures < requestedFixtures)
		{
			return;
		}

		try
		{
			// Resource coins
			int currentResourceValue = (int)GameState.Player.GetResourceValue("e_resource_coin");
			List<InteractionController> resStorageFixs = ResourceStorageFixtures["e_resource_coin"];
			SyncStorageForResource(resStorageFixs, currentResourceValue, "e_resource_coin");
		
			// Upgrade Materials
			int currentMatsVal = (int)GameState.Player.GetResourceValue("e_resource_upgradematerials");
			List<InteractionController> matFixs = ResourceStorageFixtures["e_resource_upgradematerials"];
			SyncStorageForResource(matFixs, currentMatsVal, "e_resource_upgradematerials");
		
			// Food
			int currentFoodVal = (int)GameState.Player.GetResourceValue("e_resource_food");
			List<InteractionController> foodFixs = ResourceStorageFixtures["e_resource_food"];
			SyncStorageForResource(foodFixs, currentFoodVal, "e_resource_food");
		}
		catch (Exception ex)
		{
			GameLog.warn("Caught error sycning storage fixtures " + ex.Message);
		}
	}
	
	/// <summary>
	/// Spreads the current amount over the storage fixtures in list order. Each fixture takes an
	/// even share of what remains, capped at its capacity plus an even share of the cap increase,
	/// and shows a fill state from the resulting ratio. Example: 1000 over three fixtures of 400
	/// gives 333, 333 and 334, about 0.83 each, so all show HalfFull; 1500 gives 500, 550 and 700
	/// before capping, so all hold 400 and show Full.
	/// </summary>
	protected void SyncStorageForResource(List<InteractionController> fixtures, int currentResourceValue, string resourceName)
	{
		GameObject resEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(resourceName);
		ResourceComponent rc = resEt.GetComponent<ResourceComponent>();
		int capIncreaseAmt = 0;
		if (rc != null)
		{
			GameObject mrEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(rc.MaxQuantityResource);
			if (mrEt != null)
			{
				ResourceComponent mrc = mrEt.GetComponent<ResourceComponent>();
				if (mrc != null)
				{
					capIncreaseAmt = mrc.InitialValue;
				}
			}
		}

		int index = 0;
		foreach (InteractionController ic in fixtures)
		{
			// Dividing by fixtures.Count - index spreads what remains over the fixtures not yet
			// visited, so amounts above one fixture's cap carry over to the later ones.
			int storageLayerResourceAmount = currentResourceValue / (fixtures.Count - index);
			int storageLayerCapacity = ServiceLocator.GameTuningManager.GetStorageCapacity(ic.EntityTemplateId) + (capIncreaseAmt / fixtures.Count);
				
			storageLayerResourceAmount = Math.Min(storageLayerResourceAmount, storageLayerCapacity);
			currentResourceValue -= storageLayerResourceAmount;
			
			// Thresholds: 0.86 and up is Full, 0.51 and up HalfFull, 0.06 and up QuarterFull, and
			// anything lower the Default state.
			float ratio = (float)storageLayerResourceAmount / (float)storageLayerCapacity;
			if (ratio >= 0.86f)
			{
				ic.SetVisualState("Full");
			}
			else if (ratio >= 0.51f)
			{
				ic.SetVisualState("HalfFull");
			}
			else if (ratio >= 0.06f)
			{
				ic.SetVisualState("QuarterFull");
			}
			else
			{
				ic.SetVisualState(STARTUP_ACTION);
			}
			
			++index;
		}
	}
	
	/// <summary>
	/// Opening a UI either deselects the fixture or, when refocusing on it, removes only its
	/// context buttons and description, so OnUIClosed can show them again.
	/// </summary>
	public void OnUIOpened(bool refocusOnBuilding)
	{
		if (SelectedFixture == null)
		{
			return;
		}
		
		if (!refocusOnBuilding)
		{
			this.DeselectActiveFixture();
		}
		else if (SelectedFixture.HasComponent<InteractionController>())
		{
			SelectedFixture.GetComponent<InteractionController>().DestroyContextMenuButtons();
			SelectedFixture.GetComponent<InteractionController>().DestroyHudBuildingDescription();
		}
		else if (SelectedFixture.HasComponent<ExcavateInteractionController>())
		{
			SelectedFixture.GetComponent<ExcavateInteractionController>().DestroyContextMenuButtons();
			SelectedFixture.GetComponent<ExcavateInteractionController>().DestroyHudBuildingDescription();
		}
		TimeShim.CatchUp();
	}
	
	/// <summary>
	/// Touch and fixture interaction are restored unless a UI element is spotlighted; the selection
	/// then gets its context menu back or is deselected.
	/// </summary>
	public virtual void OnUIClosed(bool refocusOnBuilding)
	{
		if (!ServiceLocator.UIHookManager.IsUISpotlighted())
		{
			EnableAllTouchInteractions();
			EnableAllFixtureInteractions();
		}

		if (SelectedFixture == null)
		{
			return;
		}
		
		if (refocusOnBuilding)
		{
			if (SelectedFixture.HasComponent<InteractionController>())
			{
				InteractionController ic = (InteractionController)SelectedFixture.GetComponent<InteractionController>();
				ic.ShowContextMenu();
			}
			else if (SelectedFixture.HasComponent<ExcavateInteractionController>())
			{
				ExcavateInteractionController ic = (ExcavateInteractionController)SelectedFixture.GetComponent<ExcavateInteractionController>();
				ic.ShowContextMenu();
			}
		}
		else
		{
			this.DeselectActiveFixture();
		}
		TimeShim.CatchUp();
	}

	/// <summary>
	/// Clears the selection and lets the controller cancel its interaction. A movable fixture first
	/// returns to the position stored in GameState.Map, discarding any unfinished move, and its
	/// footprint cells are marked as taken again. With showAllUi false, child interactions and rigs
	/// are not refreshed.
	/// </summary>
	public void DeselectActiveFixture(bool showAllUi = true)
	{
		if (SelectedFixture == null)
		{
			return;
		}
		State = MapState.Default;
		GameObject cachedFixture = SelectedFixture;
		SelectedFixture = null;
		
		if (cachedFixture.HasComponent<InteractionController>())
		{
			InteractionController ic = cachedFixture.GetComponent<InteractionController>();
			GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(ic.EntityTemplateId);
			FixtureComponent fixtureComponent = et.GetComponent<FixtureComponent>();
			
			if (ic.CanMove)
			{
				ic.RestoreFootprint();
				ic.XPos = GameState.Map.Fixtures[ic.EntityId].Fixture.XPos;
				ic.YPos = GameState.Map.Fixtures[ic.EntityId].Fixture.YPos;
				Vector3 lowerLeftPos = GetTilePosition(ic.XPos, ic.YPos);
				Vector3 lowerRightPos = GetTilePosition(ic.XPos + fixtureComponent.XSize, ic.YPos);
				// Depth comes from the footprint's lower-right corner: y contributes a tenth of
				// itself and x adds a small tie-break. Example: a corner at (1000, 500) gives 1 +
				// 9500 / -10 = -949, and corners lower on the board give a more negative z.
				lowerLeftPos.z = (lowerRightPos.x) / 1000f + (10000 - lowerRightPos.y) / -10f;
				lowerLeftPos.x += ((fixtureComponent.XSize + fixtureComponent.YSize) * (tileWidth / 4.0f));
				lowerLeftPos.y += ((fixtureComponent.XSize - fixtureComponent.YSize) * (tileHeight / 4.0f));
			
				if(cachedFixture.GetComponent<Renderer>())
				{
					lowerLeftPos.y += cachedFixture.GetComponent<Renderer>().bounds.size.y/2 - cachedFixture.GetComponent<Renderer>().bounds.size.x/(2*tileWidth/tileHeight );
				}
				cachedFixture.transform.position = lowerLeftPos;
				TimeShim.CatchUp();

				for (int i = 0; i < fixtureComponent.XSize; i++)
				{
					for (int j = 0; j < fixtureComponent.YSize; j++)
					{
						GameState.Map.CollisionMap[(int)ic.XPos + i][(int)ic.YPos + j] = true;
					}
				}
			}
			ic.CancelInteraction();
		}
		else if (cachedFixture.HasComponent<ExcavateInteractionController>())
		{
			ExcavateInteractionController ic = cachedFixture.GetComponent<ExcavateInteractionController>();
			ic.CancelInteraction();
		}
		
		State = MapState.Default;
		cachedFixture.layer = 0;
		
		PlacementContainer = null;
		cursorET = null;
		DisableMovementArrows();
		
		if (showAllUi)
		{
			RefreshAllInteractions();
			MapRigsManager.ShowRigs();
		}
	}
	
	/// <summary>
	/// Commits a move. The controller takes the cursor tile, and if the map rejects it the method
	/// returns false and stays in Move. On success it restores the depth and clears the move state;
	/// when the tile changed it also updates GameState.Map, queues a move transaction and carries
	/// the FixtureMap entry to the new tile. Outside Move it returns true at once.
	/// </summary>
	public bool FinishMoveState(GameObject target)
	{
		if (State != MapState.Move)
		{
			return true;
		}

		InteractionController ic = target.GetComponent<InteractionController>();
		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(ic.EntityTemplateId);
		FixtureComponent fc = et.GetComponent<FixtureComponent>();
		EntityPersistentData data = GameState.Map.Fixtures[ic.EntityId];
		ic.XPos = cursorX;
		ic.YPos = cursorY;
		if (!GameState.Map.CanPlaceFixtureAtPosition(fc, cursorX, cursorY))
		{
			return false;
		}

		State = MapState.Default;
		target.layer = 0;

		Vector3 lowerRightPos = GetTilePosition(cursorX + fc.XSize, cursorY);
		target.transform.position = new Vector3(target.transform.position.x, target.transform.position.y, lowerRightPos.x/1000f + (10000 - lowerRightPos.y) / -10f);
		
		PlacementContainer = null;
		SelectedFixture = null;
		cursorET = null;
		DisableMovementArrows();
		
		ServiceLocator.SoundManager.PlayClip("GM_put_down_building_01");
				
		if (cursorX == data.Fixture.XPos && cursorY == data.Fixture.YPos)
		{
            MapRigsManager.ShowRigs();
			return true;
		}

		int oldTileX = data.Fixture.XPos;
		int oldTileY = data.Fixture.YPos;
		GameState.Map.MoveFixtureToPosition(fc, ic.EntityId, cursorX, cursorY);
		MapMoveFixtureTransaction mmft = new MapMoveFixtureTransaction(ic.EntityId, cursorX, cursorY);
		mmft.queue();

		// The new column may not exist yet; the old cell is set to null rather than removed.
		if (!FixtureMap.ContainsKey(cursorX))
		{
			FixtureMap[cursorX] = new Dictionary<int, GameObject>();
		}
		
		FixtureMap[cursorX][cursorY] = FixtureMap[oldTileX][oldTileY];
		FixtureMap[oldTileX][oldTileY] = null;
       	MapRigsManager.ShowRigs();
		return true;
	}
	
	public override bool ShowChat()
	{
		return true;
	}

	/// <summary>
	/// Target and method name that TryRushCallback runs after a rush finishes, or when nothing is
	/// upgrading.
	/// </summary>
	protected MonoBehaviour RushCallbackTarget;
	protected string RushCallbackMethod;

	public void PromptRush(MonoBehaviour callbackTarget, string callbackMethod)
	{
		RushCallbackTarget = callbackTarget;
		RushCallbackMethod = callbackMethod;
		PromptRush();
	}

	/// <summary>
	/// Offers to rush the cheapest upgrading building chosen by RushUtil. The cost is the remaining
	/// seconds: the upgrade completion time minus the projected server time in milliseconds divided
	/// by 1000. Example: completion at 10000 s with a server time of 9400000 ms gives 600. The
	/// upsell popup is used while builders are below capacity, and the plain rush popup otherwise.
	/// </summary>
	public void PromptRush()
	{
		string cheapestBuilding = RushUtil.GetCheapestRushBuildingId();
		GameObject cheapestEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Map.Fixtures[cheapestBuilding].EntityTemplateId);
		UpgradeComponent uc = cheapestEt.GetComponent<UpgradeComponent>();

		UpgradeData ud = GameState.Map.Fixtures[cheapestBuilding].Upgrade;
		int cost = (int)(ud.UpgradeCompleteTime - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);

		string building1DisplayName = JB.Loc(cheapestEt.GetEntityTemplateId() + "_title", "Buildings");
		string building2DisplayName = String.Empty;
		
		if (RushCallbackTarget != null && RushCallbackTarget is UpgradeInteraction)
		{
			building2DisplayName = JB.Loc(((UpgradeInteraction)RushCallbackTarget).Controller.EntityTemplateId + "_title", "Buildings");
		}

		string body = JB.LocWithParams("rush_other_upgrade_body", new Dictionary<string, string> {
			{ "building1", building1DisplayName },
			{ "building2", building2DisplayName }
		});
		
		if (GameState.Player.GetResourceValue("e_resource_builders") < GameState.Player.GetResourceCapacity("e_resource_builders"))
		{
			UpsellRushPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<UpsellRushPopup>("UpsellRushPopup", true, false);
			popup.Setup(JB.Loc("rush_other_upgrade_title"), body, "OK", this, "RushUpgrade", cost, uc.UpgradeRequirements, -1, false, building1DisplayName, building2DisplayName);
			popup.RefocusOnBuilding = true;
		}
		else
		{
			RushPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup", true, false);
			popup.Setup(JB.Loc("rush_other_upgrade_title"), body, "OK", this, "RushUpgrade", cost, uc.UpgradeRequirements, -1, false, building1DisplayName, building2DisplayName);
			popup.RefocusOnBuilding = true;
		}
	}

	/// <summary>
	/// Rushes the cheapest upgrading building. If the Rush check passes, it processes the cost,
	/// queues the transaction, swaps the fixture for its upgraded template and runs the callback.
	/// If the check fails, it opens the out-of-resource UI, which can call RushUpgrade again by
	/// name. With no upgrading building, only the callback runs.
	/// </summary>
	public void RushUpgrade()
	{
		List<string> upgradingBuildings = GameState.Map.CurrentlyUpgradingIds;
		if (upgradingBuildings.Count <= 0)
		{
			TryRushCallback();
			return;
		}
				
		string cheapestBuilding = RushUtil.GetCheapestRushBuildingId();

		string entityTemplateId = GameState.Map.Fixtures[cheapestBuilding].EntityTemplateId;
		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		UpgradeComponent uc = et.GetComponent<UpgradeComponent>();
		EntityPersistentData data = GameState.Map.Fixtures[cheapestBuilding];

		UpgradeData ud = data.Upgrade;

		string upgradeEntityId = uc.UpgradeEntityTemplateId;
		GameObject upgradeEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(upgradeEntityId);
		if (ud != null)
		{
			Dictionary<string, object> ctx = new Dictionary<string, object>();
			ctx["timeRemaining"] = (int)(ud.UpgradeCompleteTime - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);
			RequirementCheckResult results = uc.UpgradeRequirements.Check("Rush", null, ctx);
			if (results.Success)
			{
				uc.UpgradeRequirements.Process("Rush", null, ctx);
				ServiceLocator.QuestManager.HandleRequirementHook("UpgradeBuildingRequirement", entityTemplateId, 1);
				UpgradeFixtureRushTransaction ufft = new UpgradeFixtureRushTransaction(cheapestBuilding);
				ufft.queue();
				ServiceLocator.SoundManager.PlayClip("GM_UI_Building_Construction_Complete_02");
				
				GameObject c = FixtureMap[data.Fixture.XPos][data.Fixture.YPos];

				c.GetComponent<UpgradeInteraction>().ClearGuitarPick();
				c.GetComponent<UpgradeInteraction>().HideUpgradeTreament();

				UpgradeFixture(data.Fixture.XPos, data.Fixture.YPos, upgradeEntityId, cheapestBuilding, c.GetComponent<InteractionController>());
				ServiceLocator.TriggerManager.HandleTrigger(et, "OnUpgradeComplete");
				ServiceLocator.UIManager.TownHUD.SyncHUD();
				TryRushCallback();
				
			}
			else
			{
				Dictionary<string, int> deltas = uc.UpgradeRequirements.GetConsumeDeltas("Rush", ctx);
				ServiceLocator.UIManager.ShowOutOfResource(deltas, "upgrade_rush", entityTemplateId, this, "RushUpgrade", null, false);
			}
		}
	}

	/// <summary>
	/// Invokes the stored method by name through an EventDelegate, then clears both fields so the
	/// callback runs once.
	/// </summary>
	public void TryRushCallback()
	{
	    if (RushCallbackTarget != null)
	    {
	        EventDelegate dd = new EventDelegate();
	        dd.target = RushCallbackTarget;
	        dd.methodName = RushCallbackMethod;
	        dd.Execute();
	        RushCallbackMethod = null;
	        RushCallbackTarget = null;
	    }
	}

	/// <summary>
	/// Keyed by the lower-left footprint tile, so a tile covered by another part of a fixture
	/// returns null, as does a cleared entry.
	/// </summary>
	public GameObject GetFixtureByPosition(int x, int y)
	{
		if (FixtureMap.ContainsKey(x) && FixtureMap[x].ContainsKey(y))
		{
			return FixtureMap[x][y];
		}
		return null;
	}

	/// <summary>
	/// Resolves an entity id to its object through its stored lower-left tile, logging and
	/// returning null at each missing step.
	/// </summary>
	public GameObject GetFixtureByEntityId(string buildingId)
	{
		if (!GameState.Map.Fixtures.ContainsKey(buildingId))
		{
			// This a ripe area for a crash, due to rigs or interactions with out of date building references
			GameLog.warn("Couldn't find building ID to set interaction as visible " + buildingId);
			return null;
		}
		
		EntityPersistentData data = GameState.Map.Fixtures[buildingId];
		if (data == null)
		{
			return null;
		}
		
		if (!FixtureMap.ContainsKey(data.Fixture.XPos))
		{
			GameLog.warn("Fixture map didn't contain building X " + buildingId + " - " + data.Fixture.XPos);
			return null;
		}
		if (!FixtureMap[data.Fixture.XPos].ContainsKey(data.Fixture.YPos))
		{
			GameLog.warn("Fixture map didn't contain building Y " + buildingId + " - " + data.Fixture.YPos);
			return null;
		}

		return FixtureMap[data.Fixture.XPos][data.Fixture.YPos];
	}

	/// <summary>
	/// Linear search over FixtureControllers, so only fixtures with an InteractionController are
	/// found; the first match wins.
	/// </summary>
	public GameObject GetFixtureByEntityTemplateId(string entityTemplateId)
	{
		foreach(InteractionController ic in FixtureControllers)
		{
			if (ic.EntityTemplateId == entityTemplateId)
			{
				return ic.gameObject;
			}
		}

		return null;
	}

    public GameObject GetFixtureEntityId(string entityId)
    {
        foreach (InteractionController ic in FixtureControllers)
        {
            if (ic.EntityId == entityId)
            {
                return ic.gameObject;
            }
        }

        return null;
    }
	
	/// <summary>
	/// Highlights or unhighlights one building. With showArrow, the previously arrowed fixture is
	/// unhighlighted first and this one becomes HighlightedFixture. Active ids are recorded for
	/// ClearBuildingHighlights.
	/// </summary>
	public GameObject HighlightFixture(string buildingId, bool active, bool showArrow = true)
	{
		EntityPersistentData data = GameState.Map.Fixtures[buildingId];
		if (data == null)
		{
			return null;
		}
		if (showArrow && HighlightedFixture != null)
		{
			HighlightedFixture.GetComponent<InteractionController>().SetHighlightState(false, false);
			HighlightedFixture = null;
		}

		GameObject fixture = FixtureMap[data.Fixture.XPos][data.Fixture.YPos];
		fixture.GetComponent<InteractionController>().SetHighlightState(active, showArrow);
		if (showArrow)
		{
			HighlightedFixture = fixture;
		}
		
		if (active)
		{
			highlightedBuildings.Add(buildingId);
		}
		return fixture;
	}
	
	public void ClearHighlightedFixture()
	{
		if (HighlightedFixture != null)
		{
			HighlightedFixture.GetComponent<InteractionController>().SetHighlightState(false, false);
			HighlightedFixture = null;
		}
	}

	/// <summary>
	/// Makes one building the only interactive one: it gets SetOnlyInteractive, while every other
	/// fixture, the rigs and the HUD are made non-interactive. An unknown id changes nothing.
	/// </summary>
	public void ForceFixtureInteraction(string buildingId)
	{
		if (!GameState.Map.Fixtures.ContainsKey(buildingId))
		{
			return;
		}

		foreach (EntityPersistentData data in GameState.Map.Fixtures.Values)
		{
			if (data == null)
			{
				continue;
			}
			GameObject fixture = FixtureMap[data.Fixture.XPos][data.Fixture.YPos];

			if (data.EntityId == buildingId)
			{
				if (fixture.HasComponent<InteractionController>())
				{
					fixture.GetComponent<InteractionController>().SetOnlyInteractive();
				}
				if (fixture.HasComponent<ExcavateInteractionController>())
				{
					fixture.GetComponent<ExcavateInteractionController>().SetOnlyInteractive();
				}
			}
			else
			{
				if (fixture && fixture.HasComponent<InteractionController>())
				{
					fixture.GetComponent<InteractionController>().SetInteractive(false);
				}
				if (fixture && fixture.HasComponent<ExcavateInteractionController>())
				{
					fixture.GetComponent<ExcavateInteractionController>().SetInteractive(false);
				}
			}
		}

		MapRigsManager.SetInteractive(false);
		
		if (ServiceLocator.UIManager.TownHUD != null)
		{
			ServiceLocator.UIManager.TownHUD.DisableHudInteraction();
		}
	}
	
	/// <summary>
	/// Snapshot of the non-null fixture records, so callers can iterate while the live collection
	/// changes.
	/// </summary>
	public List<EntityPersistentData> GetFixtureCopy()
	{
		List<EntityPersistentData> copy = new List<EntityPersistentData>();
		foreach (EntityPersistentData data in GameState.Map.Fixtures.Values)
		{
			if (data == null)
			{
				continue;
			}
			copy.Add(data);
		}
		return copy;
	}
	
	/// <summary>
	/// Refreshes the child interactions of every loaded fixture; records with no FixtureMap entry
	/// are logged and skipped.
	/// </summary>
	public virtual void RefreshAllInteractions()
	{
		List<EntityPersistentData> fixtures = this.GetFixtureCopy();
		foreach (EntityPersistentData data in fixtures)
		{
			if (data == null)
			{
				continue;
			}
			if (!FixtureMap.ContainsKey(data.Fixture.XPos) || !FixtureMap[data.Fixture.XPos].ContainsKey(data.Fixture.YPos))
			{
				// accounts for missing fixture map entries
				GameLog.warn("Fixture map did not contain " + data.EntityTemplateId);
				continue;
			}
			GameObject fixture = FixtureMap[data.Fixture.XPos][data.Fixture.YPos];

			if (fixture && fixture.HasComponent<InteractionController>())
			{
				fixture.GetComponent<InteractionController>().RefreshChildInteractions();
			}
		}
	}

	public void EnableAllInteractions()
	{
		this.EnableAllFixtureInteractions();

		if (ServiceLocator.UIManager.TownHUD != null)
		{
			ServiceLocator.UIManager.TownHUD.EnableHUDInteraction();
		}
	}

	/// <summary>
	/// Makes every fixture interactive, preferring the InteractionController when both controller
	/// types exist, and then the rigs.
	/// </summary>
	public virtual void EnableAllFixtureInteractions()
	{
		foreach (EntityPersistentData data in GameState.Map.Fixtures.Values)
		{
			if (data == null)
			{
				continue;
			}
			GameObject fixture = FixtureMap[data.Fixture.XPos][data.Fixture.YPos];
			if (fixture != null)
			{
				if (fixture.HasComponent<InteractionController>())
				{
					fixture.GetComponent<InteractionController>().SetInteractive(true);
				}
				else if (fixture.HasComponent<ExcavateInteractionController>())
				{
					fixture.GetComponent<ExcavateInteractionController>().SetInteractive(true);
				}
			}
		}
		MapRigsManager.SetInteractive(true);
	}

	public void DisableAllInteractions()
	{
		this.DisableAllFixtureInteractions();

		if(ServiceLocator.UIManager.TownHUD != null)
		{
			ServiceLocator.UIManager.TownHUD.DisableHudInteraction();
		}
	}

	/// <summary>
	/// Leaves HighlightedFixture interactive so a highlighted target stays tappable; the rigs are
	/// disabled only when the manager exists.
	/// </summary>
	public virtual void DisableAllFixtureInteractions()
	{
		foreach (EntityPersistentData data in GameState.Map.Fixtures.Values)
		{
			if (data == null)
			{
				continue;
			}
			GameObject fixture = FixtureMap[data.Fixture.XPos][data.Fixture.YPos];
			if (fixture != null)
			{
				if (HighlightedFixture == null || fixture != HighlightedFixture)
				{
					if (fixture.HasComponent<InteractionController>())
					{
						fixture.GetComponent<InteractionController>().SetInteractive(false);
					}
					else if (fixture.HasComponent<ExcavateInteractionController>())
					{
						fixture.GetComponent<ExcavateInteractionController>().SetInteractive(false);
					}
				}
			}
		}

		if (this.MapRigsManager != null)
		{
			this.MapRigsManager.SetInteractive(false);
		}
	}
	
	/// <summary>
	/// Each recorded id is unhighlighted with the default showArrow of true, and then the list is
	/// replaced.
	/// </summary>
	public void ClearBuildingHighlights()
	{
		foreach (string id in highlightedBuildings)
		{
			HighlightFixture(id, false);
		}
		highlightedBuildings = new List<string>();
	}
	
	public void EnableFixture(string buildingId, bool enable)
	{
		EntityPersistentData data = GameState.Map.Fixtures[buildingId];
		if (data == null)
		{
			return;
		}
		
		GameObject fixture = FixtureMap[data.Fixture.XPos][data.Fixture.YPos];
		if (fixture == null)
		{
			return;
		}
		if (fixture.HasComponent<InteractionController>())
		{
			fixture.GetComponent<InteractionController>().SetEnabled(enable);
		}
		else if (fixture.HasComponent<ExcavateInteractionController>())
		{
			fixture.GetComponent<ExcavateInteractionController>().SetEnabled(enable);
		}
	}
	
	public void EnableAllFixtures()
	{
		foreach (EntityPersistentData data in GameState.Map.Fixtures.Values)
		{
			EnableFixture(data.EntityId, true);
		}
	}

	public List<GameObject> GetAllFixtures()
	{
		List<GameObject> retvalue = new List<GameObject>();
		foreach (EntityPersistentData data in GameState.Map.Fixtures.Values)
		{
			GameObject fixture = FixtureMap[data.Fixture.XPos][data.Fixture.YPos];
			if (fixture != null)
			{
				retvalue.Add(fixture);
			}
		}
		return retvalue;
	}
	
	/// <summary>
	/// Shows or hides the child interactions of the fixture with that id.
	/// </summary>
	public void SetInteractionVisible(string buildingId, bool show)
	{
		GameObject fixture = GetFixtureByEntityId(buildingId);
		if (fixture != null && fixture.HasComponent<InteractionController>())
		{
			fixture.GetComponent<InteractionController>().SetChildInteractionsVisible(show);
		}
	}

	/// <summary>
	/// Focuses on the centre of the footprint, half its size along both tile axes from the
	/// lower-left tile.
	/// </summary>
	public void FocusOnFixture(string buildingId)
	{
		EntityPersistentData data = GameState.Map.Fixtures[buildingId];
		if (data == null)
		{
			return;
		}
		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
		FixtureComponent fixtureComponent = et.GetComponent<FixtureComponent>();
		
		FixtureData fd = data.Fixture;
		Vector3 fixturePos = GetTilePosition(fd.XPos + fixtureComponent.XSize/2f, fd.YPos + fixtureComponent.YSize/2f);
		
		FocusOnFixture(fixturePos);
	}

	/// <summary>
	/// Tweens the camera over 0.5 s to the point, raised by 75 units and clamped to the current
	/// bounds. Camera smoothing stays on until onGameBoardCorrectionComplete turns it off.
	/// </summary>
	public void FocusOnFixture(Vector3 fixturePos)
	{
		Vector3 screenPos = ServiceLocator.GameboardCamera.GetComponent<Camera>().WorldToScreenPoint(fixturePos);
		
		ServiceLocator.GameboardCamera.DoSmoothing = true;
		iTween.MoveTo(ServiceLocator.GameboardCamera.gameObject, iTween.Hash("position", new Vector3(Math.Min(MaxX, Math.Max(MinX, fixturePos.x)), Math.Min(MaxY, Math.Max(MinY, fixturePos.y + 75)), ServiceLocator.GameboardCamera.transform.position.z), "time", 0.5f, "oncomplete", "onGameBoardCorrectionComplete", "oncompletetarget", gameObject));
	}
	
	/// <summary>
	/// Pans so the screen point ends up at a reference centre 125 pixels below the middle of the
	/// SCREEN_WIDTH by SCREEN_HEIGHT area, which is itself centred on the real screen. The pixel
	/// offset is added to the camera's screen position, converted back to world space and clamped.
	/// </summary>
	public void FocusOnScreenPoint(Vector3 targetVector)
	{
		Vector3 origin = new Vector3((screenDimensions.x - GameConstants.SCREEN_WIDTH) / 2.0f, (screenDimensions.y - GameConstants.SCREEN_HEIGHT) / 2.0f);
		Vector3 center = new Vector3(GameConstants.SCREEN_WIDTH / 2, GameConstants.SCREEN_HEIGHT / 2 - 125, 0) + origin;
		Vector3 delta = targetVector - center;
	
		Vector3 worldIntersection = ServiceLocator.GameboardCamera.GetComponent<Camera>().WorldToScreenPoint(ServiceLocator.GameboardCamera.transform.localPosition) + delta;
	
		Vector3 worldPos = ServiceLocator.GameboardCamera.GetComponent<Camera>().ScreenToWorldPoint(worldIntersection);
		
		float posX = worldPos.x;
		float posY = worldPos.y;
		
		if (worldPos.x > MaxX)
		{
			posX = MaxX;
		}
		if (worldPos.x < MinX)
		{
			posX = MinX;
		}
		if (worldPos.y > MaxY)
		{
			posY = MaxY;
		}
		if (worldPos.y < MinY)
		{
			posY = MinY;
		}
		
		worldPos = new Vector3(posX, posY, worldPos.z);
		iTween.MoveTo(ServiceLocator.GameboardCamera.gameObject, iTween.Hash("position", new Vector3(worldPos.x, worldPos.y, ServiceLocator.GameboardCamera.transform.position.z), "time", 0.5f, "oncomplete", "onGameBoardCorrectionComplete", "oncompletetarget", gameObject));
	
	}

	public void onGameBoardCorrectionComplete()
	{
		ServiceLocator.GameboardCamera.DoSmoothing = false;
	}

	/// <summary>
	/// Plays the first TweenPosition under the gatehouse when it rests at its start y, and returns
	/// true if it started. In PvpMapScene the close also plays a sound after FTUE and shakes the
	/// camera when the tween finishes.
	/// </summary>
	public bool CloseGate()
    {
        GameObject gatehouse = this.GetGatehouse();
        if (gatehouse != null)
        {
			if (this is PvpMapScene && GameState.Player.HasCompletedFTUE)
				ServiceLocator.SoundManager.PlayClip("UI_gate_close");
			
            TweenPosition[] comps = gatehouse.GetComponentsInChildren<TweenPosition>();
            if (comps.Length > 0)
            {
                if (comps[0].gameObject.transform.localPosition.y == comps[0].from.y)
                {
                    if (this is PvpMapScene)
                    {
                        comps[0].SetOnFinished(delegate()
                            {
                                this.ShakeCamera(15f);
                            });
                    }
                    comps[0].Play();
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Plays the second TweenPosition under the gatehouse when it rests at its start y.
    /// </summary>
    public void OpenGate()
    {
        GameObject gatehouse = this.GetGatehouse();
        if (gatehouse != null)
        {
            TweenPosition[] comps = gatehouse.GetComponentsInChildren<TweenPosition>();
            if (comps.Length > 0)
            {
                if (comps[1].gameObject.transform.localPosition.y == comps[1].from.y)
                {
                    comps[1].Play();
                }
            }
        }
    }
    
    /// <summary>
    /// Shakes the scene camera by amount in x and y for time seconds through iTween.
    /// </summary>
    public void ShakeCamera(float amount = 10, float time = .5f)
    {
        System.Collections.Hashtable ht = new System.Collections.Hashtable();
        ht.Add("x", amount);
        ht.Add("y", amount);
        ht.Add("time", time);
        iTween.ShakePosition(sceneCamera.gameObject, ht);
    }

	/// <summary>
	/// Returns the first fixture whose template inherits the gatehouse base, looked up by its
	/// lower-left tile, or null if there is none.
	/// </summary>
	public GameObject GetGatehouse()
	{
		foreach (EntityPersistentData data in GameState.Map.Fixtures.Values)
    	{
			GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
			if (et.Inherits("e_building_gatehouse_base"))
        	{
				return FixtureMap[data.Fixture.XPos][data.Fixture.YPos];
        	}
    	}
		return null;
	}

	/// <summary>
	/// Tears the scene down: ambience and touch handlers off, selection dropped, tile map,
	/// fixtures, UI-root children and arrows destroyed, HUD hidden, and rigs cleared.
	/// </summary>
	public override void OnHide()
	{
		TimeTracker.Reset();

		StopAmbienceSources();
		DisableAllTouchInteractions();
		DeselectActiveFixture();
		
		if (tileMap != null)
		{
			UnityEngine.Object.Destroy(tileMap.gameObject);
		}
		
		if (FixtureContainer != null)
		{
			FixtureContainer.DestroyAllChildren();
			UnityEngine.Object.Destroy(FixtureContainer);
		}
		
		if (ServiceLocator.GameboardUIRoot != null)
		{
			ServiceLocator.GameboardUIRoot.DestroyAllChildren();
		}
		
		if (HUD != null)
		{
			HUD.SetActive(false);
		}
		
		if (MovementArrows != null)
		{
			for (int i = 0; i < MovementArrows.Length; i++)
			{
				UnityEngine.Object.Destroy(MovementArrows[i]);
			}
		}

		if (MapRigsManager != null)
		{
			MapRigsManager.Clear();
			MapRigsManager = null;
		}
	}

	/// <summary>
	/// Applies momentum each frame. A zoom with a target stops exactly at the target once it is
	/// passed in the direction of travel; without a target, friction decays the velocity. Swipe
	/// velocity below swipeVelocityMin on an axis is dropped, and the rest pans the camera and
	/// decays. Example: ZoomIn to 1.0 at 1.5 from 0.6 raises the zoom by 1.5 per second and snaps
	/// it to 1.0 on the first frame it exceeds that.
	/// </summary>
	public void UpdateCamera()
	{
		if (zoomVelocity != 0)
		{
			// if too close to zero snap to zero
			if (Mathf.Abs(zoomVelocity) < zoomVelocityMin)
			{
				zoomVelocity = 0;
			}
			
			UpdateZoom();
			
			if (zoomFactorTarget > 0)
			{
				if ((zoomVelocity < 0 && sceneCamera.ZoomFactor < zoomFactorTarget) || (zoomVelocity > 0 && sceneCamera.ZoomFactor > zoomFactorTarget))
				{
					sceneCamera.ZoomFactor = zoomFactorTarget;
					zoomFactorTarget = 0;
					zoomVelocity = 0;
				}
			}
			else
			{
				zoomVelocity *= Mathf.Pow(zoomFriction, Time.deltaTime);
			}
		}
		
		if (swipeVelocity.x != 0 || swipeVelocity.y != 0)
		{
			// Modified to prevent jitter by forcing velocity to zero below threshold
			if (Mathf.Abs(swipeVelocity.x) < swipeVelocityMin)
			{
				swipeVelocity.x = 0;
			}

			if (Mathf.Abs(swipeVelocity.y) < swipeVelocityMin)
			{
				swipeVelocity.y = 0;
			}
			
			MoveWorld(-swipeVelocity);
			swipeVelocity *= Mathf.Pow(swipeFriction, Time.deltaTime);
		}		
	}
	
	/// <summary>
	/// Smallest zoom at which the visible area fits inside the world on both axes, never below
	/// globalMin. Example: a 1366-wide target over the 5025-unit world width gives 0.272; a
	/// 1024x768 target gives about 0.204 and 0.203, so 0.21 wins.
	/// </summary>
	public float CalculateMinZoom(float globalMin = GLOBAL_MIN_ZOOM)
	{
		float yRatio = 1 / ((WorldMax.y - WorldMin.y) / targetResolution.y);
		float xRatio = 1 / ((WorldMax.x - WorldMin.x) / targetResolution.x);
		float calcdMinZoom = Math.Max(xRatio, Math.Max(yRatio, globalMin));
		return calcdMinZoom;
	}


	/// <summary>
	/// Changes the zoom by velocity times frame time, clamps it to [min, max], and pans to offset
	/// the shift of the pinch point. Example: zoomPoint (200, 0) going from zoom 0.5 to 0.6 maps to
	/// world offsets of 400 and then 333.3, and half the difference, about 33 units, is applied.
	/// Bounds are updated before the pan so that the clamp uses the new zoom.
	/// </summary>
	public void UpdateZoom()
	{
		Vector2 oldZoomPoint = zoomPoint/sceneCamera.ZoomFactor;
		
		float minZoom = CalculateMinZoom();

		sceneCamera.ZoomFactor += zoomVelocity * Time.deltaTime;
		sceneCamera.ZoomFactor = Mathf.Clamp(sceneCamera.ZoomFactor, minZoom, maxZoom);
		
		// recalculate the new zoomPoint in this new zoomlevel
		Vector2 updatedZoomPoint = zoomPoint/sceneCamera.ZoomFactor;
		// this value will ensure we have recalculated the zoomPoint to the new zoomFactor, but then translated it so the world doesn't appear to
		// zoom *into* the zoompoint, rather it would appear to zoom *out from* the zoompoint, which would be unexpected user behavior.
		Vector2 pullbackCompensation = (oldZoomPoint - updatedZoomPoint)*0.5f;

		UpdateCameraBounds();
		MoveWorld(pullbackCompensation);
        UpdateCameraAudioPosition();
	}

    /// <summary>
    /// Moves the camera's z linearly from -5000 at minZoom to -4000 at maxZoom. Example: min 0.21,
    /// max 1.5 and zoom 0.6 give a ratio of about 0.30 and a z of about -4698.
    /// </summary>
    public void UpdateCameraAudioPosition()
    {
        float currZoom = sceneCamera.ZoomFactor;
        float maxRange = maxZoom - minZoom;
        float zoomRatio = (currZoom - minZoom) / maxRange;

        const float MAX_DIST_FROM_BASE_POS = 1000f;
        const float POS_Z = -5000.0f;

        float posZ =  POS_Z + MAX_DIST_FROM_BASE_POS * zoomRatio;

        sceneCamera.gameObject.transform.position = new Vector3(sceneCamera.gameObject.transform.position.x, sceneCamera.gameObject.transform.position.y, posZ);
    }

	/// <summary>
	/// Called on every pinch event. It removes the tap and drag handlers directly and leaves their
	/// enabled flags set, so OnZoomEnd is what subscribes them again.
	/// </summary>
	public void OnZoomStart()
	{
		disableSwipe();

		EasyTouch.On_SimpleTap -= OnClick;
		EasyTouch.On_LongTapEnd -= OnClick;
		EasyTouch.On_Drag -= OnDrag;
		EasyTouch.On_DragEnd -= OnDragEnd;
	}

	/// <summary>
	/// A pinch out gives a positive zoom velocity of deltaPinch * 0.04, clamped to [0.3, 2]. For
	/// example, deltaPinch 20 gives 0.8, and deltaPinch 2 gives the 0.3 floor.
	/// </summary>
	public void OnZoomOut(Gesture gesture)
	{
		OnZoomStart();
			
		zoomPoint = gesture.position - screenDimensions / 2;
		zoomVelocity = gesture.deltaPinch * zoomMultiplier;
		if (zoomVelocity < zoomVelocityMin)
		{
			zoomVelocity = zoomVelocityMin;
		}
		else if (zoomVelocity > zoomVelocityMax)
		{
			zoomVelocity = zoomVelocityMax;
		}
	}

	/// <summary>
	/// A pinch in is the mirror case: -deltaPinch * 0.04, clamped to [-2, -0.3].
	/// </summary>
	public void OnZoomIn(Gesture gesture)
	{
		OnZoomStart();

		zoomPoint = gesture.position - screenDimensions / 2;

        zoomVelocity = -gesture.deltaPinch * zoomMultiplier;
		if (zoomVelocity > -zoomVelocityMin)
		{
			zoomVelocity = -zoomVelocityMin;
		}
		else if (zoomVelocity < -zoomVelocityMax)
		{
			zoomVelocity = -zoomVelocityMax;
		}
	}

	/// <summary>
	/// Above zoom 1, sets a negative velocity that grows with the overshoot along an ease curve,
	/// with no target, so friction brings the zoom to rest. Example: maxZoom 1.5 and zoom 1.25 give
	/// delta 0.5, 1 - cos(pi/4) = 0.293, and a velocity of about -0.73.
	/// </summary>
	public void OnZoomEnd(Gesture gesture)
	{
		// snap to 1 if zooming in to a close
		if (sceneCamera.ZoomFactor > 1)
		{
			float delta = (sceneCamera.ZoomFactor - 1) / (maxZoom - 1);
			zoomVelocity = Mathf.Lerp(0.0f, -2.5f, 1.0f - Mathf.Cos( delta * Mathf.PI * 0.5f ) );
		}
        EasyTouch.On_SimpleTap += OnClick;
		EasyTouch.On_LongTapEnd += OnClick;
		EasyTouch.On_Drag += OnDrag;
		EasyTouch.On_DragEnd += OnDragEnd;
	}

	/// <summary>
	/// Saves the world point at the screen centre for RestoreZoom, then zooms toward the world
	/// position at vel until the factor reaches amount.
	/// </summary>
	public void ZoomIn(Vector3 worldPosition, float amount = 1.0f, float vel = 1.5f)
	{
		cameraPositionTarget = sceneCamera.GetComponent<Camera>().ScreenToWorldPoint(new Vector3 (screenDimensions.x/2, screenDimensions.y/2, 0));
		zoomPoint = sceneCamera.GetComponent<Camera>().WorldToScreenPoint(worldPosition);
		zoomVelocity = sceneCamera.ZoomFactor < amount ? vel : -vel;
		zoomFactorTarget = amount;
	}

	/// <summary>
	/// Zooms back to initialCameraZoom around the point saved by ZoomIn, at a fixed 1.5 in
	/// whichever direction is needed.
	/// </summary>
	public void RestoreZoom()
	{
		zoomPoint = sceneCamera.GetComponent<Camera>().WorldToScreenPoint(cameraPositionTarget);
		if (sceneCamera.ZoomFactor < initialCameraZoom)
		{
			zoomVelocity = 1.5f;
		}
		else
		{
			zoomVelocity = -1.5f;
		}
		zoomFactorTarget = initialCameraZoom;
	}

	
	/// <summary>
	/// Zooms without a target, so friction is what stops it.
	/// </summary>
	public void ZoomInCenter(float vel = 1.0f)
	{
		zoomPoint = new Vector3 (screenDimensions.x/2, screenDimensions.y/2, 0);
		zoomVelocity = vel;
	}

	public void ZoomOutCenter(float vel = 1.0f)
	{
		zoomPoint = new Vector3 (screenDimensions.x/2, screenDimensions.y/2, 0);
		zoomVelocity = -vel;
	}

	/// <summary>
	/// Distance per axis by which the camera lies outside the current bounds; zero for an axis
	/// inside them.
	/// </summary>
	public Vector2 AmountGameboardOutOfBounds()
	{
		float x = 0.0f;
		float y = 0.0f;
		if (ServiceLocator.GameboardCamera.transform.position.x > MaxX)
		{
			
			x += ServiceLocator.GameboardCamera.transform.position.x - MaxX;
		}

		if (ServiceLocator.GameboardCamera.transform.position.x < MinX)
		{
			x += MinX - ServiceLocator.GameboardCamera.transform.position.x;
		}
		
		if (ServiceLocator.GameboardCamera.transform.position.y > MaxY)
		{
			
			y += ServiceLocator.GameboardCamera.transform.position.y - MaxY;
		}
		
		if (ServiceLocator.GameboardCamera.transform.position.y < MinY)
		{
			y += MinY - ServiceLocator.GameboardCamera.transform.position.y;
		}

		return new Vector2(x, y);
	}
	
	/// <summary>
	/// If any axis is outside the bounds, tweens the camera back inside over 0.3 s.
	/// </summary>
	public void AlignToBounds()
	{

		bool alignNeeded = false;
		float posX = ServiceLocator.GameboardCamera.transform.position.x;
		float posY = ServiceLocator.GameboardCamera.transform.position.y;
		
		
		if (ServiceLocator.GameboardCamera.transform.position.x > MaxX)
		{
			posX = MaxX;
			alignNeeded = true;
		}
		if (ServiceLocator.GameboardCamera.transform.position.x < MinX)
		{
			posX = MinX;
			alignNeeded = true;
		}
		if (ServiceLocator.GameboardCamera.transform.position.y > MaxY)
		{
			posY = MaxY;
			alignNeeded = true;
		}
		if (ServiceLocator.GameboardCamera.transform.position.y < MinY)
		{
			posY = MinY;
			alignNeeded = true;
		}
		
		if (alignNeeded)
		{
			iTween.MoveTo(ServiceLocator.GameboardCamera.gameObject, iTween.Hash("position", new Vector3(posX, posY, ServiceLocator.GameboardCamera.transform.position.z), "time", 0.3f, "oncomplete", "onGameBoardCorrectionComplete", "oncompletetarget", gameObject));
		}
	}

	/// <summary>
	/// Clamps the camera position plus slideAmount to the bounds on each axis; z is not clamped.
	/// Example: camera x 6000 with MaxX 6066 and a slide of 100 ends at 6066.
	/// </summary>
	public virtual Vector3 GetConstrainedPosition(Vector3 slideAmount)
	{
		Vector3 slideTarget = sceneCamera.transform.position + slideAmount;
		
		if (slideTarget.x > MaxX) 
		{
			slideTarget.x = MaxX;
		}
		if (slideTarget.x < MinX) 
		{
			slideTarget.x = MinX;
		}
		if (slideTarget.y > MaxY) 
		{
			slideTarget.y = MaxY;
		}
		if (slideTarget.y < MinY) 
		{
			slideTarget.y = MinY;
		}
		
		return slideTarget;
	}

	protected IEnumerator UpdateCameraBoundsCoroutine()
	{
		yield return new WaitForEndOfFrame();
		UpdateCameraBounds();	
	}

	/// <summary>
	/// Shrinks the world rectangle by half the visible area on each side. Example: a 1024x768
	/// target at zoom 0.5 sees 2048x1536, so MaxX = 7090 - 1024 = 6066 and MinX = 2065 + 1024 =
	/// 3089. CalculateMinZoom keeps the visible area no wider than the world, so Min does not
	/// exceed Max at allowed zooms.
	/// </summary>
	public void UpdateCameraBounds()
	{
		float sizeScale = 1f;
		if (screenDimensions.y > nativeResolution.y)
		{
			sizeScale = screenDimensions.y / nativeResolution.y;
		}
		
		MaxX = WorldMax.x - (targetResolution.x / (2 * sceneCamera.ZoomFactor));
		MaxY = WorldMax.y - (targetResolution.y / (2 * sceneCamera.ZoomFactor));
        MinX = WorldMin.x + (targetResolution.x / (2 * sceneCamera.ZoomFactor));
        MinY = WorldMin.y + (targetResolution.y / (2 * sceneCamera.ZoomFactor));
	}


	protected bool IsOutOfBounds(Vector3 target)
	{		
		if (target.x > MaxX)
		{
			return true;
		}
		if (target.x < MinX)
		{
			return true;
		}
		if (target.y > MaxY)
		{
			return true;
		}
		if (target.y < MinY)
		{
			return true;
		}
		
		return false;
	}

	protected void ApplyMomentum(Vector3 slideAmount)
	{
		Vector3 slideTarget = GetConstrainedPosition(slideAmount);
	
		iTween.MoveTo(sceneCamera.gameObject, iTween.Hash("position", slideTarget, "time", 0.5f, "ease", iTween.EaseType.easeOutSine));
	}
	
	/// <summary>
	/// Taps are ignored over submenus, during buy placement and while a fling is moving, and
	/// IgnoreNextClick is consumed only by taps that pass those checks. In the editor Placement
	/// state a tap places the selected asset at the cursor, and in the hero states a tap does
	/// nothing here. Otherwise, a tap on nothing pickable that did not start on the HUD and is
	/// outside a script deselects.
	/// </summary>
	public virtual void OnClick(Gesture gesture)
	{
		if (IsFingerOnSubmenu(gesture.position))
		{
			return;
		}

		if (IsPlacementState() || swipeVelocity.x != 0 || swipeVelocity.y != 0)
		{
			return;
		}
		
		if (IgnoreNextClick)
		{
			IgnoreNextClick = false;
			return;
		}
		
		Vector3 tileOrigin = new Vector3(0, 0, 0);
		if (tileMap != null)
		{
			tileOrigin = Terrain.GuideLayerTileMap.transform.TransformDirection(tileOrigin);
		}
		
		if (State == MapState.Placement)
		{
			if (PlaceFixture(buyPlacementEntityId, cursorX, cursorY))
			{
				if (State != MapState.Placement)
				{
					State = MapState.Default;
				}
				
				ServiceLocator.UIHookManager.PumpScriptedUI();
			}
			
			return;
		}
		
		if (State == MapState.HeroPlacement || State == MapState.HeroProcessing)
		{
		
		}
		else if (gesture.pickObject == null && !startedOnHud && String.IsNullOrEmpty(ServiceLocator.UIHookManager.CurrentScriptEtID))
		{
			// A tap that hits no board collider also retracts flyouts and clears the highlight; a
			// tap that hits one deselects without refreshing all interactions and rigs.
			if (CheckBoardHit(gesture.position) == null)
			{
				ServiceLocator.UIManager.RetractFlyouts();
				this.ClearHighlightedFixture();
				this.DeselectActiveFixture();
			}
			else
			{
				this.DeselectActiveFixture(false);
			}
		}
	}
	
	/// <summary>
	/// Plays the template's tap sound at the fixture, or a generic button click, when the fixture
	/// is not already selected or forceSound is set. If both controller types exist, the Excavate
	/// one supplies the template id.
	/// </summary>
	public void PlayClickSound(GameObject fixture, bool forceSound = false)
	{
		bool newFixture = false;
		if (fixture != SelectedFixture)
		{
			newFixture = true;
		}
		
		newFixture = newFixture || forceSound;
		
		string et = String.Empty;
		if (fixture.HasComponent<InteractionController>())
		{
			et = fixture.GetComponent<InteractionController>().EntityTemplateId;
		}
		if (fixture.HasComponent<ExcavateInteractionController>())
		{
			et = fixture.GetComponent<ExcavateInteractionController>().EntityTemplateId;
		}
		GameObject fixtureEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(et);
		
		if (newFixture)
		{
			FixtureComponent fc = fixtureEt.GetComponent<FixtureComponent>();
			if (fc != null && !String.IsNullOrEmpty(fc.TapSound))
			{
				ServiceLocator.SoundManager.PlayClip(fc.TapSound, fixture.GetAudioPosition());
			}
			else
			{
				ServiceLocator.SoundManager.ButtonClick();
			}
		}
	}
	
	/// <summary>
	/// Selects a fixture that has either controller and refreshes interactions; a movable one is
	/// lifted to the foreground layer with arrows around it. Returns false for objects with neither
	/// controller.
	/// </summary>
	public bool SelectFixture(GameObject fixture)
	{
		ServiceLocator.UIManager.RetractFlyouts();
		if (fixture.HasComponent<InteractionController>())
		{
			SelectedFixture = fixture;
			InteractionController ic = fixture.GetComponent<InteractionController>();
			GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(ic.EntityTemplateId);
			if (ic.CanMove)
			{
				fixture.layer = GameConstants.FOREGROUND_LAYER;
				UpdateMovementArrows(et.GetComponent<FixtureComponent>(), ic.XPos, ic.YPos);
				TimeShim.CatchUp();
			}
			
			RefreshAllInteractions();
			return true;
		}
		else if (fixture.HasComponent<ExcavateInteractionController>())
		{
			SelectedFixture = fixture;
			RefreshAllInteractions();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Same placement as the render methods, but including fractional tile offsets and the depth
	/// formula based on the lower-right corner.
	/// </summary>
	public Vector3 TranslateTileToFixturePos(GameObject fixture, FixtureComponent fc, int tileX, int tileY, float offsetX, float offsetY)
	{
		Vector3 lowerLeftPos = GetTilePosition(tileX + offsetX, tileY + offsetY);
		Vector3 lowerRightPos = GetTilePosition(tileX + offsetX + fc.XSize, tileY + offsetY);
		lowerLeftPos.z = (lowerRightPos.x) / 1000f + (10000 - lowerRightPos.y) / -10f;
		
		lowerLeftPos.x += ((fc.XSize + fc.YSize) * (tileWidth / 4.0f));
		lowerLeftPos.y += ((fc.XSize - fc.YSize) * (tileHeight / 4.0f));
		
		if(fixture.GetComponent<Renderer>())
		{
			lowerLeftPos.y += fixture.GetComponent<Renderer>().bounds.size.y/2 - fixture.GetComponent<Renderer>().bounds.size.x/(2*tileWidth/tileHeight );
		}
		
		return lowerLeftPos;
	}
	
	/// <summary>
	/// Hands the caller a placeholder at once through the callback, so map entries and controllers
	/// exist before the real asset loads. When the asset arrives, its sprite, collider mesh and
	/// children are transplanted into the placeholder and the loaded object is destroyed; the
	/// placeholder is then reported through OnFixtureLoaded.
	/// </summary>
	protected void RecycleFixtureAsset(string asset, EntityPersistentData etData, GameObject container, AssetReady callback)
	{
		TimeTracker.StartTime("Exec." + asset);
		GameObject placeholder = ServiceLocator.ResourceCache.FetchPrefabFromDisk("FixturePlaceholder");
		callback(placeholder);
				
		TimeTracker.DeltaTime("Exec." + asset, false);

		TimeTracker.StartTime("Load." + asset);
		ServiceLocator.ResourceCache.Create(asset, container, delegate (GameObject go)
		{
			if (go == null)
			{
				ServiceLocator.Stats.Count("load_fail", "map", asset);
				GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(etData.EntityTemplateId);
				// A failed load during combat, for a template with a StatisticsComponent, aborts
				// with a panic. Otherwise the placeholder stands in and still counts as loaded, so
				// scene loading can complete.
				if (ServiceLocator.PvpManager.IsCombatRunning && et.HasComponent<StatisticsComponent>())
				{
					ServiceLocator.MainGame.PanicExplicit("MapLoadError", "Map Load Error", "There was an issue loading the map. Please try again.", false);
				}
				else
				{
					if (GameConstants.isEditor || GameEnvironment.ENVIRONMENT == "dev")
					{
						ServiceLocator.UIManager.ShowFlyupText("Could not load '" + asset + "'", FlyupTextBehavior.ERROR);
						GameLog.error("Could not load asset '" + asset + "' (" + etData.EntityTemplateId + ")");
					}
					OnFixtureLoaded(etData.EntityId, etData.EntityTemplateId, placeholder, etData);
				}
			}
			else
			{
				// DestroyImmediate removes the placeholder's sprite, renderer and filter now
				// rather than at the end of the frame, before the real sprite component is added.
				DestroyImmediate(placeholder.GetComponent<tk2dSprite>());
				DestroyImmediate(placeholder.GetComponent<MeshRenderer>());
				DestroyImmediate(placeholder.GetComponent<MeshFilter>());
				try
				{
					tk2dSprite tmpTk2dSprite = placeholder.AddComponent<tk2dSprite>();
					tk2dSprite fsSprite = go.GetComponent<tk2dSprite>();
					tmpTk2dSprite.SetSprite(fsSprite.Collection, fsSprite.spriteId);
					tmpTk2dSprite.color = fsSprite.color;
					// The tk2dButton's up, down and pressed sprites are all set to the new sprite.
					if (placeholder.HasComponent<tk2dButton>())
					{
						placeholder.GetComponent<tk2dButton>().buttonDownSprite = tmpTk2dSprite.CurrentSprite.name;
						placeholder.GetComponent<tk2dButton>().buttonPressedSprite = tmpTk2dSprite.CurrentSprite.name;
						placeholder.GetComponent<tk2dButton>().buttonUpSprite = tmpTk2dSprite.CurrentSprite.name;
						placeholder.GetComponent<tk2dButton>().UpdateSpriteIds();
					}
			
					tmpTk2dSprite.MakePixelPerfect();
				}
				catch (System.Exception)
				{
					GameLog.error("Could not get sprite for asset: " + asset);
				}

			
			
				MeshCollider fsCollider = go.GetComponent<MeshCollider>();
				if (fsCollider != null)
				{
					MeshCollider phCollider = placeholder.GetComponent<MeshCollider>();
					if (phCollider == null)
					{
						phCollider = placeholder.AddComponent<MeshCollider>();
					}
					if (phCollider != null && fsCollider.sharedMesh != null)
					{
						// The placeholder's collider receives its own copy of the mesh.
						phCollider.sharedMesh = Instantiate(fsCollider.sharedMesh) as Mesh;
					}
				}
			
				// Children are listed first because reparenting while enumerating the transform
				// would change the collection being enumerated.
				List<Transform> fsChildren = new List<Transform>();
				foreach (Transform child in go.transform)
				{
					fsChildren.Add(child);
				}
				foreach (Transform child in fsChildren)
				{
					// Assigning parent keeps the world placement, so the old local values are
					// reapplied to keep the same offsets under the placeholder.
					Vector3 localPos = child.transform.localPosition;
					Vector3 localScale = child.transform.localScale;
					Quaternion localRotation = child.transform.localRotation;
					child.transform.parent = placeholder.transform;
					child.localPosition = localPos;
					child.localScale = localScale;
					child.localRotation = localRotation;
				}

				Vector3 adjPos = Vector3.zero;
				if (placeholder.HasComponent<InteractionController>())
				{
					// For Footprint
					if (placeholder.GetComponent<InteractionController>().Footprint != null)
					{
						// Footprints and the upgrade prompt are lowered by the same amount the
						// placeholder is raised below, which keeps them on the tiles when they
						// move with it.
						adjPos = placeholder.GetComponent<InteractionController>().Footprint.transform.position;
						adjPos.y -= placeholder.GetComponent<Renderer>().bounds.size.y/2 - placeholder.GetComponent<Renderer>().bounds.size.x/(2*tileWidth/tileHeight );
						placeholder.GetComponent<InteractionController>().Footprint.transform.position = adjPos;
					}
				
					Vector3 adjPosGP = Vector3.zero;
					// For Guitar Pick
					if (placeholder.HasComponent<UpgradeInteraction>())
					{
						if (placeholder.GetComponent<UpgradeInteraction>().UpgradePrompt != null)
						{
							adjPosGP = placeholder.GetComponent<UpgradeInteraction>().UpgradePrompt.transform.position;
							adjPosGP.y -= placeholder.GetComponent<Renderer>().bounds.size.y/2 - placeholder.GetComponent<Renderer>().bounds.size.x/(2*tileWidth/tileHeight );
							placeholder.GetComponent<UpgradeInteraction>().UpgradePrompt.transform.position = adjPosGP;	
						}
					}
				
					if (placeholder.GetComponent<InteractionController>().IsUpgrading() && placeholder.HasComponent<UpgradeInteraction>())
					{
						placeholder.GetComponent<UpgradeInteraction>().ShowUpgradeTreatment();
					}

					placeholder.GetComponent<InteractionController>().ToggleVisibility();				
				}
			
				if (placeholder.HasComponent<ExcavateInteractionController>())
				{
					// For Footprint
					if (placeholder.GetComponent<ExcavateInteractionController>().Footprint != null)
					{
						adjPos = placeholder.GetComponent<ExcavateInteractionController>().Footprint.transform.position;
						adjPos.y -= placeholder.GetComponent<Renderer>().bounds.size.y/2 - placeholder.GetComponent<Renderer>().bounds.size.x/(2*tileWidth/tileHeight );
						placeholder.GetComponent<ExcavateInteractionController>().Footprint.transform.position = adjPos;
					}
				}
			
				if (placeholder.HasComponent<DecoController>())
				{
					// For Footprint
					if (placeholder.GetComponent<DecoController>().Footprint != null)
					{
						adjPos = placeholder.GetComponent<DecoController>().Footprint.transform.position;
						adjPos.y -= placeholder.GetComponent<Renderer>().bounds.size.y/2 - placeholder.GetComponent<Renderer>().bounds.size.x/(2*tileWidth/tileHeight );
						placeholder.GetComponent<DecoController>().Footprint.transform.position = adjPos;
					}
				}

				placeholder.name = go.name;
				// Raises the placeholder by the same sprite-size offset the render methods use.
				placeholder.transform.position = new Vector3(placeholder.transform.position.x, placeholder.transform.position.y + placeholder.GetComponent<Renderer>().bounds.size.y/2 - placeholder.GetComponent<Renderer>().bounds.size.x/(2*tileWidth/tileHeight ), placeholder.transform.position.z );
				
				UnityEngine.Object.Destroy(go);

				TimeTracker.DeltaTime("Load." + asset, false);

				OnFixtureLoaded(etData.EntityId, etData.EntityTemplateId, placeholder, etData);
			}
		}, false);
	}
	
	/// <summary>
	/// Depth-sorted fixtures become GameObjects through RecycleFixtureAsset; other fixtures are
	/// painted as a sprite into layer 0 of the tile map. During buy placement, except for upgrades,
	/// the construction prefab replaces the fixture asset.
	/// </summary>
	protected void LoadFixture(FixtureComponent fc, AssetComponent ac, EntityPersistentData etData, bool isSelected = false, bool playSound = false, bool isUpgrade = false)
	{
		int tileX = etData.Fixture.XPos;
		int tileY = etData.Fixture.YPos;
		if (fc.DepthSort)
		{
		    bool isPurchase = (State == MapState.BuyPlacement) && !isUpgrade;
		    string assetPath = isPurchase ? "prefab:building_construction" : ac.Fixture; // hard coded since each game theme has different sized buildings
		    RecycleFixtureAsset(assetPath, etData, FixtureContainer, delegate(GameObject fixture)
			{
		        if (!FixtureMap.ContainsKey(tileX))
		        {
		            FixtureMap[tileX] = new Dictionary<int, GameObject>();
		        }
					

        		// Registers the object at its lower-left tile before anything else, overwriting
        		// any previous entry there.
        		FixtureMap[tileX][tileY] = fixture;
				fixture.transform.parent = FixtureContainer.transform;
				fixture.transform.position = TranslateTileToFixturePos(fixture, fc, tileX, tileY, etData.Fixture.XTileOffset, etData.Fixture.YTileOffset);

				AttachColider(fixture, fc, tileX, tileY);

		        Vector3 lowerLeftPos = GetTilePosition(tileX, tileY);
		        Vector3 lowerRightPos = GetTilePosition(tileX + fc.XSize, tileY + fc.YSize);
        		GameObject gridPrefab = AttachFootprint(fixture, "Dirt", tileX, tileY, fc.XSize, fc.YSize);

				// Outside combat, fixtures get an InteractionController when their template is
				// interactive, or else an ExcavateInteractionController if they are excavatable;
				// during combat they get a DecoController.
				if (!ServiceLocator.PvpManager.IsCombatRunning)
				{
					if (fc.gameObject.GetComponent<JuiceboxGameObjectComponent>().IsInteractive())
					{
		                TimeTracker.StartTime("Exec.InteractionController");
		                InteractionController ic = fixture.AddComponent<InteractionController>();
		                ic.Init(etData, gridPrefab, isReadOnly);
						FixtureControllers.Add(ic);
		                TimeTracker.DeltaTime("Exec.InteractionController", false);
					}
					else if (fc.gameObject.HasComponent<ExcavateComponent>())
					{
		                ExcavateInteractionController ic = fixture.AddComponent<ExcavateInteractionController>();
		                ic.Init(etData, gridPrefab, isReadOnly);
					}
				}
				else
				{
		            DecoController ic = fixture.AddComponent<DecoController>();
		            ic.Init(etData, gridPrefab);
				}

				if (isSelected && fixture.HasComponent<InteractionController>() && playSound)
				{
		            fixture.GetComponent<InteractionController>().ShowContextMenu();
		            PlayClickSound(fixture, true);
				}
				
		        // A new purchase gets a dust effect at the footprint centre and notifies the
		        // scripted UI.
		        if (isPurchase)
		        {
		            GameObject prefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Fx/UIAnims/BuildingPlacementAnims/FirstPlacementDust");
					
			        ParticleSystemAutoDestruct psAutoDestruct = prefab.AddComponent<ParticleSystemAutoDestruct>();
            		fixture.AddChild(prefab);

            		prefab.transform.position = new Vector3((lowerLeftPos.x + lowerRightPos.x) / 2.0f, (lowerLeftPos.y + lowerRightPos.y) / 2.0f, fixture.transform.position.z - 5);
					ServiceLocator.UIHookManager.PumpScriptedUI();
					ServiceLocator.UIHookManager.TryEndOnFixturePlace(buyPlacementEntityId);
		        }
				
				if (isUpgrade && fixture != null && fixture.HasComponent<InteractionController>())
				{
					// After an upgrade, a fixture whose template matches either Util.ParseTarget
					// result is clicked automatically.
					if (fixture.GetComponent<InteractionController>().EntityTemplateId == Util.ParseTarget("<PLAYERTRAINHOME>") || fixture.GetComponent<InteractionController>().EntityTemplateId == Util.ParseTarget("<PLAYERTRAINHOMEET>"))
					{
						fixture.GetComponent<InteractionController>().OnClick();
					}
				}
			});
		}
		else
		{
			SetTile(tileX, tileY, 0, tileMap.SpriteCollectionInst.GetSpriteIdByName(ac.Fixture));
			RebuildLayer(0);
		}
	}
	
	/// <summary>
	/// Applies the wall sprite chosen by wallCounter, marks the controller loaded and refreshes it,
	/// and counts the fixture. When the count reaches requestedFixtures, fixturesLoaded is set once
	/// and loading may finish.
	/// </summary>
	protected virtual void OnFixtureLoaded(string entityId, string entityTemplateId, GameObject fixture, EntityPersistentData fixtureData)
	{
		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		if (et.Inherits("e_building_wall_base"))
		{
			AssetComponent attr = et.GetComponent<AssetComponent>();
			string assetName = String.Empty;
			if (wallCounter == 1)
			{
				assetName = attr.FixtureStates.Active;
			}
			else if (wallCounter == 2)
			{
				assetName = attr.FixtureStates.Collect;
			}
			else
			{	
				assetName = attr.FixtureStates.Default;
			}
			
			if (!String.IsNullOrEmpty(assetName))
			{
				fixture.GetComponent<tk2dSprite>().SetSprite(fixture.GetComponent<tk2dSprite>().GetSpriteIdByName(assetName));
				InteractionController ic = fixture.GetComponent<InteractionController>();
				if (ic != null)
				{
					ic.isFixtureLoaded = true;
					ic.button.buttonDownSprite = assetName;
					ic.button.buttonPressedSprite = assetName;
					ic.button.buttonUpSprite = assetName;
					ic.button.UpdateSpriteIds();
					ic.RefreshChildInteractions();
				}
			}
			wallCounter++;
		}
		
		InteractionController in_ic = fixture.GetComponent<InteractionController>();
		if (in_ic != null)
		{
			in_ic.isFixtureLoaded = true;
			in_ic.RefreshChildInteractions();
			in_ic.ForceRefreshVisualState();
		}
		
		loadedFixtures++;
		if (!fixturesLoaded && loadedFixtures >= requestedFixtures)
		{
			fixturesLoaded = true;
			TimeTracker.DeltaTime("Load.Fixtures", true);
			if (rigsLoaded && mapLoaded && boardLoaded)
			{
				OnFinishedLoading();
			}
		}
	}
	
	/// <summary>
	/// Runs its body once; later calls do nothing.
	/// </summary>
	public void OnRigsLoaded()
	{
		if (!rigsLoaded)
		{
			rigsLoaded = true;
			TimeTracker.DeltaTime("Load.Rigs", true);
			if (fixturesLoaded && mapLoaded && boardLoaded)
			{
				OnFinishedLoading();
			}
		}
	}
    
    /// <summary>
    /// Starts platform sign-in when the player is not signed in and no attempt has been made yet,
    /// unless the ShouldPlatformAuth preference exists with a value other than TRUE.
    /// </summary>
    protected void InitGC()
    {
        // on first scene load, make sure GC signs in
        if(!ServiceLocator.PlatformGamingNetworkManager.IsAuthenticated() &&
           !ServiceLocator.PlatformGamingNetworkManager.AttemptedInitialAuth)
        {
            if (!PlayerPrefs.HasKey("ShouldPlatformAuth") || 
                PlayerPrefs.GetString("ShouldPlatformAuth") == "TRUE")
            {
                ServiceLocator.PlatformGamingNetworkManager.Authenticate();
            }
        }
    }

	/// <summary>
	/// Final load step: records the load time, syncs storage visuals, runs the map start script and
	/// starts the idle check, then tells the scene manager the town is ready.
	/// </summary>
	public virtual void OnFinishedLoading()
	{		
		TimeTracker.DeltaTime("Total.Scene", true);
		MemoryMonitorBehaviour.SetLoadTime(TimeTracker.DeltaTimes["Total.Scene"]);

		SyncStorageFixtures();

		// Kick off all map load scripts, and let the script system figure out what scripts are needed.
		ServiceLocator.UIHookManager.RunMapStartScript();
		StartInteractionCheck();

		JB.Milestone("scene", "loaded", "town");

		//Call back to scene manager that our town is now ready for the user.
		ServiceLocator.SceneManager.OnSceneReady();
	}

	public virtual void StartInteractionCheck()
	{
		GameState.LastInteractionTime = Time.realtimeSinceStartup;
		this.DoInteractionCheck();
	}

	/// <summary>
	/// Reschedules itself every second. Unity's null test becomes false once this scene object is
	/// destroyed, which ends the loop. After FTUE, outside the editor and for PvP-registered
	/// players, an idle period longer than INTERACTION_IDLE_TIME_SECONDS raises a panic, queues an
	/// idle transaction and stops the loop.
	/// </summary>
	public void DoInteractionCheck()
	{
		if (this != null)
		{
			if (GameState.Player != null && GameState.Player.HasCompletedFTUE && !GameConstants.isEditor && GameState.Player.HasRegisteredForPVP)
			{
				float offset = Time.realtimeSinceStartup - GameState.LastInteractionTime;
				
				if (offset > GameConstants.INTERACTION_IDLE_TIME_SECONDS)
				{
					GameState.Player.OnUserUIIdled();
					ServiceLocator.MainGame.PanicExplicit("UserIdle", JB.Loc("user_idle_title"), JB.Loc("user_idle_body"), true);

					UIIdleTransaction uit = new UIIdleTransaction();
					uit.queue();
								
					return;
				}
			}
			
			ServiceLocator.CoroutineEngine.SetTimeout(1.0f, DoInteractionCheck);
		}
		else
		{
			GameState.LastInteractionTime = Time.realtimeSinceStartup;
		}
	}
	
	/// <summary>
	/// Places a fixture at a tile if the map allows it. The preview is destroyed, the purchase
	/// requirements are checked and processed outside the editor Placement state, and a new entity
	/// is created and added to the map. A placement transaction is then queued and the object
	/// loaded. Returns false only when the tile is blocked.
	/// </summary>
	public bool PlaceFixture(string entityTemplateID, int tileX, int tileY)
	{	
		GameObject fixture = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateID);
		FixtureComponent fixtureComponent = fixture.GetComponent<FixtureComponent>();
		if (!GameState.Map.CanPlaceFixtureAtPosition(fixtureComponent, tileX, tileY))
		{
			return false;
		}

		if (PlacementContainer != null)
		{
			UnityEngine.Object.Destroy(PlacementContainer);
		}

		PlacementContainer = null;
		DisableMovementArrows();
		
		if (State != MapState.Placement)
		{
			if (fixture.GetComponent<ShopComponent>().ShopRequirements.Check("Purchase").Success)
			{
				fixture.GetComponent<ShopComponent>().ShopRequirements.Process("Purchase");
		
				ServiceLocator.QuestManager.HandleRequirementHook("PlaceBuildingRequirement", entityTemplateID, 1);
			}
			else
			{
				return true;
			}
		}
		
		GameObject go = ServiceLocator.EntityTemplates.createEntityByName(entityTemplateID);
        EntityPersistentData data = go.GetComponent<JuiceboxGameObjectComponent>().Data;
        if (fixture.HasComponent<HospitalComponent>())
        {
            GameLog.warn("Registering other hospital " + data.EntityId);
            ServiceLocator.HospitalManager.RegisterHospital(data.EntityId);
        }

		GameState.Map.AddFixtureAtPosition(fixtureComponent, data, tileX, tileY);

		// Buy placement queues the player transaction; any other state, such as the editor
		// Placement state, queues the admin one.
		if (State == MapState.BuyPlacement)
		{
			ServiceLocator.EventManager.Track("place_building", 1);
			MapPlaceFixtureTransaction mpft = new MapPlaceFixtureTransaction(entityTemplateID, data.EntityId, tileX, tileY);
			mpft.queue();
		}
		else
		{
			AdminMapPlaceFixtureTransaction ampft = new AdminMapPlaceFixtureTransaction(entityTemplateID, data.EntityId, tileX, tileY);
			ampft.queue();
		}

		ServiceLocator.TriggerManager.HandleTrigger(go, "OnPlace");

		LoadFixture(fixtureComponent, go.GetComponent<AssetComponent>(), data);
		return true;
	}
	
	/// <summary>
	/// Adds an existing fixture record without purchase checks or a transaction.
	/// </summary>
	public void PlaceCompletedFixture(EntityPersistentData data, int tileX, int tileY)
	{
		GameObject fixture = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
		FixtureComponent fixtureComponent = fixture.GetComponent<FixtureComponent>();
		GameState.Map.AddFixtureAtPosition(fixtureComponent, data, tileX, tileY);
		ServiceLocator.TriggerManager.HandleTrigger(fixture, "OnPlace");
		LoadFixture(fixtureComponent, fixture.GetComponent<AssetComponent>(), data);
		ServiceLocator.EventManager.Track("place_building", 1);
	}

	public void RemoveFixture(string entityId)
	{
		EntityPersistentData data = GameState.Map.Fixtures[entityId];
		RemoveFixture(data.Fixture.XPos, data.Fixture.YPos, entityId);
	}

	/// <summary>
	/// Removes whatever sits at the tile. A stored object is destroyed and its cell nulled; without
	/// one, each footprint tile in layer 1 is set to sprite 3 and layer 0 is rebuilt. The map and
	/// the Fixtures record are then updated. An empty tile only logs a warning.
	/// </summary>
	public void RemoveFixture(int tileX, int tileY, string entityId)
	{
		string entityTemplateId = GameState.Map.GetEntityTemplateIdAtPosition(tileX, tileY);
		if (String.IsNullOrEmpty(entityTemplateId))
		{	
			GameLog.warn("Tried to remove non-existent fixture at " + tileX + "," + tileY);
			return;
		}
		
		GameObject fixture = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		FixtureComponent fixtureComponent = fixture.GetComponent<FixtureComponent>();
		if (FixtureMap.ContainsKey(tileX) && FixtureMap[tileX].ContainsKey(tileY))
		{
			GameObject pickedObject = FixtureMap[tileX][tileY];
			UnityEngine.Object.Destroy(pickedObject);
			FixtureMap[tileX][tileY] = null;
		}
		else
		{
			for (int i = 0; i < fixtureComponent.XSize; i++)
			{
				for (int j = 0; j < fixtureComponent.YSize; j++)
				{
					SetTile(i + tileX, j + tileY, 1, 3);
				}
			}
			RebuildLayer(0);
		}

		GameState.Map.RemoveFixtureAtPosition(fixtureComponent, tileX, tileY);
		GameState.Map.Fixtures.Remove(entityId);
	}

	/// <summary>
	/// Destroys the current object, dropping the selection first if needed, and unregisters its
	/// controller from the storage lists and FixtureControllers so that syncs skip it. It then
	/// upgrades the record and reloads the fixture with isUpgrade set, so the fixture asset is used
	/// and the selection is passed on.
	/// </summary>
	public void UpgradeFixture(int tileX, int tileY, string upgradeEntityId, string EntityId, InteractionController controller = null)
	{
		bool wasSelected = false;
		GameLog.SessionLog("Upgrading the building at " + tileX + "," + tileY + " to " + upgradeEntityId);
		if (FixtureMap.ContainsKey(tileX) && FixtureMap[tileX].ContainsKey(tileY))
		{
			GameObject pickedObject = FixtureMap[tileX][tileY];
			if (pickedObject == SelectedFixture)
			{
				wasSelected = true;
				DeselectActiveFixture();
			}
			
			
			UnityEngine.Object.Destroy(pickedObject);
			FixtureMap[tileX][tileY] = null;
		}
		else
		{
			GameLog.warn("Attempted upgrade where there's nothing ");
		}

		if (controller != null)
		{
			foreach (KeyValuePair<string, List<InteractionController>> entry in ResourceStorageFixtures)
			{
				if (entry.Value.Contains(controller))
				{
					entry.Value.Remove(controller);
				}
			}

			FixtureControllers.Remove(controller);
		}

		GameObject fixture = ServiceLocator.EntityTemplates.getEntityTemplateByName(upgradeEntityId);
		FixtureComponent fixtureComponent = fixture.GetComponent<FixtureComponent>();
		GameState.Map.UpgradeFixtureById(EntityId);
        EntityPersistentData data = GameState.Map.Fixtures[EntityId];
        LoadFixture(fixtureComponent, fixture.GetComponent<AssetComponent>(), data, wasSelected, false, true);

		if (controller != null)
		{
			ServiceLocator.UIHookManager.TryEndOnFixtureUpgrade(controller.EntityTemplateId);
		}
	}

	/// <summary>
	/// Changes only the direct children of FixtureContainer.
	/// </summary>
	public void SetBuildingButtonTweens(float targetVal)
	{
		foreach (Transform t in FixtureContainer.transform)
		{
			if (t.gameObject.HasComponent<tk2dButton>())
			{
				t.gameObject.GetComponent<tk2dButton>().customTweenTarget = targetVal;
			}
		}
	}

	public void SetTile(int tileX, int tileY, int layer, int spriteId)
	{
		SetTile(tileMap, tileX, tileY, layer, spriteId);
	}
	
	/// <summary>
	/// Converts a game tile to the tk2d map's own tile index by sampling a world point inside the
	/// tile and asking the map which tile holds it; negative results become 0. Example: tile (5, 3)
	/// samples (7 * 61.5 + 10, 2 * 36) = (440.5, 72).
	/// </summary>
	public void SetTile(tk2dTileMap map, int tileX, int tileY, int layer, int spriteId)
	{
		float x = (tileX + tileY - 1) * tileWidth / 2 + 10;
		float y = (tileX - tileY) * tileHeight / 2;
		float fTileX;
		float fTileY;
		map.GetTileFracAtPosition(new Vector3(x, y, 0), out fTileX, out fTileY);
		map.SetTile((int)Math.Max(0, fTileX), (int)Math.Max(0, fTileY), layer, spriteId);
	}

	public void ClearTile(int tileX, int tileY, int layer)
	{
		ClearTile(tileMap, tileX, tileY, layer);
	}

	public void ClearTile(tk2dTileMap tileMap, int tileX, int tileY, int layer)
	{

		float x = (tileX + tileY - 1) * tileWidth / 2 + 10;
		float y = (tileX - tileY) * tileHeight / 2;
		float fTileX;
		float fTileY;
		tileMap.GetTileFracAtPosition(new Vector3(x, y, 0), out fTileX,out fTileY);
		tileMap.ClearTile((int)Math.Max(0, fTileX), (int)Math.Max(0,fTileY), layer);
	}

	public Vector3 GetTilePosition(int tileX, int tileY)
	{
		return GetTilePosition((float)tileX, (float)tileY);
	}
	
	/// <summary>
	/// Isometric projection from tile to world. Example: tile (10, 5) gives x = 13 * 61.5 = 799.5,
	/// cast to 799, and y = 5 * 36 + 28 = 208.
	/// </summary>
	public Vector3 GetTilePosition(float tileX, float tileY)
	{
		int x = (int)((tileX + tileY - 2) * tileWidth / 2);
		int y = (int)((tileX - tileY) * tileHeight / 2) + 28;
		return new Vector3(x, y);
	}

	public void RebuildLayer(int layer)
	{
		RebuildLayer(tileMap, layer);
	}

	public void RebuildLayer(tk2dTileMap map, int layer)
	{
		map.Layers[layer].OptimizeIncremental();
		map.Build();
	}
	
	/// <summary>
	/// Any state change re-evaluates whether the guide grid is shown.
	/// </summary>
	public void OnStateTransition(MapState oldState, MapState newState)
	{
		UpdateGuideVisibility();
	}
	
	/// <summary>
	/// The guide grid is shown in the buy and move states and in the editor Placement state; it is
	/// toggled only when GuideLayerShown disagrees with the wanted visibility.
	/// </summary>
	public void UpdateGuideVisibility()
	{
		if (State == MapState.BuyPlacement || State == MapState.BuyMovement || State == MapState.Move || (State == MapState.Placement && ServiceLocator.RootScreen.MapEditorMode == true))
		{
			if (!GuideLayerShown)
			{
				Terrain.ToggleGuideLayer(true);
				GuideLayerShown = true;
			}
		}
		else
		{
			if (GuideLayerShown)
			{
				Terrain.ToggleGuideLayer(false);
				GuideLayerShown = false;
			}
		}
	}
	
	/// <summary>
	/// Exact inverse of GetTilePosition's formula without its +28 term, floored. Example: (799.5,
	/// 180) gives tmp = 6.5 + 2.5 + 1 = 10 and tmp2 = 13 - 10 + 2 = 5, so the tile is (10, 5).
	/// </summary>
	public void GetTileFracAtPosition(Vector3 pos, out int tileX, out int tileY)
    {
        float tmp = ((pos.x * 2f) / tileWidth + (pos.y * 2f) / tileHeight + 2f) / 2f;
        float tmp2 = pos.x * 2f / tileWidth - tmp + 2f;
		tileX = (int)Mathf.Floor(tmp);
		tileY = (int)Mathf.Floor(tmp2);
    }
	
	/// <summary>
	/// Resets a guide-layer tile to sprite 11, the same id ClearColoredTiles uses.
	/// </summary>
	public void ClearTile(int x, int y)
	{
		SetTile(Terrain.GuideLayerTileMap, x, y, 0, 11);
	}
	
	/// <summary>
	/// Increments the tile's counter for that direction, creating any missing level. With
	/// ENABLE_PVP_GUIDE on, direction 1 tints the guide tile green at a count of one and red at two
	/// or more.
	/// </summary>
	public void IncTileCount(int tileX, int tileY, int direction)
	{
		if (!TileCounts.ContainsKey(direction))
		{
			TileCounts[direction] = new Dictionary<int, Dictionary<int, int> >();
		}
		if (!TileCounts[direction].ContainsKey(tileX))
		{
			TileCounts[direction][tileX] = new Dictionary<int, int>();
		}
		if (!TileCounts[direction][tileX].ContainsKey(tileY))
		{
			TileCounts[direction][tileX][tileY] = 1;
		}
		else
		{
			TileCounts[direction][tileX][tileY]++;
		}

		if (GameConstants.ENABLE_PVP_GUIDE && direction == 1)
		{
			int count = TileCounts[direction][tileX][tileY];
			if (count >= 2)
			{
				ColorTileRed(tileX, tileY);
			}
			else if (count == 1)
			{
				ColorTileGreen(tileX, tileY);
			}
			else
			{
				ClearTile(tileX, tileY);
			}
		}
	}
	
	/// <summary>
	/// Decrements only an existing positive counter. With the PvP guide on, direction 1 retints the
	/// tile and clears it when the count reaches zero.
	/// </summary>
	public void DecTileCount(int tileX, int tileY, int direction)
	{
		if (TileCounts.ContainsKey(direction)
			&& TileCounts[direction].ContainsKey(tileX)
			&& TileCounts[direction][tileX].ContainsKey(tileY)
			&& TileCounts[direction][tileX][tileY] > 0)
		{
			TileCounts[direction][tileX][tileY]--;
			if (GameConstants.ENABLE_PVP_GUIDE && direction == 1)
			{
				int count = TileCounts[direction][tileX][tileY];
				if (count >= 2)
				{
					ColorTileRed(tileX, tileY);
				}
				else if (count == 1)
				{
					ColorTileGreen(tileX, tileY);
				}
				else
				{
					ClearTile(tileX, tileY);
				}
			}
		}
	}

	/// <summary>
	/// Returns 0 when any level is missing.
	/// </summary>
	public int GetTileCount(int tileX, int tileY, int direction)
	{
		if (TileCounts.ContainsKey(direction)
			&& TileCounts[direction].ContainsKey(tileX)
			&& TileCounts[direction][tileX].ContainsKey(tileY))
		{
			return TileCounts[direction][tileX][tileY];
		}
		return 0;
	}
}
