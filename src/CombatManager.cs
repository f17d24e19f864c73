/*
 * Runs one battle between an offense team and a defense team on the active map scene. Init resets
 * every flag and collection and, outside PvP, reads the mission's combat settings. SetupTeams
 * marks the battle loaded and active, and Start seeds hate and opens the first round log. Update
 * and LateUpdate then step the battle at a fixed 1/60 s: each step advances the update counter
 * that replay times refer to, runs delayed calls, applies queued or replayed manual targets, steps
 * fixed tweens and updates both teams. Health changes are written to the current RoundBattleLog
 * and animated by UpdateHealth. OnCombatEnd, Finish and ShutDown close the battle in that order.
 */
using Ionic.Zlib;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps all battle state in instance fields, so Init must run before any other member; it creates
/// the teams, lists and dictionaries the rest of the class reads.
/// </summary>
public class CombatManager
{
	/// <summary>
	/// While this is false, Log discards every message, so the shared log string only grows when it
	/// is set.
	/// </summary>
	public static bool GenerateLog = false;
	/// <summary>
	/// Static, so every instance shares it; Init overwrites it with a header at the start of each
	/// battle.
	/// </summary>
	public static string log = string.Empty;

	public int CombatVersion = 2;
	public float BattleSpeed = 1f;

	public bool Stagger = true;

	public int Mode = 1;

	/** 
	 * 0=Auto
	 * 1=Tap
	 * 2=Button
	 * 3=Queue
	 */ 
	public CombatManager.TraitMode HeroTraitMode = TraitMode.Button;
	/// <summary>
	/// Has no initializer, so it starts as Auto, the enum value 0.
	/// </summary>
	public CombatManager.TraitMode CreatureTraitMode;

	public enum TraitMode
	{
		Auto = 0,
		Tap = 1,
		Button = 2,
		Queue = 3
	}

	public bool IsVideoAvailable = false;

	public CombatComponent CombatConfig;

	/// <summary>
	/// recalculateHealth treats 0 as the first round and seeds health from max HP; any other value
	/// copies the previous round's log.
	/// </summary>
	protected int roundIndex;
	public RoundBattleLog CurrentRound { get { return this.round; } }
	public int CurrentRoundIndex { get { return this.roundIndex; } }
	/// <summary>
	/// Replaced by ResetActionPump at the start of each round and destroyed by KillActionPump.
	/// </summary>
	protected PumpQueue actionPump = null;
	protected float roundBeat = 1f;
	/// <summary>
	/// Scales with BattleSpeed; for example, a speed of 2 gives 0.7.
	/// </summary>
	protected float actionBeat { get { return this.BattleSpeed * 0.35f; } }
	protected List<TraitLog> abilitiesFired = new List<TraitLog>();
	/// <summary>
	/// One-shot callback run by CheckOnResume on the next Resume; OnCombatEnd uses it to delay
	/// Finish until a script resumes combat.
	/// </summary>
	protected TimeoutHandler onResume = null;
	/// <summary>
	/// Entries currently causing bullet time; the slowdown lasts while this list is non-empty.
	/// </summary>
	protected List<CombatEntryComponent> bulletTime = null;
	protected PvpMapScene map = null;
	protected Dictionary<string, Vector3> assetOffsets = new Dictionary<string, Vector3>();
	/// <summary>
	/// Per-entity queue of update counts at which a replay fires abilities; ShouldRunAbilityReplay
	/// consumes it from the front.
	/// </summary>
	private Dictionary<string, List<int>> abilityTimes;
	/// <summary>
	/// Maps an update count to the id of the entity picked as manual target on that tick of a
	/// replay.
	/// </summary>
	private Dictionary<int, string> targetingTimes;
	/// <summary>
	/// -1 means no forfeit; any other value is the update count at which Update ends the battle.
	/// </summary>
	private int forfeitTime = -1;
	private bool frameSkip = false;
	/// <summary>
	/// Set when Update gets past its isLoaded check and cleared by LateUpdate, so late work runs
	/// only in frames that stepped the simulation.
	/// </summary>
	private bool ranUpdate = false;

	public const string PHASE_TRAITS = "Traits";
	public const string PHASE_ATTACK = "Attack";
	public const string PHASE_PILLAGE = "Pillage";

	public const string COUNTER_OFFENSE_HEROES_TOTAL = "OffenseHeroesTotal";
	public const string COUNTER_DEFENSE_HEROES_TOTAL = "DefenseHeroesTotal";
	public const string COUNTER_OFFENSE_HEROES_DEAD = "OffenseHeroesDead";
	public const string COUNTER_DEFENSE_HEROES_DEAD = "DefenseHeroesDead";

	public int RandomSeed;

	public CombatTeam Offense;
	public CombatTeam Defense;

	public int NumStars = 0;
	/// <summary>
	/// Lifecycle flags are reset by Init. SetupTeams sets isLoaded and isActive, and Start sets
	/// isStarted. OnCombatEnd and Finish set isEnded, Finish sets isFinished, and ShutDown clears
	/// isActive.
	/// </summary>
	public bool isPaused { get; protected set; }
	public bool isBulletTime { get; protected set; }
	public bool isLoaded { get; protected set; }
	public bool isStarted { get; protected set; }
	public bool isActive { get; protected set; }
	public bool isEnded { get; protected set; }
	public bool isFinished { get; protected set; }
	public bool IsTest = false;

	/// <summary>
	/// The log for the current round, created by StartRealtimeCombat; CurrentRound returns the same
	/// object.
	/// </summary>
	public RoundBattleLog round { get; protected set; }

	public bool ShowRounds;
	public bool ShowTraits;
	public bool ShowGrid;
	public bool QuickCharge;
	protected int elapsedUpdates;
	public bool AllowOffenseTraits;
	public bool AllowDefenseTraits;
	public bool AllowOffenseAbilities;
	public bool AllowDefenseAbilities;
	public string OffenseFormation;
	public string DefenseFormation;

	public bool AnimationsOnly = false;
	public GameObject CombatEntityTemplate;

	/// <summary>
	/// Counts fixed steps only while the battle is started, active, unpaused and not in bullet
	/// time, so replay times line up with the live run.
	/// </summary>
	public int ElapsedUpdates{ get { return this.elapsedUpdates; } }

	/// <summary>
	/// True once LoadReplayData has read any non-negative ForfeitTime.
	/// </summary>
	public bool DidForfeitReplay { get { return this.forfeitTime >= 0; } }

	/// <summary>
	/// Named numeric values created empty by Init; a name that is missing reads as 0 through
	/// GetCounterValue.
	/// </summary>
	public Dictionary<string, double> Counters;

	/// <summary>
	/// SetTimeout appends to this list and Update ticks each entry by the fixed step.
	/// </summary>
	protected List<CombatDelay> DelayedCalls;

	/// <summary>
	/// Set by QueueManualTarget or by replay targeting, and applied on the next simulation step. If
	/// SetManualTarget refuses it, it stays pending, so the check repeats every step.
	/// </summary>
	protected CombatEntryComponent PendingManualTarget;
	public CombatEntryComponent CurrentManualTarget;
	/// <summary>
	/// Counts OnTeamLoaded calls; the map is told the teams are loaded when the count reaches 2.
	/// </summary>
	protected int loadedTeams;
	public bool enableManualTargeting { get; protected set; }

	/// <summary>
	/// Each message becomes one line of the static log.
	/// </summary>
	public static void Log(string msg)
	{
		if (GenerateLog)
		{
			CombatManager.log += msg + "\n";
		}
	}

	/// <summary>
	/// Resets everything for a new battle and creates fresh teams. It then applies permission flags
	/// and formation names, either the defaults or the mission's CombatComponent values.
	/// </summary>
	public void Init()
	{
		log = "))) BATTLE LOG (((\n";
		this.loadedTeams = 0;
		this.roundIndex = 0;
		this.elapsedUpdates = 0;
		this.round = null;
		this.isPaused = false;
		this.isBulletTime = false;
		this.isLoaded = false;
		this.isStarted = false;
		this.isActive = false;
		this.isEnded = false;
		this.isFinished = false;
		this.enableManualTargeting = false;
		this.abilitiesFired = new List<TraitLog>();
		this.onResume = null;
		this.DelayedCalls = new List<CombatDelay>();
		this.bulletTime = new List<CombatEntryComponent>();
		// The as-cast yields null when the active scene is not a PvpMapScene, and many later calls
		// use map directly.
		this.map = ServiceLocator.SceneManager.GetActiveScene() as PvpMapScene;
		this.assetOffsets = new Dictionary<string, Vector3>();
		this.Counters = new Dictionary<string, double>();
		this.CurrentManualTarget = null;
		// The old pump is destroyed before the teams it may act on are replaced.
		this.KillActionPump();
		this.Offense = new CombatTeam(true);
		this.Defense = new CombatTeam(false);
		this.NumStars = 0;

		this.AllowOffenseTraits = true;
		this.AllowDefenseTraits = true;
		this.AllowOffenseAbilities = true;
		this.AllowDefenseAbilities = true;
		this.OffenseFormation = "e_formation_attack_01";
		this.DefenseFormation = "e_formation_defend_01";
		this.AnimationsOnly = false;
		// In PvP the defaults stay, and CombatEntityTemplate and CombatConfig keep whatever they
		// held before.
		if (!ServiceLocator.PvpManager.IsPvp)
		{
			this.CombatEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(ServiceLocator.PvpManager.CombatEntityTemplateId, false);
			CombatComponent component = this.CombatConfig = this.CombatEntityTemplate.GetComponent<CombatComponent>();
			this.AllowOffenseTraits = component.AllowOffenseTraits;
			this.AllowDefenseTraits = component.AllowDefenseTraits;
			this.AllowOffenseAbilities = component.AllowOffenseAbilities;
			this.AllowDefenseAbilities = component.AllowDefenseAbilities;
			// An empty or missing formation name in the config keeps the default set above.
			if (!string.IsNullOrEmpty(component.OffenseFormation))
			{
				this.OffenseFormation = component.OffenseFormation;
			}
			if (!string.IsNullOrEmpty(component.DefenseFormation))
			{
				this.DefenseFormation = component.DefenseFormation;
			}
		}
	}

	/// <summary>
	/// Converts loosely typed decoded data into typed tables, and a missing key leaves its field
	/// unchanged. For example, OffenseAbilityTimes {"h1": [120, 300]} becomes abilityTimes["h1"] =
	/// [120, 300].
	/// </summary>
	public void LoadReplayData(Dictionary<string, object> rawData)
	{
		if (rawData.ContainsKey("OffenseAbilityTimes"))
		{
			this.abilityTimes = new Dictionary<string, List<int>>();
			Dictionary<string, object> _abilityTimes = rawData["OffenseAbilityTimes"] as Dictionary<string, object>;
			foreach(KeyValuePair<string, object> kvp in _abilityTimes)
			{
				this.abilityTimes[kvp.Key] = new List<int>();
				List<object> times = kvp.Value as List<object>;
				foreach(object val in times)
				{
					this.abilityTimes[kvp.Key].Add(Convert.ToInt32(val));
				}
			}
		}

		if (rawData.ContainsKey("OffenseTargetingTimes"))
		{
			this.targetingTimes = new Dictionary<int, string>();
			Dictionary<string, object> _targetingTimes = rawData["OffenseTargetingTimes"] as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> kvp in _targetingTimes)
			{
				// Keys arrive as strings and are parsed to ints, so "450" maps tick 450 to the
				// given entity id; Convert.ToInt32 throws on a non-numeric key.
				this.targetingTimes[Convert.ToInt32(kvp.Key)] = kvp.Value.ToString();
			}
		}

		if (rawData.ContainsKey("ForfeitTime"))
		{
			this.forfeitTime = Convert.ToInt32(rawData["ForfeitTime"]);
		}
	}

	/// <summary>
	/// Consumes at most one time per call, and any time at or before the current count fires. With
	/// [120, 300] at update 130, the first call removes 120 and returns true; the next returns
	/// false until 300.
	/// </summary>
	public bool ShouldRunAbilityReplay(string entityId)
	{
		if (this.abilityTimes.ContainsKey(entityId) && this.abilityTimes[entityId].Count > 0 && this.abilityTimes[entityId][0] <= this.ElapsedUpdates)
		{
			this.abilityTimes[entityId].RemoveAt(0);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Also resets the global IMMORTAL_KOMBAT flag, so it does not carry into the next battle.
	/// </summary>
	public void Clear()
	{
		this.KillActionPump();
		this.Offense.Clear();
		this.Defense.Clear();
		this.map = null;
		this.CurrentManualTarget = null;
		this.QuickCharge = false;
		GameConstants.IMMORTAL_KOMBAT = false;
	}

	/// <summary>
	/// Advances by a fixed step rather than frame time. At a 30 fps target it runs two steps per
	/// frame, so simulated time keeps 60 steps per real second; any other target gets one step per
	/// frame.
	/// </summary>
	public void Update()
	{
		if (!this.isLoaded)
		{
			return;
		}
		// One sixtieth of a second per simulation step.
		float deltaTime = 0.0166666675f;
		int times = 1;
		if (Application.targetFrameRate == 30)
		{
			times = 2;
		}
		for (int i = 0; i < times; ++i)
		{
			// The clock freezes during pauses and bullet time, while delayed calls below keep
			// ticking.
			if (this.isStarted && !this.isPaused && !this.isBulletTime && this.isActive)
			{
				this.elapsedUpdates++;
			}
			for (int dcIdx = 0; dcIdx < this.DelayedCalls.Count; ++dcIdx)
			{
				this.DelayedCalls[dcIdx].Update(deltaTime);
			}

			// Checked on every step; with forfeitTime at -1 it never matches, because the counter
			// starts at 0 and only increases.
			if (this.elapsedUpdates == this.forfeitTime)
			{
				this.Finish(false);
			}

			// Replays inject the recorded target on the exact tick it was chosen, through the same
			// pending path that live input uses.
			if (ServiceLocator.PvpManager.IsReplay && this.targetingTimes.ContainsKey(this.elapsedUpdates))
			{
				this.PendingManualTarget = this.GetEntry(this.targetingTimes[this.elapsedUpdates]);
			}

			// Queued targets are applied on a counted step, so live and replayed targeting land on
			// matching ticks.
			if (this.PendingManualTarget != null)
			{
				SetManualTarget();
			}

			/// Handle updating any
			/// FIXED updating tweens
			for (int t = 0; t < iTween.tweens.Count; ++t)
			{
				// Tweens flagged Fixed are advanced by the fixed step here instead of by frame
				// time; entries whose target object is gone are skipped.
				Hashtable args = (Hashtable)iTween.tweens[t];
				GameObject target = (GameObject)args["target"];
				if (target)
				{
					iTween tween = target.GetComponent<iTween>();
					if (tween && tween.Fixed)
					{
						tween.ManualTweenDelay(deltaTime);
						tween.DoFixedUpdate();
					}
				}
			}

			// Teams update after targeting, so they act on this step's manual target.
			this.Offense.Update(deltaTime);
			this.Defense.Update(deltaTime);
		}

		this.ranUpdate = true;
	}

	/// <summary>
	/// Does nothing unless Update stepped this frame; teams run their late updates before fixed
	/// tweens get their arguments back and finish the frame.
	/// </summary>
	public void LateUpdate()
	{
		if (!this.ranUpdate)
		{
			return;
		}

		this.Offense.LateUpdate();
		this.Defense.LateUpdate();

		// FIXED updating tweens
		for (int t = 0; t < iTween.tweens.Count; ++t)
		{
			Hashtable args = (Hashtable)iTween.tweens[t];
			GameObject target = (GameObject)args["target"];
			if (target)
			{
				iTween tween = target.GetComponent<iTween>();
				if (tween && tween.Fixed)
				{
					tween.SetArguments(args);
					tween.DoLateUpdate();
				}
			}
		}
		ranUpdate = false;
	}

	/// <summary>
	/// Zeroes each defense entry's health in the current round, fires its death hooks and drops it
	/// from the active lists; it needs a round to exist, so it works only after
	/// StartRealtimeCombat.
	/// </summary>
	public void AutoWin()
	{
		foreach (KeyValuePair<string, CombatEntryComponent> kvp in Defense.Entries)
		{
			CurrentRound.SetHealth(kvp.Key, 0);
			kvp.Value.OnDeathBlow();
			kvp.Value.OnDeath();
			if (Defense.ActiveHeroes.Contains(kvp.Key))
			{
				Defense.ActiveHeroes.Remove(kvp.Key);
			}
			if (Defense.ActiveUnits.Contains(kvp.Key))
			{
				Defense.ActiveUnits.Remove(kvp.Key);
			}
		}
	}

	/// <summary>
	/// Resolves the trigger's Target id first as the combat player's hero, then as the opponent's
	/// hero, then as attack unit data. With no data found, it matches entries by inherited template
	/// or config ID, offense first. With data found, it returns the entry whose Data equals it. It
	/// returns null when there is no Target or no match.
	/// </summary>
	public CombatEntryComponent GetTargetForTrigger(TriggerData trigger)
	{
		if (trigger.Params.ContainsKey("Target"))
		{
			string targetID = trigger.Params["Target"] as string;
			EntityPersistentData targetData = GameState.CombatPlayer.ParseHero(targetID);
			if (targetData == null)
			{
				targetData = ServiceLocator.PvpManager.OpponentPlayer.ParseHero(targetID);
			}
			if (targetData == null && ServiceLocator.PvpManager.AttackUnits != null && ServiceLocator.PvpManager.AttackUnitData.ContainsKey(targetID))
			{
				targetData = ServiceLocator.PvpManager.AttackUnitData[targetID];
			}
			if (targetData == null)
			{
				foreach (KeyValuePair<string, CombatEntryComponent> kvp in Offense.Entries)
				{
					if (kvp.Value.EntityTemplate.GetComponent<JuiceboxGameObjectComponent>().Inherits == targetID || CheckCombatConfigId(kvp.Value, targetID))
					{
						return kvp.Value;
					}
				}
				foreach (KeyValuePair<string, CombatEntryComponent> kvp in Defense.Entries)
				{
					if (kvp.Value.EntityTemplate.GetComponent<JuiceboxGameObjectComponent>().Inherits == targetID || CheckCombatConfigId(kvp.Value, targetID))
					{
						return kvp.Value;
					}
				}
			}
			// Once data was found there is no fallback to the template scan; no entry holding that
			// data means null.
			if (targetData != null)
			{
				//We pull for this from both teams so we can set targets from triggers on either side
				foreach (KeyValuePair<string, CombatEntryComponent> kvp in Offense.Entries)
				{
					if (kvp.Value.Data == targetData)
					{
						return kvp.Value;
					}
				}
				foreach (KeyValuePair<string, CombatEntryComponent> kvp in Defense.Entries)
				{
					if (kvp.Value.Data == targetData)
					{
						return kvp.Value;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// A hero config with an ID decides the result alone, and the unit config is checked only when
	/// there is none; missing data, stats or configs give false.
	/// </summary>
	public bool CheckCombatConfigId (CombatEntryComponent entry, string id)
	{
		if (entry.Data != null)
		{
			StatisticsData data = entry.Data.Stats;
			if (data != null)
			{
				if (data.heroConfig != null && data.heroConfig.ID != null)
				{
					return data.heroConfig.ID == id;
				}
				else if (data.unitConfig != null && data.unitConfig.ID != null)
				{
					return data.unitConfig.ID == id;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Dispatches a scripted action by key, with the target resolved once up front. Per-entity
	/// actions do nothing when no target is found, and unknown keys are ignored.
	/// </summary>
	public void ProcessCombatControlAction(TriggerData trigger)
	{
		CombatEntryComponent entry = GetTargetForTrigger(trigger);
		switch (trigger.ActionKey)
		{
			case "FillHealth":
				if (entry != null)
				{
					// Writes the buffed max into the round log; the cast truncates, so 120.9
					// becomes 120.
					int amount = (int)GetEntryMaxHp(entry.EntityId);
					round.SetHealth(entry.EntityId, amount);
				}
				break;
			case "StartBulletTime":
				if (entry != null)
				{
					StartBulletTime(entry);
				}
				break;
			case "FireAbility":
				if (entry != null)
				{
					// Entries driven by a hero AI routine are sent into the use-ability state so
					// the routine fires the ability; others fire directly.
					if (entry.AIRoutine != null && entry.AIRoutine is CombatHeroAIRoutine)
					{
						(entry.AIRoutine as CombatHeroAIRoutine).SetState(BaseAIRoutine.AIState.UseAbility);
					}
					else
					{
						entry.FireAbility();
					}
				}
				break;
			case "PauseAI":
				if (entry != null)
				{
					entry.KillAI();
				}
				break;
			case "ResumeAI":
				if (entry != null)
				{
					entry.InitAI();
				}
				break;
			case "Focus":
				if (entry != null)
				{
					map.FocusOnTarget(entry);
				}
				break;
			case "LockCameraOnTarget":
				if (entry != null)
				{
					map.SetCameraFocus(entry);
				}
				break;
			case "ClearCameraLock":
				map.ClearCameraFocusLock();
				break;
			case "ZoomOut":
				// Defaults to one second when the trigger gives no Time.
				float time = 1f;
				if (trigger.Params.ContainsKey("Time"))
				{
					time = (float)Convert.ToDouble(trigger.Params["Time"]);
				}
				map.ZoomOut(time);
				break;
			case "Pause":
				Pause();
				break;
			case "Resume":
				ResumeFromScript();
				break;
			case "Exit":
				ServiceLocator.PvpManager.ExitCombat();
				break;
			// Sets every living defender whose template id matches Target, or all living defenders
			// when Target is absent, to Health, which defaults to 1; a value of 2.7 truncates to
			// 2.
			case "SetDefenderHealth":
				if (ServiceLocator.CombatManager.Defense.Entries != null)
				{
					string target = string.Empty;
					if (trigger.Params.ContainsKey("Target"))
					{
						target = trigger.Params["Target"].ToString();
					}
					int health = 1;
					if (trigger.Params.ContainsKey("Health"))
					{
						health = (int)Convert.ToDouble(trigger.Params["Health"]);
					}
					foreach (KeyValuePair<string, CombatEntryComponent> kvp in ServiceLocator.CombatManager.Defense.Entries)
					{
						if (!ServiceLocator.CombatManager.IsDead(kvp.Key))
						{
							if (kvp.Value.EntityTemplateId == target || target == string.Empty)
							{
								ServiceLocator.CombatManager.CurrentRound.SetHealth(kvp.Key, health);
							}
						}
					}
				}
				break;
			// For each template name in the flags, adds ActionQuantity to its count and creates
			// that many entities keyed by their new ids. For example, flags [a] with quantity 3
			// add 3 to AttackUnits[a] and three data entries. The map then receives the whole
			// table, earlier units included.
			case "AddOffenseUnits":
				if (ServiceLocator.PvpManager.AttackUnits == null)
				{
					ServiceLocator.PvpManager.AttackUnits = new Dictionary<string, int>();
				}
				if (ServiceLocator.PvpManager.AttackUnitData == null)
				{
					ServiceLocator.PvpManager.AttackUnitData = new Dictionary<string, EntityPersistentData>();
				}
				foreach (string flag in trigger.TriggerExtraFlags)
				{
					if (!ServiceLocator.PvpManager.AttackUnits.ContainsKey(flag))
					{
						ServiceLocator.PvpManager.AttackUnits.Add(flag, 0);
					}
					ServiceLocator.PvpManager.AttackUnits[flag] += (int)trigger.ActionQuantity;
					for (int i = 0; i < trigger.ActionQuantity; ++i)
					{
						GameObject loadedUnit = ServiceLocator.EntityTemplates.createEntityByName(flag, false);
						ServiceLocator.PvpManager.AttackUnitData[loadedUnit.GetEntityId()] = loadedUnit.GetData();
					}
				}
				map.AddAttackUnitsToMap(ServiceLocator.PvpManager.AttackUnitData);
				if (!GameState.Player.HasCompletedFTUE)
				{
					// Before FTUE completion, UpdateHealth returns early from here on.
					AnimationsOnly = true;
				}
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// The callback is kept only when a mission template exists, and it fires on the next Resume.
	/// </summary>
	public void TriggerOnStart(TimeoutHandler callback)
	{
		if (CombatEntityTemplate != null)
		{
			this.onResume = callback;
			ServiceLocator.TriggerManager.HandleTrigger(this.CombatEntityTemplate, "OnCombatStart");
		}
	}

	/// <summary>
	/// Forwards an entity event to the mission's trigger handler with the hero data, id and entry.
	/// Nothing is sent once the battle has ended, while paused, without a template, or while a UI
	/// hook runs.
	/// </summary>
	public void HandleCombatTrigger(CombatEntryComponent entry, string trigger)
	{
		if (this.CombatEntityTemplate != null && entry != null && !isEnded && !isPaused && !ServiceLocator.UIHookManager.IsRunningHook())
		{

			if (trigger == "OnCombatEntryAbilityReady")
			{
				// The ability HUD is shown even when the entry has no persistent data and no
				// trigger is sent.
				this.CombatHUD.ShowAbilities();
			}
			EntityPersistentData entryData = entry.Data;
			if (entryData != null)
			{
				Dictionary<string, object> triggerData = new Dictionary<string, object>();
				triggerData["HeroData"] = entryData;
				triggerData["HeroID"] = entry.EntityId;
				triggerData["Entry"] = entry;
				ServiceLocator.TriggerManager.HandleTrigger(this.CombatEntityTemplate, trigger, triggerData);
			}
		}
	}

	/// <summary>
	/// Hate is seeded before the teams start so initial AI sees it, and the round log exists before
	/// isStarted lets the clock run.
	/// </summary>
	public void Start()
	{
		this.InitHate();
		this.Offense.Start();
		this.Defense.Start();
		this.StartRealtimeCombat();
		this.isStarted = true;

		CombatEntryComponent.OnCombatStart();
		CombatHUD.StartTimer();
	}

	/// <summary>
	/// Repeated calls do nothing; the HUD timer pauses only once combat has started.
	/// </summary>
	public void Pause(bool pauseAnimations = true)
	{
		if (!this.isPaused)
		{
			this.isPaused = true;
			this.Offense.Pause(pauseAnimations);
			this.Defense.Pause(pauseAnimations);
			if (this.isStarted)
			{
				this.CombatHUD.PauseTimer();
			}
		}
	}

	/// <summary>
	/// Ignored once the battle has ended, and the HUD timer stays paused during bullet time.
	/// CheckOnResume runs regardless, so a pending callback fires on any Resume call.
	/// </summary>
	public void Resume()
	{
		if (this.isPaused && !this.isEnded)
		{
			this.isPaused = false;
			this.Offense.Resume();
			this.Defense.Resume();
			if (this.isStarted && !this.isBulletTime)
			{
				this.CombatHUD.ResumeTimer();
			}
			//Re-enable any tap interactions we may have required during the script
			if (map != null)
			{
				map.EnableAllTouchInteractions();
			}
		}
		CheckOnResume();
	}

	/// <summary>
	/// Only the first entry switches on the global slowdown, timer pause, low-pass sound and
	/// dimming; later entries just join the list.
	/// </summary>
	public void StartBulletTime(CombatEntryComponent entry)
	{
		entry.IsCausingBulletTime = true;
		if (!this.bulletTime.Contains(entry))
		{
			if (this.bulletTime.Count == 0)
			{
				this.isBulletTime = true;
				this.Offense.BulletTime();
				this.Defense.BulletTime();
				this.CombatHUD.PauseTimer();
				ServiceLocator.SoundManager.LowPass = true;
				this.LightsOff();
			}
			this.bulletTime.Add(entry);
		}
	}

	/// <summary>
	/// Effects end only when the last causing entry leaves; if combat is paused meanwhile, the
	/// teams stay paused until Resume.
	/// </summary>
	public void EndBulletTime(CombatEntryComponent entry)
	{
		entry.IsCausingBulletTime = false;
		if (this.bulletTime.Contains(entry))
		{
			this.bulletTime.Remove(entry);
			if (this.bulletTime.Count == 0)
			{
				this.LightsOn();
				ServiceLocator.SoundManager.LowPass = false;
				this.isBulletTime = false;
				if (!this.isPaused)
				{
					this.Offense.Resume();
					this.Defense.Resume();
					this.CombatHUD.ResumeTimer();
				}
			}
		}
	}

	public void StartManualTargeting()
	{
		if (!this.enableManualTargeting)
		{
			this.enableManualTargeting = true;
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("combat_select_enemy_target"), FlyupTextBehavior.DEFAULT, "FlyupText", 0f);
		}
	}

	/// <summary>
	/// Targeting stays enabled while any offense entry still has influence.
	/// </summary>
	public void EndManualTargeting()
	{
		if (this.enableManualTargeting)
		{
			foreach (KeyValuePair<string, CombatEntryComponent> kvp in this.Offense.Entries)
			{
				if (kvp.Value.HasInfluence)
				{
					return;
				}
			}
			this.enableManualTargeting = false;
			this.ClearManualTarget();
		}
	}

	public void QueueManualTarget(CombatEntryComponent entry)
	{
		this.PendingManualTarget = entry;
	}

	/// <summary>
	/// Fixtures cannot be targeted while defense heroes remain active, and the warning is skipped
	/// in replays. Otherwise the pending target becomes the offense's priority target and its id is
	/// recorded in the round log.
	/// </summary>
	protected void SetManualTarget()
	{
		if (this.PendingManualTarget.IsFixture && this.Defense.ActiveHeroes.Count > 0)
		{
			if (ServiceLocator.PvpManager.IsReplay == false)
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("combat_destroy_defenders_first"), FlyupTextBehavior.DEFAULT, "FlyupText", 0f);
			}
		}
		else
		{
			// The previous target is removed first, so this path leaves at most one manual
			// priority target.
			ServiceLocator.CombatManager.ClearManualTarget();
			this.CurrentManualTarget = this.PendingManualTarget;
			this.PendingManualTarget = null;
			this.Offense.AddPriorityTarget(CurrentManualTarget);
			this.CurrentManualTarget.OnManualTargetAdd();
			ServiceLocator.CombatManager.round.RegisterAbilityTargeting(CurrentManualTarget.EntityId);
		}
	}

	public void ClearManualTarget()
	{
		if (this.CurrentManualTarget != null)
		{
			this.Offense.RemovePriorityTarget(CurrentManualTarget);
			this.CurrentManualTarget.OnManualTargetRemove();
		}
		this.CurrentManualTarget = null;
	}

	/// <summary>
	/// Script resumes are ignored after Finish.
	/// </summary>
	public void ResumeFromScript()
	{
		if (!this.isFinished)
		{
			this.Resume();
		}
	}

	/// <summary>
	/// The handler is cleared before it runs, so it cannot run twice and may safely set a new
	/// onResume.
	/// </summary>
	public void CheckOnResume()
	{
		if (this.onResume != null)
		{
			TimeoutHandler temp = this.onResume;
			this.onResume = null;
			temp();
		}
	}

	/**
     * Start collecting round entries and begin taking turns selecting actions.
     */
	public void StartRealtimeCombat()
	{
		// The grid display needs a GroundLayer object with a Border child, which it hides.
		if (this.ShowGrid)
		{
			this.map.Terrain.ToggleGuideLayer(true);
			GameObject il = GameObject.Find("GroundLayer");
			il.transform.Find("Border").transform.gameObject.SetActive(false);
		}
		// The new log is appended before recalculateHealth, which reads the previous round at
		// index Count - 2.
		this.round = new RoundBattleLog();
		ServiceLocator.PvpManager.CombatLog.RoundLogs.Add(this.round);
		this.recalculateHealth();
		this.ResetActionPump();

	}

	/// <summary>
	/// True as soon as either team is defeated.
	/// </summary>
	public bool CombatEndConditions
	{
		get
		{
			return this.Offense.IsDefeated || this.Defense.IsDefeated;
		}
	}

	/// <summary>
	/// Runs once while active. Teams are resumed out of bullet time and then paused without
	/// stopping animations. The HUD transitions out 0.4 s later through SetTimeout, which Update
	/// still ticks because isLoaded stays true.
	/// </summary>
	public void ShutDown()
	{
		if (!this.isActive)
		{
			return;
		}
		this.isActive = false;
		this.isBulletTime = false;
		this.LightsOn();
		this.Offense.Resume();
		this.Defense.Resume();
		this.Pause(false);
		this.CombatHUD.StopTimer();
		this.Offense.ShutDown();
		this.Defense.ShutDown();
		this.SetTimeout(0.4f, delegate()
		{
			this.CombatHUD.TransitionOut();
		});
	}

	/// <summary>
	/// Runs once and adjusts Happiness by the result. Outside PvP it hides the HUD, sets Finish as
	/// the resume callback and fires the defeat trigger, or the victory trigger when the offense is
	/// not defeated. In PvP it finishes at once.
	/// </summary>
	public void OnCombatEnd()
	{
		if (this.isEnded)
		{
			return;
		}
		this.isEnded = true;
		if (Defense.IsDefeated)
		{
			ServiceLocator.PvpManager.IsVictorious = true;
			GameState.CombatPlayer.Happiness++;
		}
		else if (Offense.IsDefeated)
		{
			GameState.CombatPlayer.Happiness--;
		}
		if (!ServiceLocator.PvpManager.IsPvp)
		{
			this.CombatHUD.gameObject.SetActive(false);
			this.onResume = new TimeoutHandler(delegate()
			{
				Finish();
			});
			GameObject mission = ServiceLocator.EntityTemplates.getEntityTemplateByName(ServiceLocator.PvpManager.CombatEntityTemplateId, false);
			if (Offense.IsDefeated)
			{
				ServiceLocator.TriggerManager.HandleTrigger(mission, "OnCombatDefeat");
			}
			else
			{
				ServiceLocator.TriggerManager.HandleTrigger(mission, "OnCombatVictory");
			}
		}
		else
		{
			this.Finish();
		}
	}

	/// <summary>
	/// Runs once; it marks the battle ended, shuts it down, prints the log, hands off to PvpManager
	/// and restores normal time scale.
	/// </summary>
	public void Finish(bool doDelay = true)
	{
		if (this.isFinished)
		{
			return;
		}
		this.isFinished = true;
		this.isEnded = true;
		this.ShutDown();

		Util.PrintLog();
		ServiceLocator.PvpManager.FinishCombat();
		Time.timeScale = 1f;
	}

	/// <summary>
	/// Puts the overlay at the top layer depth and dims every entry on both teams.
	/// </summary>
	public void LightsOff()
	{
		this.map.ShowOverlay(PvpMapScene.TOP_LAYER_DEPTH);
		foreach (CombatEntryComponent entry in this.Offense.Entries.Values)
		{
			entry.LightsOff();
		}
		foreach (CombatEntryComponent entry in this.Defense.Entries.Values)
		{
			entry.LightsOff();
		}
	}

	public void LightsOn()
	{
		this.map.RemoveOverlay();
		foreach (CombatEntryComponent entry in this.Offense.Entries.Values)
		{
			entry.LightsOn();
		}
		foreach (CombatEntryComponent entry in this.Defense.Entries.Values)
		{
			entry.LightsOn();
		}
	}

	/// <summary>
	/// The starting modifier times the tuned maximum, floored; a maximum of 100 with modifier 0.25
	/// gives 25, and 0.999 gives 99.
	/// </summary>
	private int GetStartingEnergy(string entityId)
	{
		int startingEnergy = 0;
		MasterTuningComponent mtc = MasterTuningComponent.Instance;
		float energyMax = (float)mtc.ENERGYMax;
		CombatEntryComponent entry = this.GetEntry(entityId);

		float m = ServiceLocator.BuffManager.GetStartingEnergyModifier(entry);
		startingEnergy = (int)Mathf.Floor(m * energyMax);

		return startingEnergy;
	}

	/** Restore last round hidden stat data */
	private void recalculateHealth()
	{
		// The ids come from both teams' health bars, so only entries with a bar get round values.
		List<string> allIds = this.GetAllIds();
		// First round  
		if (this.roundIndex == 0)
		{
			foreach (string entityId in allIds)
			{
				int health = 0;
				health = (int)this.GetEntryMaxHp(entityId);
				this.round.SetHealth(entityId, health);
				this.round.SetMeter(entityId, this.GetStartingEnergy(entityId));
				// Wards always start at 0 in the first round.
				this.round.EntryWards[entityId] = 0;
				CombatEntryComponent entry = this.GetEntry(entityId);
				CombatAbilityButton button = entry.AbilityButton;
				if (button != null)
				{
					button.SyncImmediate();
				}
			}
		} // end if
		else
		{
			// The second-to-last log is the previous round, because the current one has already
			// been appended.
			RoundBattleLog last = ServiceLocator.PvpManager.CombatLog.RoundLogs[ServiceLocator.PvpManager.CombatLog.RoundLogs.Count - 2];
			foreach (string entityId in allIds)
			{
				int health = last.GetHealth(entityId);
				this.round.SetHealth(entityId, health);
				int meter = last.GetMeter(entityId);
				this.round.SetMeter(entityId, meter);
				this.round.EntryWards.Add(entityId, last.EntryWards[entityId]);
			}
		}
	}

	/// <summary>
	/// Writes one line per hero with level, health, ward, buffs and status effects; it only has an
	/// effect while GenerateLog is set.
	/// </summary>
	public void LogHeroes(CombatTeam team)
	{
		Log(team.Name + " Heroes Status");
		foreach (string entityId in team.Heroes.Keys)
		{
			EntityPersistentData data = team.GetHeroData(entityId);
			CombatEntryComponent entry = team.Entries[entityId];
			List<string> toLog = new List<string>();
			toLog.Add("ID: " + entry.GetIdForLogging());
			toLog.Add("Level: " + ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel((int)data.Stats.XP));
			toLog.Add("Health: " + round.GetHealth(entityId));
			toLog.Add("Ward: " + round.EntryWards[entityId]);
			toLog.Add(entry.GetBuffsForLogging());
			toLog.Add(entry.GetStatusEffectsForLogging());

			Log(string.Join(", ", toLog.ToArray()));
		}
	}

	/// <summary>
	/// Offense units report totals summed over their template. An entry object already logged is
	/// skipped, so ids that share one entry produce a single line.
	/// </summary>
	public void LogUnits(CombatTeam team)
	{
		Log(team.Name + " Units Status");
		List<CombatEntryComponent> loggedEntries = new List<CombatEntryComponent>();
		foreach (string entityId in team.Units.Keys)
		{
			CombatEntryComponent entry = team.Entries[entityId];
			if (!loggedEntries.Contains(entry))
			{
				loggedEntries.Add(entry);
				List<string> toLog = new List<string>();
				toLog.Add("ID: " + entry.GetIdForLogging());
				toLog.Add("Health: " + (team.IsOffense ? GetTotalOffenseUnitHealth(entry.EntityTemplateId) : round.GetHealth(entityId)));
				toLog.Add("Ward: " + (team.IsOffense ? GetTotalOffenseUnitWard(entry.EntityTemplateId) : round.EntryWards[entityId]));
				Log(string.Join(", ", toLog.ToArray()));
			}
		}
	}

	/// <summary>
	/// Adds a random pause between 0.01 and 0.05 seconds times mult; a mult of 2 gives 0.02 to 0.1
	/// seconds.
	/// </summary>
	public void ApplyStagger(PumpQueue pump, float mult = 1.0f)
	{
		if (this.Stagger)
		{
			pump.AddPause(Util.CombatRandom.NextFloat(mult * 0.01f, mult * 0.05f));
		}
	}

	public GameObject PlayGlobalFx(string path, Vector3 pos, bool autoDestruct, bool invert = false)
	{
		return PlayLocalFx(ServiceLocator.GameboardUIRoot, path, pos, autoDestruct, invert);
	}

	/// <summary>
	/// Takes the effect from the pool or from disk. A root without a ParticleSystem is treated as a
	/// wrapper, and its first child is used instead. A newly added asset component on that child
	/// keeps the child's local offset, and the wrapper is destroyed after playback starts. A null
	/// path returns null.
	/// </summary>
	public GameObject PlayLocalFx(GameObject parent, string path, Vector3 pos, bool autoDestruct, bool invert = false)
	{
		if (path != null)
		{
			GameObject fx = this.map.AssetPool.Checkout(path);
			if (fx == null)
			{
				fx = ServiceLocator.ResourceCache.FetchPrefabFromDisk(path);
			}
			GameObject prefab = null;
			if (!fx.HasComponent<ParticleSystem>())
			{
				prefab = fx;
				fx = prefab.transform.GetChild(0).gameObject;
				if (prefab.HasComponent<PrefabTagBehavior>())
				{
					prefab.GetComponent<PrefabTagBehavior>().ApplyCopy(fx);
				}
			}
			if (fx != null)
			{
				CombatAssetComponent asset = fx.GetComponent<CombatAssetComponent>();
				if (asset == null)
				{
					asset = fx.AddComponent<CombatAssetComponent>();
					asset.Setup();
					if (prefab != null)
					{
						asset.Offset = fx.transform.localPosition;
					}
				}
				if (autoDestruct)
				{
					fx.AddComponent<ParticleSystemAutoDestruct>();
				}
				parent.AddChild(fx);
				asset.Refresh(pos, invert);
				fx.GetComponent<ParticleSystem>().Play();
				if (prefab != null)
				{
					GameObject.Destroy(prefab);
				}

				return fx;
			}
		}
		return null;
	}

	/// <summary>
	/// Plays by path at the position; the return value is always null.
	/// </summary>
	public GameObject PlayLocalSound(GameObject parent, string path, Vector3 pos)
	{
		if (path != null)
		{
			ServiceLocator.SoundManager.PlayClip(path, pos);
		}
		return null;
	}

	public GameObject StopLocalSound(GameObject parent, string path, Vector3 pos)
	{
		if (path != null)
		{
			ServiceLocator.SoundManager.StopClip(path);
		}
		return null;
	}

	/// <summary>
	/// Creatures show the summed health of all active offense units of their template; other
	/// entries show their own round health. Without a health bar argument, the registered bar is
	/// used.
	/// </summary>
	public void UpdateIndividualHealth(string entityId, GameObject healthBar = null, bool isCrit = false)
	{
		CombatEntryComponent entry = GetEntry(entityId);
		int newValue = entry.IsCreature ? this.GetTotalOffenseUnitHealth(entry.EntityTemplateId) : round.GetHealth(entityId);
		int wardValue = entry.GetCurrentWard();
		this.UpdateHealth(entityId, healthBar != null ? healthBar : this.GetHealthBar(entityId), newValue, wardValue, isCrit);
	}

	/// <summary>
	/// Counts only active offense units; three active units of one template at 40, 40 and 0 sum to
	/// 80.
	/// </summary>
	public int GetTotalOffenseUnitHealth(string entityTemplateId)
	{
		int value = 0;
		foreach (string unitId in this.Offense.ActiveUnits)
		{
			CombatEntryComponent entry = this.Offense.Entries[unitId];
			if (entry.EntityTemplateId == entityTemplateId)
			{
				value += round.GetHealth(unitId);
			}
		}
		return value;
	}

	public int GetTotalOffenseUnitWard(string entityTemplateId)
	{
		int value = 0;
		foreach (string unitId in this.Offense.ActiveUnits)
		{
			CombatEntryComponent entry = this.Offense.Entries[unitId];
			if (entry.EntityTemplateId == entityTemplateId)
			{
				value += round.EntryWards[unitId];
			}
		}
		return value;
	}

	public int GetTotalOffenseUnitsAlive(string entityTemplateId)
	{
		int value = 0;
		foreach (string unitId in this.Offense.ActiveUnits)
		{
			CombatEntryComponent entry = this.Offense.Entries[unitId];
			if (entry.EntityTemplateId == entityTemplateId)
			{
				value++;
			}
		}
		return value;
	}

	/// <summary>
	/// Compares the displayed bar values with the new ones and queues callbacks 0.05 s apart: ward
	/// flyup, then ward sync or clear, health flyup, bar sync, then death, hit or revive. Bar
	/// values are written immediately, so a second call sees them. From 100 to 60 shows a red -40
	/// and calls OnHit(40).
	/// </summary>
	public void UpdateHealth(string entityId, GameObject healthBar, int newValue, int wardValue, bool isCrit)
	{
		if(AnimationsOnly)
		{
			return;
		}

		CombatEntryComponent entry = this.GetEntry(entityId);
		HealthBar hb = entry.HealthBar;
		GameObject target = entry.gameObject;

		PumpQueue pump = new PumpQueue();
		pump.Interval = 0f;

		// The pump is tracked on the entry until it completes.
		entry.Actions.Add(pump);
		pump.OnCompleteCallback = delegate()
		{
			entry.Actions.Remove(pump);
		};

		if (hb.WardEffect.activeSelf)
		{
			float wardDiff = wardValue - hb.TempCurrentValue;
			// Changes smaller than one point are ignored.
			if (Mathf.Abs(wardDiff) >= 1)
			{
				hb.TempCurrentValue = wardValue;
				pump.AddCallback(delegate()
				{
					hb.Show();
					string diffPrefix = wardDiff > 0.0f ? "+" : string.Empty;
					this.ShowMiniFlyupText(diffPrefix + wardDiff.ToString("N0"), Color.blue, healthBar, Vector3.zero, 25f, 1.5f / healthBar.transform.localScale.x);
				});
				pump.AddPause(0.05f);
				pump.AddCallback(delegate()
				{
					// A ward at 0 hides the ward effect and restores the team colour.
					if (wardValue == 0)
					{
						hb.WardEffect.SetActive(false);
						hb.SetColor(entry.Team.IsOffense ? HealthBar.OFFENSE_COLOR : HealthBar.DEFENSE_COLOR);
					}
					else
					{
						hb.SyncTempValue();
					}
				});
			}
		}

		float oldValue = hb.CurrentValue;
		float diff = newValue - oldValue;
		if (Mathf.Abs(diff) >= 1)
		{
			hb.CurrentValue = newValue;
			hb.MaxValue = this.GetEntryMaxHp(entityId);
			// The death blow fires at once, while OnDeath waits for the queued pauses.
			if (diff <0 && newValue == 0)
			{
				entry.OnDeathBlow();
			}
			pump.AddCallback(delegate()
			{
				hb.Show();
				Color c = diff > 0 ? Color.green : Color.red;
				string diffPrefix = diff > 0.0f ? "+" : string.Empty;
				// Crits use 2.5 instead of 1.5, divided by the bar's scale to keep on-screen size
				// steady; a bar scale of 0.5 gives 3.
				this.ShowMiniFlyupText(diffPrefix + diff.ToString("N0"), c, healthBar, Vector3.zero, 25f, (isCrit ? 2.5f : 1.5f) / healthBar.transform.localScale.x);
			});
			pump.AddPause(0.05f);
			pump.AddCallback(delegate()
			{
				hb.SyncValue();
				if (entry.IsCreature)
				{
					hb.Label.text = this.GetTotalOffenseUnitsAlive(entry.EntityTemplateId).ToString();
				}
			});
			pump.AddPause(0.05f);
			pump.AddCallback(delegate()
			{
				if (diff < 0)
				{
					if (newValue == 0)
					{
						entry.OnDeath();
					}
					else
					{
						entry.OnHit(Mathf.Abs(diff));
					}
				}
				else
				{
					// Healing from exactly 0 counts as a revive; from 0 to 25 shows +25 and calls
					// OnRevive.
					if (oldValue == 0)
					{
						entry.OnRevive();
					}
				}
			});
		}

		pump.Start();
	}

	/// <summary>
	/// Takes the text from the pool or from disk, zeroes the z scale, sets the rise height from
	/// offset and holds the text for 0.6 s.
	/// </summary>
	public void ShowMiniFlyupText(string text, Color color, GameObject parent, Vector3 position, float offset = 100f, float scale = 1.0f, EventDelegate.Callback callback = null)
	{
		GameObject miniFlyupText = this.map.AssetPool.Checkout("MiniFlyupText");
		if (miniFlyupText == null)
		{
			miniFlyupText = ServiceLocator.ResourceCache.FetchPrefabFromDisk("MiniFlyupText");
		}
		parent.AddChild(miniFlyupText);
		miniFlyupText.transform.localPosition = position;
		miniFlyupText.transform.localScale = new Vector3(scale, scale, 0f);
		MiniFlyupTextBehavior flyup = miniFlyupText.GetComponent<MiniFlyupTextBehavior>();
		flyup.HangTime = 0.6f;
		flyup.Flyup.to.y = offset;
		flyup.Init(text, color, callback);
	}

	public void OnDefenseUnitsDestroyed()
	{
	}

	/// <summary>
	/// The star is shown only when the defense has a gatehouse.
	/// </summary>
	public void OnDefenseHeroesDestroyed()
	{
		ServiceLocator.SoundManager.PlayClip("Medium-Deep-Whoosh-01");
		if (this.Defense.HasGateHouse)
		{
			this.CombatHUD.ShowStar("pvp_defenders_destroyed");
		}
	}

	/// <summary>
	/// Null when there is no map, no HUD, or no PvpCombatHUD on it.
	/// </summary>
	public PvpCombatHUD CombatHUD
	{
		get
		{
			if ((this.map != null) && (this.map.HUD != null) && this.map.HUD.HasComponent<PvpCombatHUD>())
			{
				return this.map.HUD.GetComponent<PvpCombatHUD>();
			}
			return null;
		}
	}

	public bool IsAllLootStolen
	{
		get
		{
			return ServiceLocator.PvpManager.TotalDefenderCoinsRemaining == 0 &&
				ServiceLocator.PvpManager.TotalDefenderMatsRemaining == 0;
		}
	}
	
	/// <summary>
	/// The map is notified when the count reaches exactly 2; further calls do not notify again.
	/// </summary>
	public void OnTeamLoaded()
	{
		this.loadedTeams++;
		if (this.loadedTeams == 2)
		{
			this.map.OnTeamsLoaded();
		}
	}

	/// <summary>
	/// Formations are set up before AI starts; isLoaded lets Update run and isActive lets the clock
	/// count.
	/// </summary>
	public void SetupTeams()
	{
		this.Offense.SetupFormations();
		this.Defense.SetupFormations();

		this.Offense.InitAI();
		this.Defense.InitAI();

		this.isLoaded = true;
		this.isActive = true;
	}

	/// <summary>
	/// For each offense and defense pair, hate is INITIALHateMod / (Manhattan tile distance /
	/// TILEDFallOffMod)^2, written both ways. A distance of 4 with a falloff of 2 gives 0.25 times
	/// the modifier.
	/// </summary>
	public void InitHate()
	{
		MasterTuningComponent mtc = MasterTuningComponent.Instance;
		foreach (KeyValuePair<string, CombatEntryComponent> playerKvp in this.Offense.Entries)
		{
			int fromTileCol = 0;
			int fromTileRow = 0;
			playerKvp.Value.GetBaseTile(out fromTileCol, out fromTileRow, true);
			foreach (KeyValuePair<string, CombatEntryComponent> enemyKvp in this.Defense.Entries)
			{
				int toTileCol = 0;
				int toTileRow = 0;
				enemyKvp.Value.GetBaseTile(out toTileCol, out toTileRow, true);
				float distance = Math.Abs(fromTileCol - toTileCol) + Math.Abs(fromTileRow - toTileRow);
				float fallOffMod = 1f / (float)Math.Pow(Convert.ToDouble(distance) / mtc.TILEDFallOffMod, 2);
				float rawValue = fallOffMod * (float)mtc.INITIALHateMod;
				enemyKvp.Value.HateValues[playerKvp.Key] = fallOffMod * (float)mtc.INITIALHateMod;
				playerKvp.Value.HateValues[enemyKvp.Key] = fallOffMod * (float)mtc.INITIALHateMod;
			}
		}
	}

	/// <summary>
	/// Looks in the combat player's heroes, then their transient heroes, then the opponent's
	/// transient heroes, and finally indexes the opponent's heroes with no check.
	/// </summary>
	public EntityPersistentData GetHeroData(string entityId)
	{
		if (GameState.CombatPlayer.Heroes.ContainsKey(entityId))
		{
			return GameState.CombatPlayer.Heroes[entityId];
		}
		if (GameState.CombatPlayer.TransientHeroes.ContainsKey(entityId))
		{
			return GameState.CombatPlayer.TransientHeroes[entityId];
		}
		if(ServiceLocator.PvpManager.OpponentPlayer.TransientHeroes.ContainsKey(entityId))
		{
			return ServiceLocator.PvpManager.OpponentPlayer.TransientHeroes[entityId];
		}
		return ServiceLocator.PvpManager.OpponentPlayer.Heroes[entityId];
	}

	/// <summary>
	/// The entry's base MaxHitPoints passed through active buffs.
	/// </summary>
	public float GetEntryMaxHp(string entityId)
	{
		CombatEntryComponent entry = this.GetEntry(entityId);
		Dictionary<string, float> stats = entry.GetStats();
		return ServiceLocator.BuffManager.BuffEntryAttribute(entry, "MaxHitPoints", stats["MaxHitPoints"]);
	}

	/// <summary>
	/// Offense is checked first, and null is returned for ids on neither team.
	/// </summary>
	public GameObject GetHero(string entityId)
	{
		if (this.Offense.Heroes.ContainsKey(entityId))
		{
			return this.Offense.Heroes[entityId];
		}
		else if (this.Defense.Heroes.ContainsKey(entityId))
		{
			return this.Defense.Heroes[entityId];
		}
		return null;
	}

	public bool IsHero(string entityId)
	{
		if (this.Offense.Heroes.ContainsKey(entityId))
		{
			return true;
		}
		else if (this.Defense.Heroes.ContainsKey(entityId))
		{
			return true;
		}

		return false;
	}

	public bool IsUnit(string entityId)
	{
		if (this.Offense.Units.ContainsKey(entityId))
		{
			return true;
		}
		else if (this.Defense.Units.ContainsKey(entityId))
		{
			return true;
		}
		return false;
	}

	public GameObject GetUnit(string entityId)
	{
		if (this.Offense.Units.ContainsKey(entityId))
		{
			return this.Offense.Units[entityId];
		}
		else if (this.Defense.Units.ContainsKey(entityId))
		{
			return this.Defense.Units[entityId];
		}
		return null;
	}

	public bool IsOffenseUnit(string entityId)
	{
		if (this.Offense.Units.ContainsKey(entityId))
		{
			return true;
		}
		return false;
	}

	public bool IsDefenseUnit(string entityId)
	{
		if (this.Defense.Units.ContainsKey(entityId))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Offense is checked first, and null is returned for ids with no bar.
	/// </summary>
	public GameObject GetHealthBar(string entityId)
	{
		if (this.Offense.HealthBars.ContainsKey(entityId))
		{
			return this.Offense.HealthBars[entityId];
		}
		else if (this.Defense.HealthBars.ContainsKey(entityId))
		{
			return this.Defense.HealthBars[entityId];
		}
		return null;
	}

	/// <summary>
	/// A null id logs a warning and returns null; ids on neither team also return null.
	/// </summary>
	public CombatEntryComponent GetEntry(string entityId)
	{
		if (entityId == null)
		{
			GameLog.warn("ASKED FOR A NULL ENTRY " + entityId);
			return null;
		}
		if (this.Offense.Entries.ContainsKey(entityId))
		{
			return this.Offense.Entries[entityId];
		}
		else if (this.Defense.Entries.ContainsKey(entityId))
		{
			return this.Defense.Entries[entityId];
		}
		return null;
	}

	public List<string> GetAllHeroIds()
	{
		List<string> ids = new List<string>();

		foreach (string heroId in this.Offense.Heroes.Keys)
		{
			ids.Add(heroId);
		}

		foreach (string heroId in this.Defense.Heroes.Keys)
		{
			ids.Add(heroId);
		}

		return ids;
	}

	public List<string> GetAllPlayerIds()
	{
		List<string> ids = new List<string>();

		foreach (string entityId in this.Offense.HealthBars.Keys)
		{
			ids.Add(entityId);
		}

		return ids;
	}

	public List<string> GetAllOpponentIds()
	{
		List<string> ids = new List<string>();

		foreach (string entityId in this.Defense.HealthBars.Keys)
		{
			ids.Add(entityId);
		}

		return ids;
	}

	/// <summary>
	/// Offense ids come before defense ids, taken from the health bar tables.
	/// </summary>
	public List<string> GetAllIds()
	{
		List<string> ids = new List<string>();

		foreach (string entityId in this.Offense.HealthBars.Keys)
		{
			ids.Add(entityId);
		}

		foreach (string entityId in this.Defense.HealthBars.Keys)
		{
			ids.Add(entityId);
		}

		return ids;
	}

	public List<string> GetAllUnitIds()
	{
		List<string> ids = new List<string>();

		foreach (string entityId in this.Offense.Units.Keys)
		{
			ids.Add(entityId);
		}

		foreach (string entityId in this.Defense.Units.Keys)
		{
			ids.Add(entityId);
		}
		return ids;
	}

	/// <summary>
	/// Shuffles the caller's list in place. Ids that are neither hero nor unit map to null, and a
	/// duplicate id throws on Add.
	/// </summary>
	public Dictionary<string, GameObject> GetRandomizedTeam(List<string> ids)
	{
		ids.Shuffle();
		Dictionary<string, GameObject> team = new Dictionary<string, GameObject>();

		foreach (string entityId in ids)
		{
			GameObject entry = this.GetHero(entityId);
			if (entry == null)
			{
				entry = this.GetUnit(entityId);
			}
			team.Add(entityId, entry);
		}

		return team;
	}

	/// <summary>
	/// Shuffles the caller's list in place; a duplicate id throws on Add.
	/// </summary>
	public Dictionary<string, GameObject> GetRandomizedHealthBars(List<string> ids)
	{
		ids.Shuffle();
		Dictionary<string, GameObject> healthBars = new Dictionary<string, GameObject>();

		foreach (string entityId in ids)
		{
			healthBars.Add(entityId, this.GetHealthBar(entityId));
		}

		return healthBars;
	}

	/// <summary>
	/// Reads the displayed health bar value rather than the round log, and returns false for
	/// unknown ids.
	/// </summary>
	public bool IsDead(string entityId)
	{
		if (this.Offense.HealthBars.ContainsKey(entityId))
		{
			return this.Offense.HealthBars[entityId].GetComponent<HealthBar>().CurrentValue == 0;
		}
		else if (this.Defense.HealthBars.ContainsKey(entityId))
		{
			return this.Defense.HealthBars[entityId].GetComponent<HealthBar>().CurrentValue == 0;
		}

		return false;
	}

	public bool IsReady(string entityId)
	{
		return this.Offense.IsReady(entityId) || this.Defense.IsReady(entityId);
	}

	/// <summary>
	/// A fresh pump with no interval and a 0.01 s start delay.
	/// </summary>
	public void ResetActionPump()
	{
		this.KillActionPump();
		this.actionPump = new PumpQueue();
		this.actionPump.Interval = 0f;
		this.actionPump.Delay = 0.01f;
	}

	public void KillActionPump()
	{
		if (this.actionPump != null)
		{
			this.actionPump.Destroy();
			this.actionPump = null;
		}
	}
	/// <summary>
	/// Shifts each widget's depth by minus TOP_LAYER_DEPTH; depth 5 with a top depth of 100 becomes
	/// -95.
	/// </summary>
	public void AddGameboardUI(GameObject go)
	{
		ServiceLocator.GameboardUIRoot.AddChild(go);
		UIWidget[] widgets = null;
		widgets = go.GetComponentsInChildren<UIWidget>();
		foreach ( UIWidget widget in widgets )
		{
			widget.depth = -PvpMapScene.TOP_LAYER_DEPTH + widget.depth;
		}
	}

	/// <summary>
	/// The delay counts fixed steps from Update, which keep ticking during pauses and bullet time.
	/// </summary>
	public void SetTimeout(float delay, TimeoutHandler callback)
	{
		DelayedCalls.Add(new CombatDelay(delay, callback));
	}

	public double GetCounterValue(string name)
	{
		double amount = 0;
		if(Counters.ContainsKey(name))
		{
			amount = Counters[name];
		}
		return amount;
	}

	public void SetCounterValue(string name, double counterVal)
	{
		double currentVal = 0;
		if (Counters.ContainsKey(name))
		{
			currentVal = Counters[name];
		}
		Counters[name] = counterVal;
	}

	/// <summary>
	/// A missing counter starts at 0, so adding 3 to an absent name yields 3.
	/// </summary>
	public void IncrementCounter(string name, int amount)
	{
		if (!Counters.ContainsKey(name))
		{
			Counters[name] = 0.0;
		}
		Counters[name] += amount;
	}

	public void IncrementCounter(string name)
	{
		IncrementCounter(name, 1);
	}
}
