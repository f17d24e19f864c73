/*
 * Builds and runs a combat board (PvP, PvE or replay) on top of MapScene. OnShow seeds the combat
 * random sources, swaps in the opponent's map and trims its fixtures. It then picks the defending
 * heroes and places the player army and the defenders. Defender rigs count up through AddRig
 * callbacks until OnRigsLoaded fires. OnTeamsLoaded picks a HUD and sets requestedIntro, and
 * OnFinishedLoading then tells the scene manager the board is ready. Intro chains camera pan, HUD
 * transitions, gate closing and StartFight. FixedUpdate, an end-of-frame coroutine and Update
 * drive the combat manager and camera, and OnHide tears everything down and restores the player's
 * map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PvpMapScene : MapScene
{
	/// <summary>
	/// Used as the starting minZoom and as battleCameraZoom, the zoom the intro pan and ZoomOut
	/// return to.
	/// </summary>
	public static float DEFAULT_ZOOM = 0.5f;

	public static Vector3 ROW_OFFSET = new Vector3(-128f, -75f, 0f);

	/// <summary>
	/// Camera target for FocusOnGate, used together with GATE_CAMERA_ZOOM.
	/// </summary>
	public static Vector3 GATE_CAMERA_LOCATION = new Vector3(2295f, 1449f, -5000f);

	/// <summary>
	/// Lifts each HeroPVPPick marker above its rig so it sits over the hero's head.
	/// </summary>
	public static Vector3 HERO_PICK_OFFSET = new Vector3(0f, 80f, 0f);

	/// <summary>
	/// Added to offense heroes in AddPlayerArmy to get their StartPos. A PvP replay pick is placed
	/// with 1.5 times this offset, which matches where PvP heroes are parked before they run in.
	/// </summary>
	public static Vector3 OFFENSE_OFFSET = new Vector3(-850f, -500f, 0f);

	public static float GATE_CAMERA_ZOOM = 0.8f;

	public static Vector3 SUB_ROW_OFFSET = new Vector3(0f, -50f, 0f);

	/// <summary>
	/// Heroes per sub-row in AddTeamToMap. A row of 9 to 14 heroes is instead split into two
	/// halves.
	/// </summary>
	public static int SUB_ROW_MAX_SIZE = 8;

	public static int BOTTOM_LAYER_DEPTH = 0;

	/// <summary>
	/// Base depth for ConvertToTopLayerDepth.
	/// </summary>
	public static int TOP_LAYER_DEPTH = -2000;

	/// <summary>
	/// The gatehouse fields are filled in OnShow from the gatehouse fixture's tile position and
	/// FixtureComponent footprint.
	/// </summary>
	protected int gatehouseXPos;

	protected int gatehouseYPos;

	protected int gatehouseXSize;

	protected int gatehouseYSize;

	/// <summary>
	/// Set by OnTeamsLoaded. OnFinishedLoading and the PvE Intro call in OnSceneReady both wait for
	/// it.
	/// </summary>
	protected bool requestedIntro;

	/// <summary>
	/// True only for PvE combats whose template shows the entry screen. It makes AddRig create pick
	/// markers for every delayed rig, as PvP does for defenders.
	/// </summary>
	protected bool showPVEPicks;

	/// <summary>
	/// requestedRigs is the number of defending heroes. loadedRigs is incremented by each delayed
	/// AddRig callback, and OnRigsLoaded runs when the two are equal.
	/// </summary>
	public int requestedRigs;

	public int loadedRigs;

	/// <summary>
	/// The battle framing. The intro pan and ZoomOut move to it, and StartFight makes it the
	/// initial camera state.
	/// </summary>
	protected Vector3 battleCameraPosition;

	protected float battleCameraZoom;

	/// <summary>
	/// Created only for PvP or entry-screen PvE. Intro fades and destroys every marker in it.
	/// </summary>
	protected List<HeroPVPPick> HeroPicks;

	/// <summary>
	/// While non-null, UpdateFocusedCamera pulls the camera toward this entry every frame.
	/// </summary>
	public CombatEntryComponent FocusCameraTarget;

	public MultiObjectPool AssetPool;

	/// <summary>
	/// Guards BeginInteractionCheck so only one once-per-second polling chain runs.
	/// </summary>
	protected bool m_IsCheckingInteraction;

	/// <summary>
	/// Set by OnFinishedLoading. CheckForAllLoaded needs it before reporting the scene ready.
	/// </summary>
	protected bool m_SceneReady;

	/// <summary>
	/// World z of the loaded gatehouse fixture, recorded in OnFixtureLoaded.
	/// </summary>
	public float gatehouseDepth
	{
		get;
		protected set;
	}

	private void OnEnable()
	{
		// The coroutine is started by name so OnDisable can stop it with the same string.
		StartCoroutine("RunLateFixedUpdate");
	}

	private void OnDisable()
	{
		StopCoroutine("RunLateFixedUpdate");
	}

	/// <summary>
	/// Waits for the end of each rendered frame, so CombatManager.LateUpdate runs after every
	/// Update and LateUpdate of that frame.
	/// </summary>
	private IEnumerator RunLateFixedUpdate()
	{
		while (true)
		{
			yield return new WaitForEndOfFrame();
			LateFixedUpdate();
		}
	}

	public override void OnShow()
	{
		// Both Unity's random and Util.CombatRandom get the combat manager's seed. The placement
		// jitter AddTeamToMap draws from CombatRandom therefore repeats for the same seed.
		TimeShim.PrepareForCombat();
		Util.PrintLog();
		UnityEngine.Random.seed = ServiceLocator.CombatManager.RandomSeed;
		Util.CombatRandom.SetSeed(ServiceLocator.CombatManager.RandomSeed);
		ServiceLocator.Chat.HideView();
		TimeTracker.StartTime("Total.Scene");
		TimeTracker.StartTime("Exec.OnShow");
		// -1 is Unity's SleepTimeout.NeverSleep. OnHide restores -2, SleepTimeout.SystemSetting.
		Screen.sleepTimeout = -1;
		showPVEPicks = false;
		// The pool is named after the scene, and OnHide deletes it by that same name.
		AssetPool = ServiceLocator.MultiObjectPoolManager.createPool("PvpMapScene");
		AssetPool.AutoCreatePools = false;
		AssetPool.TagObjectsOnInit = true;
		AssetPool.AddPool("MiniFlyupText", 10, 50);
		AssetPool.AddPool("PVPDodgeText", 1, 5);
		AssetPool.AddPool("Fx/PVPVfx/HeroImpact", 5, 20);
		AssetPool.AddPool("Fx/PVPVfx/AbilityReadyVfx", 1, 5);
		AssetPool.AddPool("Fx/PVPVfx/NewHeroTraits/GeneralUltimateImpact", 1, 1);
		AssetPool.AddPool("Fx/PVPVfx/NewHeroTraits/DMSmokeProjectile", 5, 20);
		// Default battle framing and world bounds. The PvE and PvP branches below override the
		// opening values.
		minZoom = DEFAULT_ZOOM;
		battleCameraPosition = new Vector3(2360f, 1190f, -5000f);
		battleCameraZoom = DEFAULT_ZOOM;
		transitionCameraZoom = battleCameraZoom;
		TransitionZoomBounds = new Vector2(1f, 1f);
		initialCameraPosition = battleCameraPosition;
		initialCameraZoom = battleCameraZoom;
		WorldMax = new Vector2(4946f, 2680f);
		WorldMin = new Vector2(-350f, -160f);
		groundLayerAsset = "PVPboard:PvPGroundLayer";
		groundLayerPosition = new Vector3(-3783f, -2161f, 100f);
		mapLoaded = true;
		// PvE: zoom, start position, board asset and spotlight come from the combat template's
		// CombatComponent.
		if (!ServiceLocator.PvpManager.IsPvp)
		{
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(ServiceLocator.PvpManager.CombatEntityTemplateId);
			CombatComponent component = entityTemplateByName.GetComponent<CombatComponent>();
			initialCameraZoom = (float)component.CameraZoom;
			if (!string.IsNullOrEmpty(component.CameraPosition))
			{
				// CameraPosition is "x,y" in whole numbers, for example "2400,1300" gives x 2400
				// and y 1300, with z kept at -5000. A non-integer part makes Convert.ToInt32
				// throw.
				string[] array = component.CameraPosition.Split(',');
				initialCameraPosition.x = Convert.ToInt32(array[0]);
				initialCameraPosition.y = Convert.ToInt32(array[1]);
			}
			if (!string.IsNullOrEmpty(component.Board))
			{
				groundLayerAsset = component.Board;
			}
			if (!string.IsNullOrEmpty(component.AlphaColor))
			{
				ServiceLocator.GameboardSpotlight.gameObject.SetActive(true);
			}
			// Entry-screen PvE uses the same close-up opening as PvP: camera at 3060,1610, minZoom
			// raised to 0.5 and WorldMin.x narrowed to 200. StartFight restores the battle values.
			if (component.ShowEntryScreen)
			{
				HeroPicks = new List<HeroPVPPick>();
				transitionCameraZoom = 0.3761882f;
				initialCameraZoom = 0.5f;
				initialCameraPosition = new Vector3(3060f, 1610f, -5000f);
				minZoom = initialCameraZoom;
				WorldMin.x = 200f;
				showPVEPicks = true;
			}
		}
		else
		{
			HeroPicks = new List<HeroPVPPick>();
			transitionCameraZoom = 0.3761882f;
			initialCameraZoom = 0.5f;
			initialCameraPosition = new Vector3(3060f, 1610f, -5000f);
			minZoom = initialCameraZoom;
			WorldMin.x = 200f;
		}
		// From here GameState.Map is the opponent's map. OnHide sets it back to
		// GameState.PlayerMap.
		GameState.Map = ServiceLocator.PvpManager.OpponentMap;
		InitMap();
		InitCamera();
		// Clamped after InitCamera so the opening zoom is never below minZoom. For example, a
		// transition zoom of 0.3761882 with minZoom 0.5 becomes 0.5.
		transitionCameraZoom = Math.Max(transitionCameraZoom, minZoom);
		initialCameraZoom = Math.Max(initialCameraZoom, minZoom);
		ServiceLocator.CombatManager.Init();
		// Collects every defending hero that gets a rig. Its count becomes requestedRigs.
		List<EntityPersistentData> list = new List<EntityPersistentData>();
		List<string> list3 = new List<string>();
		// Fixtures outside the combat window are dropped: Y above 17, Y below -11, or X above 60.
		// Templates with a StatisticsComponent or GlobalBuffComponent are kept. Keys are gathered
		// first because removing from a Dictionary while enumerating it throws.
		foreach (KeyValuePair<string, EntityPersistentData> fixture2 in GameState.Map.Fixtures)
		{
			GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(fixture2.Value.EntityTemplateId);
			if (!entityTemplateByName2.GetComponent<StatisticsComponent>() && !entityTemplateByName2.GetComponent<GlobalBuffComponent>() && (fixture2.Value.Fixture.YPos > 17 || fixture2.Value.Fixture.YPos < -11 || fixture2.Value.Fixture.XPos > 60))
			{
				list3.Add(fixture2.Key);
			}
		}
		foreach (string item in list3)
		{
			GameState.Map.Fixtures.Remove(item);
		}
		// num counts leader slots and num2 troop slots. They are summed below from
		// DefensiveComponent counts and guild HeroRentalSlots. For a stripped PvP map, fixtures
		// are cleared and the counts come straight from the opponent's saved defense lists.
		int num = 0;
		int num2 = 0;
		if (ServiceLocator.PvpManager.IsStripped && ServiceLocator.PvpManager.IsPvp)
		{
			GameState.Map.Fixtures.Clear();
			num = ServiceLocator.PvpManager.OpponentPlayer.DefenseLeaders.Count;
			num2 = ServiceLocator.PvpManager.OpponentPlayer.DefenseTroops.Count;
		}
		requestedFixtures = GameState.Map.Fixtures.Count;
		// With no fixtures, LoadFixture is never called, so fixture loading is marked done
		// immediately.
		if (requestedFixtures == 0)
		{
			fixturesLoaded = true;
		}
		foreach (KeyValuePair<string, EntityPersistentData> fixture3 in GameState.Map.Fixtures)
		{
			GameObject entityTemplateByName3 = ServiceLocator.EntityTemplates.getEntityTemplateByName(fixture3.Value.EntityTemplateId);
			PvpUnitComponent component2 = entityTemplateByName3.GetComponent<PvpUnitComponent>();
			CombatAIComponent component3 = entityTemplateByName3.GetComponent<CombatAIComponent>();
			if (entityTemplateByName3.Inherits("e_building_gatehouse_base"))
			{
				gatehouseXPos = fixture3.Value.Fixture.XPos;
				gatehouseYPos = fixture3.Value.Fixture.YPos;
				gatehouseXSize = entityTemplateByName3.GetComponent<FixtureComponent>().XSize;
				gatehouseYSize = entityTemplateByName3.GetComponent<FixtureComponent>().YSize;
			}
			// Fixtures with no PvpUnitComponent and no CombatAIComponent shift two tiles left, and
			// combat fixtures get a 0.3 tile x offset. Both changes write into the opponent map's
			// data.
			if (component2 == null && component3 == null)
			{
				fixture3.Value.Fixture.XPos -= 2;
			}
			else
			{
				fixture3.Value.Fixture.XTileOffset += 0.3f;
			}
			DefensiveComponent component4 = entityTemplateByName3.GetComponent<DefensiveComponent>();
			if (component4 != null)
			{
				num += component4.LeaderCount;
				num2 += component4.DefenderCount;
			}
			GuildManagementComponent component5 = entityTemplateByName3.GetComponent<GuildManagementComponent>();
			if (component5 != null)
			{
				num += component5.HeroRentalSlots;
			}
			FixtureComponent component6 = entityTemplateByName3.GetComponent<FixtureComponent>();
			AssetComponent component7 = entityTemplateByName3.GetComponent<AssetComponent>();
			LoadFixture(component6, component7, fixture3.Value);
		}
		List<EntityPersistentData> list4 = new List<EntityPersistentData>();
		List<EntityPersistentData> list5 = new List<EntityPersistentData>();
		// PvE places every opponent hero. Commanders become leaders and all others become troops.
		if (!ServiceLocator.PvpManager.IsPvp)
		{
			list = ServiceLocator.PvpManager.OpponentPlayer.Heroes.Values.ToList();
			foreach (EntityPersistentData item2 in list)
			{
				if (item2.Stats.heroConfig != null && item2.Stats.heroConfig.IsCommander)
				{
					list5.Add(item2);
				}
				else
				{
					list4.Add(item2);
				}
			}
		}
		else
		{
			// PvP candidates are at most one transient hero first, then all permanent heroes.
			List<EntityPersistentData> list6 = new List<EntityPersistentData>();
			if (ServiceLocator.PvpManager.OpponentPlayer.TransientHeroes != null)
			{
				string text = null;
				int num3 = 0;
				foreach (KeyValuePair<string, EntityPersistentData> transientHero in ServiceLocator.PvpManager.OpponentPlayer.TransientHeroes)
				{
					// EndTime is in seconds and is compared with server time converted from
					// milliseconds. The transient with the latest future EndTime and at least one
					// use wins. For example, with now at 1500 and end times 1000 and 2000, only
					// 2000 qualifies.
					if ((double)transientHero.Value.Transient.EndTime > (double)ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0 && transientHero.Value.Transient.EndTime > num3 && transientHero.Value.Transient.Uses > 0)
					{
						text = transientHero.Key;
						num3 = transientHero.Value.Transient.EndTime;
					}
				}
				if (!string.IsNullOrEmpty(text))
				{
					list6.Add(ServiceLocator.PvpManager.OpponentPlayer.TransientHeroes[text]);
				}
			}
			list6.AddRange(ServiceLocator.PvpManager.OpponentPlayer.Heroes.Values.ToList());
			double value = Math.Max(ServiceLocator.PvpManager.OpponentPlayer.LastLoginDate, ServiceLocator.PvpManager.OpponentPlayer.LastLogoutDate);
			int daysPassed = Util.GetDaysPassed(value);
			// Saved defense assignments count only if the opponent logged in or out within 30
			// days, or this is a replay. Otherwise every slot is filled by the pass below.
			if (daysPassed <= 30 || ServiceLocator.PvpManager.IsReplay)
			{
				foreach (EntityPersistentData item3 in list6)
				{
					if (ServiceLocator.PvpManager.OpponentPlayer.DefenseLeaders.Contains(item3.EntityId))
					{
						list5.Add(item3);
						list.Add(item3);
					}
					else if (ServiceLocator.PvpManager.OpponentPlayer.DefenseTroops.Contains(item3.EntityId))
					{
						list4.Add(item3);
						list.Add(item3);
					}
				}
			}
			// Fill pass in candidate order. Leader slots fill up to num, then troop slots up to
			// num2, and heroes already placed are skipped. For example, with num 2, num2 3 and
			// nothing saved, the first two become leaders, the next three troops, and the rest are
			// left out.
			foreach (EntityPersistentData item4 in list6)
			{
				if (list5.Count < num)
				{
					if (!list5.Contains(item4) && !list4.Contains(item4))
					{
						list5.Add(item4);
						list.Add(item4);
					}
				}
				else if (list4.Count < num2 && !list5.Contains(item4) && !list4.Contains(item4))
				{
					list4.Add(item4);
					list.Add(item4);
				}
			}
		}
		// The player army is placed first. Its rigs are positioned immediately and are not counted
		// in requestedRigs.
		AddPlayerArmy();
		// With no defenders no rig callback will fire, so team-loaded and rigs-loaded are
		// signalled directly.
		if (list.Count > 0)
		{
			requestedRigs = list.Count;
			// Defenders centre on tile (43,3) with a negative x scale so they face the attackers.
			AddTeamToMap(list4, list5, GetTilePosition(43, 3), new Vector3(-0.75f, 0.75f, 1f), isPlayerTeam: false);
			ServiceLocator.CombatManager.Defense.LoadAllHeroes();
		}
		else
		{
			ServiceLocator.CombatManager.OnTeamLoaded();
			OnRigsLoaded();
		}
		TimeTracker.DeltaTime("Exec.OnShow");
		TimeTracker.StartTime("Load.Rigs");
		TimeTracker.StartTime("Load.Fixtures");
	}

	/// <summary>
	/// Records the gatehouse depth. If the template has a destroyed-state asset, it is loaded
	/// hidden at the fixture's position and handed to Defense.AddFixture. The base call then runs
	/// inside that callback, so the fixture counts as loaded only once its destroyed asset exists.
	/// Only CombatAIComponent fixtures are registered with Defense.
	/// </summary>
	protected override void OnFixtureLoaded(string entityId, string entityTemplateId, GameObject fixture, EntityPersistentData fixtureData)
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		if (entityTemplateByName.Inherits("e_building_gatehouse_base"))
		{
			gatehouseDepth = fixture.transform.position.z;
		}
		AssetComponent component = entityTemplateByName.GetComponent<AssetComponent>();
		if (!string.IsNullOrEmpty(component.FixtureStates.Destroyed))
		{
			ServiceLocator.ResourceCache.Create(component.FixtureStates.Destroyed, FixtureContainer, delegate(GameObject destroyedFixture)
			{
				if (destroyedFixture != null)
				{
					destroyedFixture.transform.parent = FixtureContainer.transform;
					destroyedFixture.transform.position = fixture.transform.position;
					destroyedFixture.SetActive(value: false);
				}
				if (entityTemplateByName.HasComponent<CombatAIComponent>())
				{
					ServiceLocator.CombatManager.Defense.AddFixture(entityId, entityTemplateId, fixture, destroyedFixture);
				}
				base.OnFixtureLoaded(entityId, entityTemplateId, fixture, fixtureData);
			});
		}
		else
		{
			if (entityTemplateByName.HasComponent<CombatAIComponent>())
			{
				ServiceLocator.CombatManager.Defense.AddFixture(entityId, entityTemplateId, fixture, null);
			}
			base.OnFixtureLoaded(entityId, entityTemplateId, fixture, fixtureData);
		}
	}

	public override void OnSceneReady()
	{
		if (!string.IsNullOrEmpty(ServiceLocator.PvpManager.CombatEntityTemplateId))
		{
			JB.StartCombatMilestone(ServiceLocator.PvpManager.CombatEntityTemplateId);
		}
		// In PvP, touch input is set up only once the scene transition has finished.
		if (ServiceLocator.PvpManager.IsPvp)
		{
			ServiceLocator.SceneManager.OnSceneTransitionCompleteCallback += delegate
			{
				InitEasyTouch();
			};
		}
		// PvE without an entry screen starts Intro here. Entry-screen PvE does not start Intro in
		// this method.
		if (!ServiceLocator.PvpManager.IsPvp && requestedIntro)
		{
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(ServiceLocator.PvpManager.CombatEntityTemplateId);
			CombatComponent component = entityTemplateByName.GetComponent<CombatComponent>();
			if (component.IsEventCombat)
			{
				GameState.AutoPopQuestDetails = true;
			}
			if (!component.ShowEntryScreen)
			{
				Intro();
			}
		}
	}

	public override void OnSceneTransitionComplete()
	{
	}

	/// <summary>
	/// Picks the opponent HUD: the replay HUD or the view-opponent HUD for PvP, and the PVE view
	/// HUD only for entry-screen PvE. It then sets requestedIntro and finishes loading if the rig,
	/// map, board and fixture flags are all set.
	/// </summary>
	public void OnTeamsLoaded()
	{
		if (ServiceLocator.PvpManager.IsPvp)
		{
			if (ServiceLocator.PvpManager.IsReplay)
			{
				InitHUD("PVPReplayHUD");
			}
			else
			{
				InitHUD("PvpViewOpponentHUD");
			}
			HUD.GetComponent<PvpViewOpponentHUD>().Init();
		}
		else
		{
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(ServiceLocator.PvpManager.CombatEntityTemplateId);
			CombatComponent component = entityTemplateByName.GetComponent<CombatComponent>();
			if (component.ShowEntryScreen)
			{
				InitHUD("PVEViewOpponentHUD");
				HUD.GetComponent<PveViewOpponentHUD>().Init();
			}
		}
		requestedIntro = true;
		if (rigsLoaded && mapLoaded && boardLoaded && fixturesLoaded && requestedIntro)
		{
			OnFinishedLoading();
		}
	}

	/// <summary>
	/// Restores the sleep setting and deletes the scene's pool. It then destroys offense heroes and
	/// units, defense heroes and the HUD, puts the player's map back and clears the combat manager.
	/// </summary>
	public override void OnHide()
	{
		Screen.sleepTimeout = -2;
		base.OnHide();
		ServiceLocator.MultiObjectPoolManager.deletePool("PvpMapScene");
		foreach (KeyValuePair<string, GameObject> hero in ServiceLocator.CombatManager.Offense.Heroes)
		{
			UnityEngine.Object.Destroy(hero.Value);
		}
		foreach (KeyValuePair<string, GameObject> unit in ServiceLocator.CombatManager.Offense.Units)
		{
			UnityEngine.Object.Destroy(unit.Value);
		}
		foreach (KeyValuePair<string, GameObject> hero2 in ServiceLocator.CombatManager.Defense.Heroes)
		{
			UnityEngine.Object.Destroy(hero2.Value);
		}
		UnityEngine.Object.Destroy(HUD);
		GameState.Map = GameState.PlayerMap;
		ServiceLocator.CombatManager.Clear();
	}

	/// <summary>
	/// PvP pans the camera, runs the army in, and transitions the opponent HUD out, which leads to
	/// the combat HUD. PvE without an entry screen goes straight to the combat HUD with no pan.
	/// Entry-screen PvE pans and transitions its own HUD out.
	/// </summary>
	public void Intro()
	{
		DisableAllTouchInteractions();
		if (ServiceLocator.PvpManager.IsPvp)
		{
			IntroCameraPan();
			EnterPlayerArmy();
			ExitPvpViewOpponentHUD();
			foreach (HeroPVPPick heroPick in HeroPicks)
			{
				// Each pick marker fades from opaque to clear over 0.5 s, and its GameObject is
				// then destroyed.
				TweenAlpha fade = heroPick.gameObject.AddComponent<TweenAlpha>();
				fade.from = 1f;
				fade.to = 0f;
				fade.duration = 0.5f;
				fade.AddOnFinished(delegate
				{
					UnityEngine.Object.Destroy(fade.gameObject);
				});
				fade.Play();
			}
			return;
		}
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(ServiceLocator.PvpManager.CombatEntityTemplateId);
		CombatComponent component = entityTemplateByName.GetComponent<CombatComponent>();
		if (!component.ShowEntryScreen)
		{
			EnterPvpCombatHUD();
			return;
		}
		IntroCameraPan();
		ExitPveViewOpponentHUD();
		foreach (HeroPVPPick heroPick2 in HeroPicks)
		{
			TweenAlpha fade2 = heroPick2.gameObject.AddComponent<TweenAlpha>();
			fade2.from = 1f;
			fade2.to = 0f;
			fade2.duration = 0.5f;
			fade2.AddOnFinished(delegate
			{
				UnityEngine.Object.Destroy(fade2.gameObject);
			});
			fade2.Play();
		}
	}

	/// <summary>
	/// zoomScale is the reciprocal of the zoom, so the tween starts at 1/zoomScale; a zoomScale of
	/// 2 starts at 0.5. The zoom tween calls UpdateIntroCameraZoom by name while the camera moves
	/// to battleCameraPosition, both over 1.5 s.
	/// </summary>
	protected void IntroCameraPan()
	{
		ServiceLocator.GameboardCamera.DoSmoothing = true;
		Hashtable hashtable = new Hashtable();
		hashtable["from"] = 1f / ServiceLocator.GameboardCamera.zoomScale;
		hashtable["to"] = battleCameraZoom;
		hashtable["time"] = 1.5f;
		hashtable["OnUpdate"] = "UpdateIntroCameraZoom";
		hashtable["easetype"] = iTween.EaseType.easeOutQuad;
		GameLog.warn("pvpMapScene: IntroCameraPan:  from: " + hashtable["from"] + " to: " + hashtable["to"]);
		iTween.ValueTo(base.gameObject, hashtable);
		iTween.MoveTo(ServiceLocator.GameboardCamera.gameObject, iTween.Hash("time", 1.5f, "position", battleCameraPosition, "easetype", iTween.EaseType.easeOutQuad));
	}

	/// <summary>
	/// Converts the tweened zoom back into zoomScale.
	/// </summary>
	public void UpdateIntroCameraZoom(float value)
	{
		ServiceLocator.GameboardCamera.zoomScale = 1f / value;
	}

	/// <summary>
	/// Each offense entry plays FrontRun and moves linearly to the StartPos set in AddPlayerArmy
	/// over 1.25 s. It then receives PlayDefaultAnimation as a message.
	/// </summary>
	public void EnterPlayerArmy()
	{
		List<CombatEntryComponent> sortedEntries = ServiceLocator.CombatManager.Offense.GetSortedEntries();
		foreach (CombatEntryComponent item in sortedEntries)
		{
			item.GetComponent<RigComponent>().PlayAnimation("FrontRun");
			iTween.MoveTo(item.gameObject, iTween.Hash("time", 1.25f, "position", item.StartPos, "easetype", "linear", "oncompletetarget", item.gameObject, "oncomplete", "PlayDefaultAnimation"));
		}
	}

	protected void ExitPvpViewOpponentHUD()
	{
		HUD.GetComponent<PvpViewOpponentHUD>().TransitionOut(EnterPvpCombatHUD);
	}

	protected void ExitPveViewOpponentHUD()
	{
		HUD.GetComponent<PveViewOpponentHUD>().TransitionOut(EnterPvpCombatHUD);
	}

	/// <summary>
	/// The combat HUD's transition-in ends by calling IntroCloseGate.
	/// </summary>
	protected void EnterPvpCombatHUD()
	{
		if (GameConstants.ENABLE_PVP_GUIDE)
		{
			Terrain.ToggleGuideLayer(true);
		}
		InitCombatHUD();
		HUD.GetComponent<PvpCombatHUD>().TransitionIn(IntroCloseGate);
	}

	protected void IntroCloseGate()
	{
		// When CloseGate returns true, completion waits 0.5 s; otherwise it follows at once.
		if (CloseGate())
		{
			this.SetTimeout(0.5f, OnIntroComplete);
		}
		else
		{
			OnIntroComplete();
		}
	}

	protected void OnIntroComplete()
	{
		// The charge sound depends on the attacker count: more than 8 plays large, 5 to 8 medium,
		// and fewer than 5 small. PvE hands StartFight to TriggerOnStart instead of calling it
		// directly.
		if (ServiceLocator.PvpManager.IsPvp)
		{
			int num = 0;
			foreach (CombatEntryComponent value in ServiceLocator.CombatManager.Offense.Entries.Values)
			{
				num++;
			}
			if (num > 8)
			{
				ServiceLocator.SoundManager.PlayClip("GM_Combat_charge_large_01");
			}
			else if (num >= 5)
			{
				ServiceLocator.SoundManager.PlayClip("GM_Combat_charge_medium_01");
			}
			else
			{
				ServiceLocator.SoundManager.PlayClip("GM_Combat_charge_small_01");
			}
			StartFight();
		}
		else
		{
			ServiceLocator.CombatManager.TriggerOnStart(StartFight);
		}
	}

	/// <summary>
	/// Destroys any existing HUD first, so only one HUD prefab is under the UI root. The new one
	/// sits at local z -5 with unit scale.
	/// </summary>
	protected void InitHUD(string name)
	{
		if (HUD != null)
		{
			UnityEngine.Object.Destroy(HUD);
		}
		HUD = ServiceLocator.ResourceCache.FetchPrefabFromDisk(name);
		ServiceLocator.UIManager.UIRoot.AddChild(HUD);
		HUD.transform.localPosition = new Vector3(0f, 0f, -5f);
		HUD.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Loads attack units, then troops and leaders from the combat player's heroes, adding the
	/// guild leader from transient heroes as a leader, around tile (36,3).
	/// </summary>
	public void AddPlayerArmy()
	{
		if (ServiceLocator.PvpManager.AttackUnits != null)
		{
			AddAttackUnitsToMap(ServiceLocator.PvpManager.AttackUnitData);
		}
		List<EntityPersistentData> list = new List<EntityPersistentData>();
		foreach (string troopId in ServiceLocator.PvpManager.TroopIds)
		{
			list.Add(GameState.CombatPlayer.Heroes[troopId]);
		}
		List<EntityPersistentData> list2 = new List<EntityPersistentData>();
		foreach (string leaderId in ServiceLocator.PvpManager.LeaderIds)
		{
			list2.Add(GameState.CombatPlayer.Heroes[leaderId]);
		}
		if (!string.IsNullOrEmpty(ServiceLocator.PvpManager.GuildLeader))
		{
			list2.Add(GameState.CombatPlayer.TransientHeroes[ServiceLocator.PvpManager.GuildLeader]);
		}
		AddTeamToMap(list, list2, GetTilePosition(36, 3), new Vector3(0.75f, 0.75f, 1f), isPlayerTeam: true);
		ServiceLocator.CombatManager.Offense.LoadAllHeroes();
		// StartPos is the placed position plus (-850,-500). In PvP, heroes are then parked 1.5
		// times further away at (-1275,-750) so EnterPlayerArmy can run them in. In PvE they are
		// moved exactly onto StartPos. PvP creatures go to StartPos plus a third of the scaled
		// offset, (-425,-250).
		Vector3 oFFENSE_OFFSET = OFFENSE_OFFSET;
		List<CombatEntryComponent> sortedEntries = ServiceLocator.CombatManager.Offense.GetSortedEntries();
		foreach (CombatEntryComponent item3 in sortedEntries)
		{
			if (item3.IsHero)
			{
				item3.StartPos = item3.gameObject.transform.position + oFFENSE_OFFSET;
			}
		}
		if (ServiceLocator.PvpManager.IsPvp)
		{
			oFFENSE_OFFSET *= 1.5f;
		}
		foreach (CombatEntryComponent item4 in sortedEntries)
		{
			if (item4.IsHero)
			{
				item4.gameObject.transform.position = item4.gameObject.transform.position + oFFENSE_OFFSET;
			}
			else if (item4.IsCreature && ServiceLocator.PvpManager.IsPvp)
			{
				item4.gameObject.transform.position = item4.StartPos + oFFENSE_OFFSET / 3f;
			}
			item4.ResetDepth();
		}
	}

	/// <summary>
	/// Units are sorted with HeroIdSort, so placement order repeats. Each is placed at its
	/// template's slot in the attack formation and added to Offense with count 1.
	/// </summary>
	public void AddAttackUnitsToMap(Dictionary<string, EntityPersistentData> units)
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_formation_attack_01");
		FormationComponent component = entityTemplateByName.GetComponent<FormationComponent>();
		List<EntityPersistentData> list = units.Values.ToList();
		list.Sort(Util.HeroIdSort);
		foreach (EntityPersistentData item in list)
		{
			Vector3 unitPosition = component.GetUnitPosition(item.EntityTemplateId);
			GameObject rigObject = AddCreature(item, unitPosition);
			ServiceLocator.CombatManager.Offense.AddCreature(item.EntityTemplateId, 1, rigObject);
		}
	}

	/// <summary>
	/// The rig idles with PvpIdle. It fades in over 0.25 s only if combat has already started when
	/// loading finishes.
	/// </summary>
	public GameObject AddCreature(EntityPersistentData data, Vector3 pos)
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
		AssetComponent component = entityTemplateByName.GetComponent<AssetComponent>();
		JuiceboxCharacterController pririvanCharacterController = JuiceboxCharacterController.LoadCharacter(component, null);
		GameObject gameObject = pririvanCharacterController.gameObject;
		gameObject.transform.position = pos;
		RigComponent rigComponent = gameObject.AddComponent<RigComponent>();
		rigComponent.EntityTemplateId = data.EntityTemplateId;
		rigComponent.Init(data, "PvpIdle", delegate
		{
			rigComponent.PlayDefaultAnimation();
			if (ServiceLocator.CombatManager.isStarted)
			{
				rigComponent.FadeIn(0.25f);
			}
		});
		return gameObject;
	}

	public override void OnSceneIsAboutToBeShown()
	{
	}

	public void InitCombatHUD()
	{
		InitHUD("PvpCombatHUD");
		HUD.GetComponent<PvpCombatHUD>().Init();
	}

	/// <summary>
	/// Undoes the intro framing: minZoom goes back to battle zoom and WorldMin.x to -350, and the
	/// camera bounds are recomputed before touch input is enabled and combat starts.
	/// </summary>
	public void StartFight()
	{
		GameLog.SessionLog("Combat Began");
		minZoom = battleCameraZoom;
		WorldMin.x = -350f;
		UpdateCameraBounds();
		initialCameraPosition = battleCameraPosition;
		transitionCameraZoom = battleCameraZoom;
		EnableAllTouchInteractions();
		ServiceLocator.SoundManager.AddBackgroundMusic("CombatTheme", true);
		ServiceLocator.SoundManager.DisableAmbience();
		ServiceLocator.CombatManager.Start();
	}

	/// <summary>
	/// Heroes are grouped by their template's Row, and each group is sorted. Only rows 0 to 9 are
	/// placed. Each row steps by tile (-3,0), each sub-row by tile (1,-1), and the defender offsets
	/// are mirrored.
	/// </summary>
	public void AddTeamToMap(List<EntityPersistentData> troops, List<EntityPersistentData> leaders, Vector3 initialPos, Vector3 scale, bool isPlayerTeam)
	{
		CombatTeam combatTeam = (isPlayerTeam ? ServiceLocator.CombatManager.Offense : ServiceLocator.CombatManager.Defense);
		List<EntityPersistentData> list = troops.Concat(leaders).ToList();
		Dictionary<int, List<EntityPersistentData>> dictionary = new Dictionary<int, List<EntityPersistentData>>();
		list.Sort(Util.HeroIdSort);
		for (int i = 0; i < list.Count; i++)
		{
			EntityPersistentData entityPersistentData = list[i];
			GameObject gameObject = ServiceLocator.EntityTemplates.getEntityTemplateByName(Util.ParseTarget(entityPersistentData.EntityTemplateId));
			if (gameObject == null)
			{
				// An unknown template falls back to a fighter with reset equipment. Stored traits
				// are kept where a stored key and a fallback trait share their last two
				// characters, so trait keys need at least two characters.
				entityPersistentData.EntityTemplateId = "e_hero_fighter_male";
				entityPersistentData.Stats.ResetEquipment();
				gameObject = ServiceLocator.EntityTemplates.getEntityTemplateByName(Util.ParseTarget(entityPersistentData.EntityTemplateId));
				List<string> allTraits = gameObject.GetStats().GetAllTraits();
				Dictionary<string, int> dictionary2 = new Dictionary<string, int>();
				foreach (string item in allTraits)
				{
					foreach (KeyValuePair<string, int> trait in entityPersistentData.Stats.Traits)
					{
						if (item.Substring(item.Length - 2) == trait.Key.Substring(trait.Key.Length - 2))
						{
							dictionary2[item] = trait.Value;
						}
					}
				}
				entityPersistentData.Stats.Traits = dictionary2;
			}
			StatisticsComponent stats = gameObject.GetStats();
			int row = stats.Row;
			if (!dictionary.ContainsKey(row))
			{
				dictionary[row] = new List<EntityPersistentData>(0);
			}
			dictionary[row].Add(entityPersistentData);
		}
		foreach (int key in dictionary.Keys)
		{
			dictionary[key].Sort(Util.HeroIdSort);
		}
		for (int j = 0; j < 10; j++)
		{
			if (!dictionary.ContainsKey(j))
			{
				continue;
			}
			int num = j;
			int num2 = SUB_ROW_MAX_SIZE;
			List<EntityPersistentData> list2 = dictionary[j];
			// Sub-row size example: 10 heroes give 5 per sub-row, while 15 or more keep 8.
			if (list2.Count > SUB_ROW_MAX_SIZE && list2.Count < 15)
			{
				num2 = list2.Count / 2;
			}
			Vector3 tilePosition = GetTilePosition(0, 0);
			Vector3 vector = GetTilePosition(-3, 0) - tilePosition;
			Vector3 vector2 = GetTilePosition(1, -1) - tilePosition;
			for (int k = 0; k < list2.Count; k++)
			{
				EntityPersistentData entityPersistentData2 = list2[k];
				// Slots alternate sides around the centre. With num2 8, k = 0,1,2,3,4 give num5 0,
				// -1, +1, -2, +2, and k/num2 picks the sub-row.
				int num3 = k / num2;
				int num4 = ((k % 2 == 0) ? 1 : (-1));
				float num5 = (float)((k % num2 + 1) / 2) * num4;
				Vector3 vector3 = GetTilePosition(0f, 2f * num5) - tilePosition;
				Vector3 vector4 = vector * num + vector2 * num3;
				// Random jitter of ±55 units, shifted by 25 per slot step. It is drawn from the
				// seeded CombatRandom.
				Vector3 vector5 = new Vector3(Util.CombatRandom.NextFloat(-55f + 25f * num5, 55f + 25f * num5), Util.CombatRandom.NextFloat(-55f + 25f * num5, 55f + 25f * num5), 0f);
				if (!isPlayerTeam)
				{
					vector4 *= -1f;
				}
				// Defenders use delayed positioning, so only they count toward requestedRigs.
				GameObject rigObject = AddRig(entityPersistentData2.EntityId, entityPersistentData2, scale, initialPos + vector3 + vector4 + vector5, isPlayerTeam, !isPlayerTeam);
				bool heroIsLeader = leaders.Contains(entityPersistentData2);
				combatTeam.AddHero(entityPersistentData2.EntityId, entityPersistentData2.EntityTemplateId, rigObject, heroIsLeader, false);
			}
		}
	}

	public void BeginInteractionCheck()
	{
		if (!m_IsCheckingInteraction)
		{
			m_IsCheckingInteraction = true;
			GameState.LastInteractionTime = Time.realtimeSinceStartup;
			DoInteractionCheck();
		}
	}

	/// <summary>
	/// Unity's overloaded equality makes a destroyed scene compare equal to null, which ends
	/// polling and resets the idle clock. Otherwise it polls every second. For a player past FTUE
	/// and registered for PVP, idling past the limit raises the idle panic, queues a
	/// UIIdleTransaction and stops polling.
	/// </summary>
	public void DoInteractionCheck()
	{
		if (this != null)
		{
			if (GameState.Player != null && GameState.Player.HasCompletedFTUE && GameState.Player.HasRegisteredForPVP)
			{
				float num = Time.realtimeSinceStartup - GameState.LastInteractionTime;
				if (num > GameConstants.INTERACTION_IDLE_TIME_SECONDS)
				{
					GameState.Player.OnUserUIIdled();
					ServiceLocator.MainGame.PanicExplicit("UserIdle", JB.Loc("user_idle_title"), JB.Loc("user_idle_body"), true);
					UIIdleTransaction uIIdleTransaction = new UIIdleTransaction();
					uIIdleTransaction.queue();
					return;
				}
			}
			ServiceLocator.CoroutineEngine.SetTimeout(1f, DoInteractionCheck);
		}
		else
		{
			GameState.LastInteractionTime = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// With delayPosition, positioning, optional pick marker and rig counting wait for the rig's
	/// init callback. Otherwise the rig is positioned at once, and a replay also adds a pick marker
	/// at the parked offense position.
	/// </summary>
	public GameObject AddRig(string key, EntityPersistentData heroData, Vector3 scale, Vector3 pos, bool isOffense, bool delayPosition = true)
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(Util.ParseTarget(heroData.EntityTemplateId));
		AssetComponent component = entityTemplateByName.GetComponent<AssetComponent>();
		JuiceboxCharacterController pririvanCharacterController = JuiceboxCharacterController.LoadCharacter(component, null);
		GameObject rig = pririvanCharacterController.gameObject;
		rig.transform.localScale = scale;
		RigComponent rc = rig.AddComponent<RigComponent>();
		if (delayPosition)
		{
			rc.Init(heroData, "PvpIdle", delegate
			{
				SetRigPosition(rig, pos);
				rc.PlayDefaultAnimation();
				if ((!isOffense && ServiceLocator.PvpManager.IsPvp) || showPVEPicks)
				{
					GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroPVPPick");
					ServiceLocator.CombatManager.AddGameboardUI(gameObject);
					HeroPVPPick component2 = gameObject.GetComponent<HeroPVPPick>();
					component2.Init(heroData);
					gameObject.transform.position = rig.transform.position + HERO_PICK_OFFSET;
					HeroPicks.Add(component2);
				}
				loadedRigs++;
				if (loadedRigs == requestedRigs)
				{
					OnRigsLoaded();
				}
			});
		}
		else
		{
			rc.Init(heroData, "PvpIdle");
			SetRigPosition(rig, pos);
			if (ServiceLocator.PvpManager.IsReplay)
			{
				GameObject gameObject2 = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroPVPPick");
				ServiceLocator.CombatManager.AddGameboardUI(gameObject2);
				HeroPVPPick component3 = gameObject2.GetComponent<HeroPVPPick>();
				component3.Init(heroData);
				gameObject2.transform.position = rig.transform.position + HERO_PICK_OFFSET + OFFENSE_OFFSET * 1.5f;
				HeroPicks.Add(component3);
			}
		}
		return rig;
	}

	public void SetRigPosition(GameObject rig, Vector3 pos)
	{
		// Depth comes from the position shifted by tileWidth: z = x'/1000 - (10000 - y)/10. For x'
		// 2000 and y 500, z = 2 - 950 = -948. Lower y gives a smaller z, and x only breaks ties.
		Vector3 vector = pos + new Vector3(tileWidth, 0f, 0f);
		pos.z = vector.x / 1000f + (10000f - vector.y) / 10f * -1f;
		rig.transform.position = pos;
	}

	/// <summary>
	/// Combat logic steps at the fixed-update rate, and the guide layer is rebuilt each step when
	/// enabled.
	/// </summary>
	public void FixedUpdate()
	{
		if (GameConstants.ENABLE_PVP_GUIDE)
		{
			RebuildLayer(Terrain.GuideLayerTileMap, 0);
		}
		ServiceLocator.CombatManager.Update();
	}

	public void LateFixedUpdate()
	{
		ServiceLocator.CombatManager.LateUpdate();
	}

	/// <summary>
	/// Hides the base Update with new, then calls it before moving the focus camera.
	/// </summary>
	public new void Update()
	{
		base.Update();
		UpdateFocusedCamera();
	}

	public void CheckForAllLoaded()
	{
		// The scene is reported ready only after OnFinishedLoading and once no PvE configuration
		// data is pending.
		if (m_SceneReady && !ServiceLocator.PvpManager.AwaitingPVEConfigurationData)
		{
			ServiceLocator.SceneManager.OnSceneReady();
		}
	}

	public override void OnFinishedLoading()
	{
		// Acts only while this is the active scene and the intro has been requested.
		if (ServiceLocator.SceneManager.GetActiveScene() == this && requestedIntro)
		{
			ServiceLocator.CombatManager.SetupTeams();
			TimeTracker.DeltaTime("Total.Scene");
			MemoryMonitorBehaviour.SetLoadTime(TimeTracker.DeltaTimes["Total.Scene"]);
			m_SceneReady = true;
			CheckForAllLoaded();
		}
	}

	/// <summary>
	/// While focused, camera smoothing is on and touch input is disabled. ClearCameraFocusLock
	/// reverses both.
	/// </summary>
	public void SetCameraFocus(CombatEntryComponent cec)
	{
		FocusCameraTarget = cec;
		ServiceLocator.GameboardCamera.DoSmoothing = true;
		DisableAllTouchInteractions();
	}

	public void ClearCameraFocusLock()
	{
		FocusCameraTarget = null;
		ServiceLocator.GameboardCamera.DoSmoothing = false;
		EnableAllTouchInteractions();
	}

	public void UpdateFocusedCamera()
	{
		if (FocusCameraTarget != null)
		{
			// The target is 75 units above the entry's BottomTarget, clamped to the camera bounds.
			// The camera moves at most 6 units per frame, so a 30-unit gap takes five frames.
			Vector3 vector = new Vector3(Math.Max(MinX, Math.Min(MaxX, FocusCameraTarget.BottomTarget.transform.position.x)), Math.Max(MinY, Math.Min(MaxY, FocusCameraTarget.BottomTarget.transform.position.y + 75f)), ServiceLocator.GameboardCamera.transform.position.z);
			Vector3 vector2 = vector - ServiceLocator.GameboardCamera.transform.position;
			if (vector2.magnitude > 6f)
			{
				vector2.Normalize();
				vector2 *= 6f;
			}
			ServiceLocator.GameboardCamera.gameObject.transform.position += vector2;
		}
	}

	public void FocusOnTarget(CombatEntryComponent targetEntry)
	{
		ServiceLocator.GameboardCamera.DoSmoothing = true;
		float zoomFactor = ServiceLocator.GameboardCamera.ZoomFactor;
		// The clamp bounds are computed for zoom num2, half of maxZoom. For example, with maxZoom
		// 2 and targetResolution.x 2048, x stays between WorldMin.x+1024 and WorldMax.x-1024. Zoom
		// is tweened in only when the camera is currently further out than num2.
		float num2 = 0.5f * maxZoom;
		float num3 = WorldMax.x - targetResolution.x / (2f * num2);
		float num4 = WorldMax.y - targetResolution.y / (2f * num2);
		float num5 = WorldMin.x + targetResolution.x / (2f * num2);
		float num6 = WorldMin.y + targetResolution.y / (2f * num2);
		iTween.MoveTo(ServiceLocator.GameboardCamera.gameObject, iTween.Hash("position", new Vector3(Math.Max(num5, Math.Min(num3, targetEntry.BottomTarget.transform.position.x)), Math.Max(num6, Math.Min(num4, targetEntry.BottomTarget.transform.position.y + 75f)), ServiceLocator.GameboardCamera.transform.position.z), "time", 1f, "easetype", iTween.EaseType.easeOutQuad));
		if (zoomFactor < num2)
		{
			Hashtable hashtable = new Hashtable();
			hashtable["from"] = ServiceLocator.GameboardCamera.ZoomFactor;
			hashtable["to"] = num2;
			hashtable["time"] = 1f;
			hashtable["easetype"] = iTween.EaseType.easeOutQuad;
			hashtable["OnComplete"] = "onGameBoardCorrectionComplete";
			hashtable["OnUpdate"] = "UpdateGameboardCameraZoom";
			iTween.ValueTo(base.gameObject, hashtable);
		}
	}

	/// <summary>
	/// Zooms and moves linearly to the fixed gate framing over 1 s.
	/// </summary>
	public void FocusOnGate()
	{
		Hashtable hashtable = new Hashtable();
		hashtable["from"] = ServiceLocator.GameboardCamera.ZoomFactor;
		hashtable["to"] = GATE_CAMERA_ZOOM;
		hashtable["time"] = 1f;
		hashtable["OnUpdate"] = "UpdateGameboardCameraZoom";
		hashtable["easetype"] = "linear";
		iTween.ValueTo(base.gameObject, hashtable);
		iTween.MoveTo(ServiceLocator.GameboardCamera.gameObject, iTween.Hash("time", 1f, "position", GATE_CAMERA_LOCATION, "easetype", "linear"));
	}

	public override void SetupAmbienceSources()
	{
		ServiceLocator.SoundManager.PlayClip("GM_waterfall_loop_01", loop: true, new Vector3(4667f, 937f, -4000f));
		ServiceLocator.SoundManager.PlayClip("GM_waterfall_loop_01", loop: true, new Vector3(6510f, 3002f, -4000f));
		ServiceLocator.SoundManager.PlayClip("GM_ocean_clif_ambience_01", loop: true, new Vector3(7205f, 630f, -4000f));
	}

	public override void StopAmbienceSources()
	{
		ServiceLocator.SoundManager.StopClip("GM_waterfall_loop_01");
		ServiceLocator.SoundManager.StopClip("GM_ocean_clif_ambience_01");
	}

	/// <summary>
	/// Returns zoom and position to the battle framing over the given time.
	/// </summary>
	public void ZoomOut(float time = 1f)
	{
		ServiceLocator.GameboardCamera.DoSmoothing = true;
		Hashtable hashtable = new Hashtable();
		hashtable["from"] = ServiceLocator.GameboardCamera.ZoomFactor;
		hashtable["to"] = battleCameraZoom;
		hashtable["time"] = time;
		hashtable["OnUpdate"] = "UpdateGameboardCameraZoom";
		hashtable["easetype"] = iTween.EaseType.easeOutQuad;
		iTween.ValueTo(base.gameObject, hashtable);
		iTween.MoveTo(ServiceLocator.GameboardCamera.gameObject, iTween.Hash("time", time, "position", battleCameraPosition, "easetype", iTween.EaseType.easeOutQuad));
	}

	public void UpdateGameboardCameraZoom(float value)
	{
		Vector2 vector = zoomPoint / sceneCamera.ZoomFactor;
		float num = 1f / ((WorldMax.y - WorldMin.y) / targetResolution.y);
		float num2 = 1f / ((WorldMax.x - WorldMin.x) / targetResolution.x);
		// The furthest zoom-out allowed is the largest of the zooms that fit the world's height,
		// its width, and minZoom. World height here is 2840, so a targetResolution.y of 1420 would
		// give 0.5.
		float maxZoomOut = Math.Max(num2, Math.Max(num, minZoom));
		sceneCamera.ZoomFactor = value;
		sceneCamera.ZoomFactor = Mathf.Clamp(sceneCamera.ZoomFactor, maxZoomOut, maxZoom);
		Vector2 vector2 = zoomPoint / sceneCamera.ZoomFactor;
		// Shifts the world by half the change in zoomPoint's scaled position, so zooming stays
		// anchored near zoomPoint.
		Vector2 vector3 = (vector - vector2) * 0.5f;
		UpdateCameraBounds();
		MoveWorld(vector3);
	}

	/// <summary>
	/// Maps a depth onto the top layer: -2000 + depth/10 - 500, so a depth of 1000 gives -2400.
	/// </summary>
	public float ConvertToTopLayerDepth(float depth)
	{
		return (float)TOP_LAYER_DEPTH + depth / 1000f * 100f - 500f;
	}

	/// <summary>
	/// This and the following empty overrides keep the base map's UI-close, interaction-refresh,
	/// fixture-interaction and click handling from running on this board.
	/// </summary>
	public override void OnUIClosed(bool refocusOnBuilding)
	{
	}

	public override void RefreshAllInteractions()
	{
	}

	public override void EnableAllFixtureInteractions()
	{
	}

	public override void DisableAllFixtureInteractions()
	{
	}

	public override void OnClick(Gesture gesture)
	{
	}
}
