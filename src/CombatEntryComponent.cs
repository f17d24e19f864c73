using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One fighter on the battle map: a hero, an attack creature or a defensive building. It holds
/// the fighter's combat state (target, hate, status effects, stat buffs, visual effects, the
/// combat action in progress and the pending ability), answers the targeting questions the AI and
/// the combat actions ask (by tile distance, hate and priority targets), runs its combat actions
/// and ability, and plays the reactions to hits, deaths and revives. Health, ward and energy live
/// in the combat manager's round log under EntityId; the team applies damage and healing.
/// </summary>
public class CombatEntryComponent : MonoBehaviour
{
	public const string TRIGGER_ABILITY_READY = "OnCombatEntryAbilityReady";
	public const string TRIGGER_ABILITY_FIRED = "OnCombatEntryAbilityFired";
	public const string TRIGGER_DEATH = "OnCombatEntryDeath";
	public const string TRIGGER_REVIVE = "OnCombatEntryRevive";

	/// <summary>
	/// Seconds an action with an "EndAction" step may run past its longest step before it is
	/// ended anyway.
	/// </summary>
	public const float END_ACTION_GRACE = 3f;

	/// <summary>
	/// Every stat the entry computes; status effect buffs may target any of them.
	/// </summary>
	public static readonly string[] COMBAT_STATS =
	{
		StatisticsComponent.STAT_STRENGTH, StatisticsComponent.STAT_AGILITY, StatisticsComponent.STAT_INTELLECT,
		StatisticsComponent.STAT_PHYSICAL_ATTACK, StatisticsComponent.STAT_ARMOR, StatisticsComponent.STAT_MAGIC_POWER,
		StatisticsComponent.STAT_MAGIC_RESIST, StatisticsComponent.STAT_MAXHP, StatisticsComponent.STAT_LIFE_STEAL,
		StatisticsComponent.STAT_HEALING_POWER, StatisticsComponent.STAT_DODGE, StatisticsComponent.STAT_CRITICAL_STRIKE,
		StatisticsComponent.STAT_ARMOR_PENETRATION, StatisticsComponent.STAT_SPELL_PENETRATION,
		StatisticsComponent.STAT_ATTACK_SPEED, StatisticsComponent.STAT_MOVE_SPEED,
		StatisticsComponent.STAT_ENERGY_ATTACK_MOD, StatisticsComponent.STAT_ENERGY_DEFENSE_MOD
	};

	protected static List<CombatEntryComponent> s_Entries = new List<CombatEntryComponent>();
	protected static bool s_DefenseHeroesDestroyed;
	protected static bool s_DefenseUnitsDestroyed;

	// Identity
	public string EntityId;
	public string EntityTemplateId;
	public EntityPersistentData Data;
	public CombatTeam Team;
	public HealthBar HealthBar;
	public bool IsHero;
	public bool IsCreature;
	public bool IsFixture;
	public int CombatRow = -1;
	public bool HoldsFormation;
	public IFormation Formation;
	public BaseAIRoutine AIRoutine;

	// Placement
	public Vector3 StartPos;
	public Vector3 EffectsPos;
	public GameObject BottomTarget;
	public bool isTopLayer;
	public bool IsFacingRight;
	public int CurrentTileX;
	public int CurrentTileY;
	public float CurrentAcceleration;

	// Targeting
	public CombatEntryComponent CurrentTarget;
	public string CurrentPriority;
	public TraitComponent CurrentTrait;
	public CombatActionComponent CurrentCombatAction;
	public int InitialTargetTileDist;
	public Dictionary<string, double> HateValues = new Dictionary<string, double>();
	public List<CombatEntryComponent> PriorityTargets = new List<CombatEntryComponent>();
	public bool QueueTargetRefresh;
	public bool QueueBreakFormation;

	// Buffs and effects
	public Dictionary<string, List<Buff>> GlobalBuffs;
	public Dictionary<string, float> FlatStatsBuffs = new Dictionary<string, float>();
	public Dictionary<string, float> PercentStatsBuffs = new Dictionary<string, float>();
	public Dictionary<string, float> OverrideStatBuffs = new Dictionary<string, float>();
	public Dictionary<string, StatusEffect> StatusEffects = new Dictionary<string, StatusEffect>();
	public Dictionary<string, GameObject> VisualEffects = new Dictionary<string, GameObject>();
	public List<PumpQueue> Actions = new List<PumpQueue>();

	// Actions and ability
	public bool IsAttacking;
	public bool HasPendingAbility;
	public bool IsAbilityUseQueued;
	public bool IsCausingBulletTime;
	public bool QueueDeath;
	public bool IsReviving;
	public float ComboMod;
	public bool isFiringProjectileCluster;

	protected RigComponent rig;
	protected GameObject destroyedObject;
	protected TimeoutHandler onLoadedCallback;
	protected bool isLoaded;
	protected bool deathProcessed;
	protected bool aiKilled;
	protected bool isAbilityActive;
	protected bool abilityReadyAnnounced;
	protected TimeoutHandler attackEndCallback;
	protected int actionToken;
	protected string combatTraitId;
	protected Dictionary<string, float> baseStats;
	protected Dictionary<string, float> stats;
	protected List<TimeoutHandler> clusterCallbacks = new List<TimeoutHandler>();
	protected int clusterInFlight;

	#region Setup

	public void InitHero(string entityId, string entityTemplateId, CombatTeam team, HealthBar healthBar, TimeoutHandler onLoaded)
	{
		IsHero = true;
		SetupUnit(entityId, entityTemplateId, team, healthBar, onLoaded);
		Data = team.GetHeroData(entityId);
		RefreshStats();
	}

	public void InitCreature(string entityTemplateId, string creatureId, CombatTeam team, HealthBar healthBar, TimeoutHandler onLoaded)
	{
		IsCreature = true;
		SetupUnit(creatureId, entityTemplateId, team, healthBar, onLoaded);
		if (creatureId != null && ServiceLocator.PvpManager.AttackUnitData != null && ServiceLocator.PvpManager.AttackUnitData.ContainsKey(creatureId))
		{
			Data = team.GetCreatureData(creatureId);
		}
		RefreshStats();
	}

	public void InitFixture(string entityId, string entityTemplateId, CombatTeam team, HealthBar healthBar, GameObject destroyed)
	{
		IsFixture = true;
		Setup(entityId, entityTemplateId, team, healthBar);
		Map map = ServiceLocator.PvpManager.OpponentMap;
		if (map != null && map.Fixtures != null && map.Fixtures.ContainsKey(entityId))
		{
			Data = map.Fixtures[entityId];
		}
		destroyedObject = destroyed;
		// Buildings stand where the map put them and keep no formation.
		HoldsFormation = false;
		CombatRow = -1;
		RefreshStats();
	}

	/// <summary>
	/// Setup for a hero or a creature: a unit whose art loads (onLoaded runs then) and whose
	/// effects show 40 units above its feet.
	/// </summary>
	protected void SetupUnit(string entityId, string entityTemplateId, CombatTeam team, HealthBar healthBar, TimeoutHandler onLoaded)
	{
		Setup(entityId, entityTemplateId, team, healthBar);
		onLoadedCallback = onLoaded;
		EffectsPos = new Vector3(0f, 40f, 0f);
	}

	protected void Setup(string entityId, string entityTemplateId, CombatTeam team, HealthBar healthBar)
	{
		EntityId = entityId;
		EntityTemplateId = entityTemplateId;
		Team = team;
		HealthBar = healthBar;
		IsFacingRight = team.IsOffense;
		BottomTarget = gameObject;
		ProjectileSenderId = entityId + "-projectile";

		foreach (string stat in COMBAT_STATS)
		{
			FlatStatsBuffs[stat] = 0f;
			PercentStatsBuffs[stat] = 0f;
		}

		GameObject template = EntityTemplate;
		StatisticsComponent statistics = template != null ? template.GetComponent<StatisticsComponent>() : null;
		if (statistics != null)
		{
			HoldsFormation = statistics.HoldsFormation;
			CombatRow = statistics.Row;
		}

		rig = GetComponent<RigComponent>();
		if (rig != null && !team.CombatRigs.Contains(rig))
		{
			team.CombatRigs.Add(rig);
		}

		if (!s_Entries.Contains(this))
		{
			s_Entries.Add(this);
		}
	}

	/// <summary>
	/// Called once the fighter's art has loaded.
	/// </summary>
	public void OnLoaded()
	{
		if (isLoaded)
		{
			return;
		}
		isLoaded = true;
		UpdateTile();
		UpdateHealthBar();
		// A fighter that joins a fight already set up gets its AI at once.
		if (AIRoutine == null && ServiceLocator.CombatManager.isLoaded)
		{
			InitAI();
		}
		if (onLoadedCallback != null)
		{
			TimeoutHandler callback = onLoadedCallback;
			onLoadedCallback = null;
			callback();
		}
	}

	protected void OnDestroy()
	{
		s_Entries.Remove(this);
	}

	/// <summary>
	/// Start of a fight: the health bars appear and the one-per-fight notices are reset.
	/// </summary>
	public static void OnCombatStart()
	{
		s_DefenseHeroesDestroyed = false;
		s_DefenseUnitsDestroyed = false;
		foreach (CombatEntryComponent entry in s_Entries.ToArray())
		{
			if (entry == null)
			{
				continue;
			}
			entry.abilityReadyAnnounced = false;
			if (entry.HealthBar != null && entry.IsAlive)
			{
				entry.HealthBar.gameObject.SetActive(true);
				entry.UpdateHealthBar();
			}
		}
	}

	#endregion

	#region Identity

	public GameObject EntityTemplate
	{
		get { return ServiceLocator.EntityTemplates.getEntityTemplateByName(EntityTemplateId, false); }
	}

	public CombatTeam OpponentTeam
	{
		get
		{
			CombatManager manager = ServiceLocator.CombatManager;
			return Team == manager.Offense ? manager.Defense : manager.Offense;
		}
	}

	public CombatAbilityButton AbilityButton
	{
		get
		{
			PvpCombatHUD hud = ServiceLocator.CombatManager.CombatHUD;
			if (hud != null && hud.ActiveAbilities != null && EntityId != null && hud.ActiveAbilities.ContainsKey(EntityId))
			{
				return hud.ActiveAbilities[EntityId];
			}
			return null;
		}
	}

	public string ProjectileSenderId { get; protected set; }

	public bool IsCommander
	{
		get { return Team != null && Team.GetAbilityHeroIds().Contains(EntityId); }
	}

	/// <summary>
	/// Alive while the team counts the fighter among its active heroes or units: a killing blow
	/// takes it out of them and a revive puts it back.
	/// </summary>
	public bool IsAlive
	{
		get
		{
			if (Team == null)
			{
				return false;
			}
			return Team.ActiveHeroes.Contains(EntityId) || Team.ActiveUnits.Contains(EntityId);
		}
	}

	public bool HasDied
	{
		get { return !IsAlive; }
	}

	public bool IsReady
	{
		get { return isLoaded && IsAlive; }
	}

	public bool CanFight
	{
		get { return IsReady && !aiKilled && !IsStunned && !IsSleeping; }
	}

	public string GetIdForLogging()
	{
		return EntityTemplateId + "(" + EntityId + ")";
	}

	#endregion

	#region Status effects

	protected bool HasStatusEffect(string type)
	{
		StatusEffect effect;
		return StatusEffects.TryGetValue(type, out effect) && effect.IsActive;
	}

	public bool IsStunned { get { return HasStatusEffect(CombatActionComponent.STATUS_EFFECT_STUN); } }
	public bool IsSleeping { get { return HasStatusEffect(CombatActionComponent.STATUS_EFFECT_SLEEP); } }
	public bool IsSilenced { get { return HasStatusEffect(CombatActionComponent.STATUS_EFFECT_SILENCE); } }
	public bool IsConfused { get { return HasStatusEffect(CombatActionComponent.STATUS_EFFECT_CONFUSION); } }
	public bool IsChanneling { get { return HasStatusEffect(CombatActionComponent.STATUS_EFFECT_CHANNEL); } }
	public bool IsInvincible { get { return HasStatusEffect(CombatActionComponent.STATUS_EFFECT_INVINCIBILITY); } }
	public bool IsImmuneToMagic { get { return HasStatusEffect(CombatActionComponent.STATUS_EFFECT_MAGIC_IMMUNITY); } }
	public bool IsImmuneToPhysical { get { return HasStatusEffect(CombatActionComponent.STATUS_EFFECT_PHYSICAL_IMMUNITY); } }
	public bool IsAbilityUsePrevented { get { return HasStatusEffect(CombatActionComponent.STATUS_EFFECT_PREVENT_ABILITY); } }
	public bool IsEnergyChargePrevented { get { return HasStatusEffect(CombatActionComponent.STATUS_EFFECT_PREVENT_ENERGY_REGEN); } }
	public bool HasInfluence { get { return HasStatusEffect(CombatActionComponent.STATUS_EFFECT_INFLUENCE); } }

	/// <summary>
	/// An ability being cast cannot be interrupted (no stun or sleep lands meanwhile).
	/// </summary>
	public bool CanBeInterrupted
	{
		get { return !isAbilityActive; }
	}

	public void AddStatusEffect(string type, StatusEffectLog log)
	{
		StatusEffect effect;
		if (!StatusEffects.TryGetValue(type, out effect))
		{
			effect = new StatusEffect(type, this);
			StatusEffects[type] = effect;
		}
		effect.AddLog(log);
		OnStatusChange();
	}

	public void RemoveStatusEffect(string type)
	{
		StatusEffect effect;
		if (StatusEffects.TryGetValue(type, out effect))
		{
			StatusEffects.Remove(type);
			effect.Destroy();
			OnStatusChange();
		}
	}

	public void ClearStatusEffects()
	{
		foreach (string type in StatusEffects.Keys.ToList())
		{
			StatusEffect effect;
			if (StatusEffects.TryGetValue(type, out effect))
			{
				StatusEffects.Remove(type);
				effect.Destroy();
			}
		}
		OnStatusChange();
	}

	protected void UpdateStatusEffects(float deltaTime)
	{
		bool changed = false;
		foreach (string type in StatusEffects.Keys.ToList())
		{
			StatusEffect effect;
			if (!StatusEffects.TryGetValue(type, out effect))
			{
				continue;
			}
			effect.Update(deltaTime);
			if (!effect.IsActive && StatusEffects.ContainsKey(type) && StatusEffects[type] == effect)
			{
				StatusEffects.Remove(type);
				changed = true;
			}
		}
		if (changed)
		{
			OnStatusChange();
		}
	}

	protected void OnStatusChange()
	{
		CombatAbilityButton button = AbilityButton;
		if (button != null)
		{
			button.OnStatusChange();
		}
	}

	public string GetStatusEffectsForLogging()
	{
		List<string> parts = new List<string>();
		foreach (KeyValuePair<string, StatusEffect> pair in StatusEffects)
		{
			parts.Add(pair.Key + "x" + pair.Value.Logs.Count);
		}
		return "StatusEffects: [" + string.Join(" ", parts.ToArray()) + "]";
	}

	public string GetBuffsForLogging()
	{
		List<string> parts = new List<string>();
		foreach (KeyValuePair<string, float> pair in FlatStatsBuffs)
		{
			if (pair.Value != 0f)
			{
				parts.Add(pair.Key + "+" + pair.Value);
			}
		}
		foreach (KeyValuePair<string, float> pair in PercentStatsBuffs)
		{
			if (pair.Value != 0f)
			{
				parts.Add(pair.Key + "+" + (pair.Value * 100f) + "%");
			}
		}
		foreach (KeyValuePair<string, float> pair in OverrideStatBuffs)
		{
			parts.Add(pair.Key + "=" + pair.Value);
		}
		return "Buffs: [" + string.Join(" ", parts.ToArray()) + "]";
	}

	#endregion

	#region Stats

	/// <summary>
	/// The fighter's stats now: the template's stats at its level, evolution, gear and traits,
	/// plus the flat buffs, times one plus the percent buffs; an override buff replaces the value.
	/// Map buffs (GlobalBuffs) are applied by the callers that use them.
	/// </summary>
	public Dictionary<string, float> GetStats()
	{
		if (stats == null)
		{
			RefreshStats();
		}
		return stats;
	}

	public void RefreshStats()
	{
		if (baseStats == null)
		{
			baseStats = new Dictionary<string, float>();
			GameObject template = EntityTemplate;
			StatisticsComponent statistics = template != null ? template.GetComponent<StatisticsComponent>() : null;
			if (statistics != null && statistics.AttributeEvolveLevels != null)
			{
				Dictionary<string, Dictionary<string, float>> all = statistics.GetAttributesForDisplay(COMBAT_STATS, Data != null ? Data.Stats : null);
				foreach (KeyValuePair<string, Dictionary<string, float>> pair in all)
				{
					baseStats[pair.Key] = pair.Value["base"];
				}
			}
			else
			{
				GameLog.warn("CombatEntryComponent: no statistics for " + EntityTemplateId);
			}
			foreach (string stat in COMBAT_STATS)
			{
				if (!baseStats.ContainsKey(stat))
				{
					baseStats[stat] = 0f;
				}
			}
		}

		Dictionary<string, float> result = new Dictionary<string, float>();
		foreach (KeyValuePair<string, float> pair in baseStats)
		{
			float flat = FlatStatsBuffs.GetOrDefault(pair.Key, 0f);
			float percent = PercentStatsBuffs.GetOrDefault(pair.Key, 0f);
			float value = (pair.Value + flat) * (1f + percent);
			if (OverrideStatBuffs.ContainsKey(pair.Key))
			{
				value = OverrideStatBuffs[pair.Key];
			}
			result[pair.Key] = value;
		}
		stats = result;
	}

	/// <summary>
	/// The value of a trait for this fighter, at the trait level it holds (level 1 when it holds
	/// no level). The ability's value grows by the combo bonus (a percentage) while one is set.
	/// </summary>
	public float GetTraitValue(TraitComponent trait)
	{
		if (trait == null)
		{
			return 0f;
		}
		string traitId = trait.GetEntityTemplateId();
		int level = 1;
		if (Data != null && Data.Stats != null && Data.Stats.Traits != null && traitId != null && Data.Stats.Traits.ContainsKey(traitId))
		{
			level = Mathf.Max(1, Data.Stats.Traits[traitId]);
		}
		float value = trait.GetTraitValue(level);
		if (ComboMod != 0f && traitId != null && traitId == GetCombatTrait())
		{
			value *= 1f + ComboMod / 100f;
		}
		return value;
	}

	/// <summary>
	/// The template id of the fighter's ability: the first trait it holds whose first combat
	/// action is an ability (the template's equipment traits first, then the others it holds, then
	/// its AI traits). Null when it has none.
	/// </summary>
	public string GetCombatTrait()
	{
		if (combatTraitId != null)
		{
			return combatTraitId.Length > 0 ? combatTraitId : null;
		}

		List<string> candidates = new List<string>();
		GameObject template = EntityTemplate;
		StatisticsComponent statistics = template != null ? template.GetComponent<StatisticsComponent>() : null;
		Dictionary<string, int> held = Data != null && Data.Stats != null ? Data.Stats.Traits : null;
		if (statistics != null)
		{
			foreach (string trait in statistics.GetAllTraits())
			{
				if (held == null || (held.ContainsKey(trait) && held[trait] > 0))
				{
					candidates.Add(trait);
				}
			}
		}
		if (held != null)
		{
			foreach (KeyValuePair<string, int> pair in held)
			{
				if (pair.Value > 0 && !candidates.Contains(pair.Key))
				{
					candidates.Add(pair.Key);
				}
			}
		}
		CombatAIComponent ai = template != null ? template.GetComponent<CombatAIComponent>() : null;
		if (ai != null && ai.ActionableTraits != null)
		{
			candidates.AddRange(ai.ActionableTraits);
		}

		combatTraitId = string.Empty;
		foreach (string traitId in candidates)
		{
			if (GetAbilityAction(traitId) != null)
			{
				combatTraitId = traitId;
				break;
			}
		}
		return combatTraitId.Length > 0 ? combatTraitId : null;
	}

	protected static CombatActionComponent GetAbilityAction(string traitId)
	{
		if (string.IsNullOrEmpty(traitId))
		{
			return null;
		}
		GameObject traitTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(traitId, false);
		TraitComponent trait = traitTemplate != null ? traitTemplate.GetComponent<TraitComponent>() : null;
		if (trait == null || trait.CombatActions == null || trait.CombatActions.Length == 0)
		{
			return null;
		}
		GameObject actionTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(trait.CombatActions[0], false);
		CombatActionComponent action = actionTemplate != null ? actionTemplate.GetComponent<CombatActionComponent>() : null;
		return action != null && action.IsAbility ? action : null;
	}

	protected TraitComponent GetCombatTraitComponent()
	{
		string traitId = GetCombatTrait();
		if (traitId == null)
		{
			return null;
		}
		GameObject traitTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(traitId, false);
		return traitTemplate != null ? traitTemplate.GetComponent<TraitComponent>() : null;
	}

	#endregion

	#region Health, ward and energy

	public int GetCurrentWard()
	{
		if (IsCreature)
		{
			return ServiceLocator.CombatManager.GetTotalOffenseUnitWard(EntityTemplateId);
		}
		RoundBattleLog round = ServiceLocator.CombatManager.round;
		return round != null ? round.EntryWards.GetOrDefault(EntityId, 0) : 0;
	}

	/// <summary>
	/// A ward was added: the bar turns to the ward colour and measures the ward from now on.
	/// </summary>
	public void OnApplyWard()
	{
		if (HealthBar == null)
		{
			return;
		}
		int ward = GetCurrentWard();
		if (!HealthBar.WardEffect.activeSelf)
		{
			HealthBar.WardEffect.SetActive(true);
			HealthBar.TempCurrentValue = 0f;
			HealthBar.TempMaxValue = Mathf.Max(1, ward);
		}
		else
		{
			HealthBar.TempMaxValue = Mathf.Max(HealthBar.TempMaxValue, ward);
		}
		HealthBar.SetColor(HealthBar.WARD_COLOR);
		HealthBar.Show();
	}

	protected float EnergyMax
	{
		get { return (float)MasterTuningComponent.Instance.ENERGYMax; }
	}

	public bool IsAbilityReady
	{
		get
		{
			RoundBattleLog round = ServiceLocator.CombatManager.round;
			return round != null && IsCommander && round.GetMeter(EntityId) >= EnergyMax;
		}
	}

	public void OnAddEnergy(int amount)
	{
		RoundBattleLog round = ServiceLocator.CombatManager.round;
		int meter = Mathf.Min((int)EnergyMax, round.GetMeter(EntityId) + amount);
		round.SetMeter(EntityId, meter);
		CombatAbilityButton button = AbilityButton;
		if (button != null)
		{
			button.PlayAddEnergyEffect();
		}
	}

	/// <summary>
	/// Keeps the health bar over the fighter and the ability button in step with health and
	/// energy.
	/// </summary>
	public void UpdateHealthBar()
	{
		if (HealthBar != null)
		{
			HealthBar.transform.position = gameObject.transform.position + HealthBar.Offset;
		}

		RoundBattleLog round = ServiceLocator.CombatManager.round;
		CombatAbilityButton button = AbilityButton;
		if (button != null && round != null)
		{
			float health = round.GetHealth(EntityId);
			float ability = health == 0f ? 0f : Mathf.Min(1f, round.GetMeter(EntityId) / EnergyMax);
			button.UpdateAbility(health, ability);
		}
	}

	#endregion

	#region Update

	public void OnUpdate(float deltaTime)
	{
		if (!isLoaded)
		{
			return;
		}

		UpdateTile();
		UpdateStatusEffects(deltaTime);

		// Creatures share one health bar, so the bar's update only reports the last one's death;
		// the others fall here once their own health is gone.
		if (IsCreature && !IsAlive && !deathProcessed)
		{
			OnDeathBlow();
			OnDeath();
		}

		if (QueueTargetRefresh)
		{
			QueueTargetRefresh = false;
			// The AI searches again on its next step, where priority targets come first.
			if (!IsAttacking)
			{
				CurrentTarget = null;
			}
		}

		if (IsAlive && IsCommander)
		{
			UpdateAbility();
		}

		if (IsFixture)
		{
			UpdateHealthBar();
		}
	}

	protected void UpdateAbility()
	{
		CombatManager manager = ServiceLocator.CombatManager;
		if (Team.IsOffense && ServiceLocator.PvpManager.IsReplay && !HasPendingAbility && manager.ShouldRunAbilityReplay(EntityId))
		{
			IsAbilityUseQueued = true;
			HasPendingAbility = true;
		}

		if (IsAbilityUseQueued && CanUseAbilityNow())
		{
			IsAbilityUseQueued = false;
			if (Team.IsOffense && !ServiceLocator.PvpManager.IsReplay)
			{
				manager.round.RegisterAbilityUse(EntityId);
			}
			FireAbility();
		}

		if (IsAbilityReady && !HasPendingAbility)
		{
			if (!abilityReadyAnnounced)
			{
				abilityReadyAnnounced = true;
				manager.HandleCombatTrigger(this, TRIGGER_ABILITY_READY);
			}
		}
		else
		{
			abilityReadyAnnounced = false;
		}
	}

	protected bool CanUseAbilityNow()
	{
		if (!IsAlive || isAbilityActive || IsStunned || IsSleeping || IsConfused || IsAbilityUsePrevented)
		{
			return false;
		}
		CombatActionComponent ability = GetAbilityAction(GetCombatTrait());
		return ability != null && !(IsSilenced && ability.CombatAttribute == CombatActionComponent.COMBAT_ATTRIBUTE_MAGIC);
	}

	protected MapScene ActiveMap
	{
		get { return ServiceLocator.SceneManager.GetActiveScene() as MapScene; }
	}

	protected void UpdateTile()
	{
		GetBaseTile(out CurrentTileX, out CurrentTileY, true);
	}

	/// <summary>
	/// The map tile the fighter stands on (at its feet). With refresh false the tile found at the
	/// last update is given.
	/// </summary>
	public void GetBaseTile(out int tileX, out int tileY, bool refresh)
	{
		if (refresh)
		{
			MapScene map = ActiveMap;
			GameObject feet = BottomTarget != null ? BottomTarget : gameObject;
			if (map != null)
			{
				map.GetTileFracAtPosition(feet.transform.position, out tileX, out tileY);
				return;
			}
		}
		tileX = CurrentTileX;
		tileY = CurrentTileY;
	}

	/// <summary>
	/// Tiles between the two fighters, counted along columns plus rows.
	/// </summary>
	public int GetTileDistance(CombatEntryComponent other)
	{
		if (other == null)
		{
			return int.MaxValue;
		}
		int x1, y1, x2, y2;
		GetBaseTile(out x1, out y1, true);
		other.GetBaseTile(out x2, out y2, true);
		return Math.Abs(x1 - x2) + Math.Abs(y1 - y2);
	}

	#endregion

	#region Targeting

	protected CombatTeam GetTargetTeam(string team)
	{
		bool friendly = team == CombatActionComponent.TARGETING_TEAM_FRIENDLY;
		// A confused fighter mistakes friend for foe.
		if (IsConfused)
		{
			friendly = !friendly;
		}
		return friendly ? Team : OpponentTeam;
	}

	/// <summary>
	/// True when the fighter carries at least one of the include tags (or none are given) and
	/// none of the exclude tags. Its tags are the template's tags and labels, its template id,
	/// the template it inherits from, and "Hero", "Creature" or "Fixture".
	/// </summary>
	public bool CheckTargetTags(List<string> includeTags, List<string> excludeTags)
	{
		List<string> tags = GetTags();
		if (includeTags != null && includeTags.Count > 0)
		{
			bool found = false;
			foreach (string tag in includeTags)
			{
				if (tags.Contains(tag))
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				return false;
			}
		}
		if (excludeTags != null)
		{
			foreach (string tag in excludeTags)
			{
				if (tags.Contains(tag))
				{
					return false;
				}
			}
		}
		return true;
	}

	protected List<string> tagCache;

	protected List<string> GetTags()
	{
		if (tagCache == null)
		{
			tagCache = new List<string>();
			tagCache.Add(EntityTemplateId);
			tagCache.Add(IsHero ? "Hero" : (IsCreature ? "Creature" : "Fixture"));
			GameObject template = EntityTemplate;
			if (template != null)
			{
				JuiceboxGameObjectComponent jgoc = template.GetComponent<JuiceboxGameObjectComponent>();
				if (jgoc != null)
				{
					if (!string.IsNullOrEmpty(jgoc.Inherits))
					{
						tagCache.Add(jgoc.Inherits);
					}
					if (jgoc.Tags != null)
					{
						tagCache.AddRange(jgoc.Tags);
					}
				}
				StatisticsComponent statistics = template.GetComponent<StatisticsComponent>();
				if (statistics != null && statistics.Labels != null)
				{
					tagCache.AddRange(statistics.Labels);
				}
			}
		}
		return tagCache;
	}

	protected bool PassesTargetRequirements(CombatActionComponent action, CombatEntryComponent target)
	{
		if (action.TargetRequirements == null || !action.TargetRequirements.HasRequirements("Target"))
		{
			return true;
		}
		Dictionary<string, object> context = new Dictionary<string, object>();
		context["HeroData"] = target.Data;
		context["HeroID"] = target.EntityId;
		context["Entry"] = target;
		return action.TargetRequirements.Check("Target", null, context).Success;
	}

	/// <summary>
	/// The fighters the action may pick as its target, best first: living members of the team the
	/// action aims at, with the right tags and rows, within its awareness range (in tiles).
	/// Priority targets (taunts, the player's pick) come first unless the action overrides them;
	/// then rows in RowOrder, then the action's sort, then most hated, then nearest.
	/// </summary>
	public List<CombatEntryComponent> GetValidTargetsForAction(CombatActionComponent action)
	{
		List<CombatEntryComponent> result = new List<CombatEntryComponent>();
		if (action == null || action.Targeting == null)
		{
			return result;
		}
		TargetingInfo targeting = action.Targeting;
		CombatTeam team = GetTargetTeam(targeting.Team);
		Dictionary<CombatEntryComponent, int> distances = new Dictionary<CombatEntryComponent, int>();

		foreach (CombatEntryComponent candidate in team.GetSortedEntries())
		{
			if (candidate == null || !candidate.IsAlive)
			{
				continue;
			}
			if (targeting.RowOrder != null && targeting.RowOrder.Count > 0 && !targeting.RowOrder.Contains(candidate.CombatRow))
			{
				continue;
			}
			if (!candidate.CheckTargetTags(targeting.IncludeTags, targeting.ExcludeTags))
			{
				continue;
			}
			int distance = GetTileDistance(candidate);
			if (distance < targeting.AwarenessMin || (targeting.AwarenessMax > 0 && distance > targeting.AwarenessMax))
			{
				continue;
			}
			if (!PassesTargetRequirements(action, candidate))
			{
				continue;
			}
			distances[candidate] = distance;
			result.Add(candidate);
		}

		bool usePriority = !targeting.Override;
		result.Sort((CombatEntryComponent a, CombatEntryComponent b) =>
		{
			if (usePriority)
			{
				int pa = PriorityTargets.Contains(a) ? 0 : 1;
				int pb = PriorityTargets.Contains(b) ? 0 : 1;
				if (pa != pb)
				{
					return pa.CompareTo(pb);
				}
			}
			if (targeting.RowOrder != null && targeting.RowOrder.Count > 0)
			{
				int ra = targeting.RowOrder.IndexOf(a.CombatRow);
				int rb = targeting.RowOrder.IndexOf(b.CombatRow);
				if (ra != rb)
				{
					return ra.CompareTo(rb);
				}
			}
			int sorted = CompareBySort(targeting.SortBy, targeting.SortDir, a, b);
			if (sorted != 0)
			{
				return sorted;
			}
			double ha = HateValues.GetOrDefault(a.EntityId, 0);
			double hb = HateValues.GetOrDefault(b.EntityId, 0);
			if (ha != hb)
			{
				return hb.CompareTo(ha);
			}
			if (distances[a] != distances[b])
			{
				return distances[a].CompareTo(distances[b]);
			}
			return string.Compare(a.EntityId, b.EntityId, StringComparison.Ordinal);
		});

		if (targeting.SortBy == CombatActionComponent.SORT_RANDOM || targeting.SortDir == CombatActionComponent.SORT_RANDOM)
		{
			Shuffle(result, usePriority);
		}
		return result;
	}

	protected static int CompareBySort(string sortBy, string sortDir, CombatEntryComponent a, CombatEntryComponent b)
	{
		int result = 0;
		if (sortBy == CombatActionComponent.SORT_ROW)
		{
			result = a.CombatRow.CompareTo(b.CombatRow);
		}
		else if (sortBy == CombatActionComponent.SORT_ETID)
		{
			result = string.Compare(a.EntityTemplateId, b.EntityTemplateId, StringComparison.Ordinal);
		}
		if (sortDir == CombatActionComponent.SORT_DESCENDING)
		{
			result = -result;
		}
		return result;
	}

	/// <summary>
	/// Shuffles with the combat random source (so replays pick the same), keeping priority
	/// targets at the front.
	/// </summary>
	protected void Shuffle(List<CombatEntryComponent> list, bool keepPriorityFirst)
	{
		int start = 0;
		if (keepPriorityFirst)
		{
			while (start < list.Count && PriorityTargets.Contains(list[start]))
			{
				start++;
			}
		}
		for (int i = list.Count - 1; i > start; i--)
		{
			int j = Util.CombatRandom.Next(start, i + 1, "CombatEntryShuffle");
			CombatEntryComponent tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}

	/// <summary>
	/// True when the target is alive, on the side the action aims at, tagged right and within the
	/// action's range in tiles.
	/// </summary>
	public bool CanAttackTargetWithAction(CombatActionComponent action, CombatEntryComponent target)
	{
		if (action == null || action.Targeting == null || target == null || !target.IsAlive)
		{
			return false;
		}
		TargetingInfo targeting = action.Targeting;
		if (target.Team != GetTargetTeam(targeting.Team))
		{
			return false;
		}
		if (!target.CheckTargetTags(targeting.IncludeTags, targeting.ExcludeTags))
		{
			return false;
		}
		int distance = GetTileDistance(target);
		return distance >= targeting.RangeMin && distance <= targeting.RangeMax;
	}

	/// <summary>
	/// True when the fighter may run the action on its current target now.
	/// </summary>
	public bool CanRunAction(CombatActionComponent action)
	{
		if (action == null || !IsAlive || IsStunned || IsSleeping)
		{
			return false;
		}
		if (IsSilenced && action.CombatAttribute == CombatActionComponent.COMBAT_ATTRIBUTE_MAGIC)
		{
			return false;
		}
		return CanAttackTargetWithAction(action, CurrentTarget);
	}

	/// <summary>
	/// The fighters an event action with an area (Pattern) hits. "All" hits the whole aimed-at
	/// team; "Rectangle" hits those within Width tiles ahead of the origin (the fighter itself,
	/// or its target with Origin "Target", where the area is centred) and within half Height rows
	/// on either side. The action's tags, sort and MaxTargets then apply.
	/// </summary>
	public List<CombatEntryComponent> GetImpactTargetsForAction(CombatEventAction action)
	{
		List<CombatEntryComponent> result = new List<CombatEntryComponent>();
		if (action == null || !action.HasTargeting())
		{
			return result;
		}

		CombatTeam team = GetTargetTeam(action.Team);
		bool fromTarget = action.Origin == CombatActionComponent.TARGETING_ORIGIN_TARGET && CurrentTarget != null;
		int originX, originY;
		if (fromTarget)
		{
			CurrentTarget.GetBaseTile(out originX, out originY, true);
		}
		else
		{
			GetBaseTile(out originX, out originY, true);
		}
		int forward = Team.IsOffense ? 1 : -1;
		int halfHeight = action.Height / 2;
		Dictionary<CombatEntryComponent, int> distances = new Dictionary<CombatEntryComponent, int>();

		foreach (CombatEntryComponent candidate in team.GetSortedEntries())
		{
			if (candidate == null || !candidate.IsAlive)
			{
				continue;
			}
			if (!candidate.CheckTargetTags(action.IncludeTags, action.ExcludeTags))
			{
				continue;
			}
			int x, y;
			candidate.GetBaseTile(out x, out y, true);
			int dx = (x - originX) * forward;
			int dy = Math.Abs(y - originY);
			bool inside = true;
			if (action.Pattern == CombatActionComponent.TARGETING_PATTERN_RECTANGLE)
			{
				if (fromTarget)
				{
					inside = Math.Abs(dx) <= action.Width / 2 && dy <= halfHeight;
				}
				else
				{
					inside = dx >= 0 && dx <= action.Width && dy <= halfHeight;
				}
			}
			if (!inside)
			{
				continue;
			}
			distances[candidate] = Math.Abs(x - originX) + dy;
			result.Add(candidate);
		}

		result.Sort((CombatEntryComponent a, CombatEntryComponent b) =>
		{
			int sorted = CompareBySort(action.SortBy, action.SortDir, a, b);
			if (sorted != 0)
			{
				return sorted;
			}
			if (distances[a] != distances[b])
			{
				return distances[a].CompareTo(distances[b]);
			}
			return string.Compare(a.EntityId, b.EntityId, StringComparison.Ordinal);
		});
		if (action.SortBy == CombatActionComponent.SORT_RANDOM || action.SortDir == CombatActionComponent.SORT_RANDOM)
		{
			Shuffle(result, false);
		}
		if (action.MaxTargets > 0 && result.Count > action.MaxTargets)
		{
			result.RemoveRange(action.MaxTargets, result.Count - action.MaxTargets);
		}
		return result;
	}

	public bool IsImpactTargetForAction(CombatEventAction action, CombatEntryComponent target)
	{
		return target != null && GetImpactTargetsForAction(action).Contains(target);
	}

	/// <summary>
	/// Marks the tiles of the action's hits on the guide grid for half a second.
	/// </summary>
	public void ShowDebugAOE(CombatEventAction action)
	{
		MapScene map = ActiveMap;
		if (map == null)
		{
			return;
		}
		foreach (CombatEntryComponent target in GetImpactTargetsForAction(action))
		{
			int x, y;
			target.GetBaseTile(out x, out y, true);
			map.ColorTileRed(x, y);
		}
		ServiceLocator.CombatManager.SetTimeout(0.5f, delegate
		{
			if (map != null)
			{
				map.ClearColoredTiles();
			}
		});
	}

	/// <summary>
	/// True when the ability would reach anyone from where the fighter stands.
	/// </summary>
	public bool WillAbilityHit()
	{
		CombatActionComponent ability = GetAbilityAction(GetCombatTrait());
		if (ability == null)
		{
			return false;
		}
		foreach (CombatEvent evt in ability.CombatEvents)
		{
			if (evt.HasTargets(ability, this))
			{
				return true;
			}
		}
		return false;
	}

	public void ResetHate()
	{
		HateValues.Clear();
	}

	public void OnManualTargetAdd()
	{
		if (rig != null)
		{
			rig.SetColor(new Color(1f, 0.6f, 0.6f, 1f));
		}
	}

	public void OnManualTargetRemove()
	{
		if (rig != null)
		{
			rig.SetColor(Color.white);
		}
	}

	#endregion

	#region Combat actions and ability

	/// <summary>
	/// Starts the current combat action against the current target. onEnd runs when the action
	/// ends (an "EndAction" step, or the action's longest duration when it has none), unless it
	/// is interrupted first.
	/// </summary>
	public void RunCombatAction(TimeoutHandler onEnd)
	{
		CombatActionComponent action = CurrentCombatAction;
		if (action == null || CurrentTarget == null)
		{
			if (onEnd != null)
			{
				onEnd();
			}
			return;
		}

		IsAttacking = true;
		attackEndCallback = onEnd;
		FaceTowards(CurrentTarget);
		StartSequence(action, CurrentTarget, CurrentTrait);
	}

	protected void StartSequence(CombatActionComponent action, CombatEntryComponent target, TraitComponent trait)
	{
		int token = ++actionToken;
		CombatSequenceParams combatParams = new CombatSequenceParams();
		combatParams.Trait = trait;

		CombatEvent start = action.GetCombatEventByName(CombatActionComponent.COMBAT_EVENT_ON_START);
		if (start != null)
		{
			start.RunSequence(action, this, target, combatParams);
		}

		// An action without an "EndAction" step ends after its longest step. One with it ends
		// there, and after a grace period in case the branch holding it never runs (a miss).
		float duration = 0f;
		foreach (CombatEvent evt in action.CombatEvents)
		{
			duration = Mathf.Max(duration, (float)evt.GetDuration(combatParams.Proc));
		}
		duration = Mathf.Max(0.1f, duration);
		if (HasEndAction(action))
		{
			duration += END_ACTION_GRACE;
		}
		ServiceLocator.CombatManager.SetTimeout(duration, delegate
		{
			if (token == actionToken)
			{
				OnCombatActionEnd();
			}
		});
	}

	protected static bool HasEndAction(CombatActionComponent action)
	{
		foreach (CombatEvent evt in action.CombatEvents)
		{
			foreach (CombatEventAction step in evt.Actions)
			{
				if (step.Type == CombatActionComponent.ACTION_END_ACTION)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The action (or ability) in progress has ended.
	/// </summary>
	public void OnCombatActionEnd()
	{
		actionToken++;
		if (isAbilityActive)
		{
			EndAbility();
			return;
		}
		if (IsAttacking)
		{
			IsAttacking = false;
			TimeoutHandler callback = attackEndCallback;
			attackEndCallback = null;
			if (callback != null)
			{
				callback();
			}
		}
	}

	/// <summary>
	/// Cuts the action in progress short: its pending steps are dropped and its end callback is
	/// not run.
	/// </summary>
	public void EndCurrentCombatAction()
	{
		actionToken++;
		iTween.StopByName(EntityId);
		attackEndCallback = null;
		if (isAbilityActive)
		{
			EndAbility();
		}
		if (IsAttacking)
		{
			IsAttacking = false;
			PlayIdle();
		}
	}

	/// <summary>
	/// Casts the fighter's ability on its current target: the energy is spent, the AI waits, and
	/// the ability's action runs until it ends.
	/// </summary>
	public void FireAbility()
	{
		string traitId = GetCombatTrait();
		CombatActionComponent ability = GetAbilityAction(traitId);
		if (ability == null || !IsAlive)
		{
			HasPendingAbility = false;
			IsAbilityUseQueued = false;
			return;
		}

		if (IsAttacking)
		{
			EndCurrentCombatAction();
		}

		HasPendingAbility = true;
		IsAbilityUseQueued = false;
		isAbilityActive = true;
		PauseAI();

		CombatManager manager = ServiceLocator.CombatManager;
		manager.round.SetMeter(EntityId, 0);
		CombatAbilityButton button = AbilityButton;
		if (button != null)
		{
			CombatAbilityComboTracker.OnAbilityFired(button);
		}
		manager.HandleCombatTrigger(this, TRIGGER_ABILITY_FIRED);

		TraitComponent trait = GetCombatTraitComponent();
		CurrentTrait = trait;
		if (CurrentTarget != null)
		{
			FaceTowards(CurrentTarget);
		}
		StartSequence(ability, CurrentTarget, trait);
	}

	protected void EndAbility()
	{
		isAbilityActive = false;
		HasPendingAbility = false;
		ComboMod = 0f;
		ResumeAI();
		if (QueueDeath)
		{
			OnDeath();
		}
	}

	/// <summary>
	/// Runs a step that was put off (sent by the delay tween when it completes).
	/// </summary>
	public void RunDelayedAction(object callback)
	{
		TimeoutHandler handler = callback as TimeoutHandler;
		if (handler != null)
		{
			handler();
		}
	}

	protected void FaceTowards(CombatEntryComponent target)
	{
		if (target == null || target == this)
		{
			return;
		}
		bool faceRight = target.gameObject.transform.position.x >= gameObject.transform.position.x;
		if (faceRight != IsFacingRight && !IsFixture)
		{
			IsFacingRight = faceRight;
			Vector3 scale = gameObject.transform.localScale;
			scale.x = Mathf.Abs(scale.x) * (faceRight ? 1f : -1f);
			gameObject.transform.localScale = scale;
		}
	}

	public void OnDealtDamage(CombatActionComponent actionComp, CombatEventAction action, CombatEntryComponent target)
	{
		foreach (StatusEffect effect in StatusEffects.Values.ToList())
		{
			effect.OnDamage(actionComp, action, target);
		}
	}

	public void OnDodge()
	{
		if (HealthBar != null)
		{
			ServiceLocator.CombatManager.ShowMiniFlyupText(JB.Loc("combat_dodge"), Color.white, HealthBar.gameObject, Vector3.zero, 25f, 1.5f / HealthBar.transform.localScale.x);
		}
	}

	#endregion

	#region Projectiles and visual effects

	public Vector3 GetSlotWorldPosition(string slot)
	{
		JuiceboxCharacterController controller = GetComponent<JuiceboxCharacterController>();
		if (controller != null && !string.IsNullOrEmpty(slot))
		{
			Vector3 pos = controller.GetWorldPosition(slot);
			if (pos != Vector3.zero)
			{
				return pos;
			}
		}
		return gameObject.transform.position + EffectsPos;
	}

	/// <summary>
	/// Fires one projectile from the fighter (its slot, or its effects point) at the target point
	/// (relative to effectsObj), or at altTarget when one is given.
	/// </summary>
	public Projectile FireProjectile(GameObject effectsObj, Vector3 altTarget, string path, string slot, Vector3 target, float speed, bool canRotate, float arc)
	{
		Vector3 from = GetSlotWorldPosition(slot);
		Vector3 to = altTarget != Vector3.zero ? altTarget : effectsObj.transform.position + target;
		return LaunchProjectile(path, from, to, speed, canRotate, arc);
	}

	protected Projectile LaunchProjectile(string path, Vector3 from, Vector3 to, float speed, bool canRotate, float arc)
	{
		GameObject visual = null;
		if (!string.IsNullOrEmpty(path))
		{
			visual = ServiceLocator.CombatManager.PlayGlobalFx(path, from, false, !IsFacingRight);
		}
		if (visual == null)
		{
			visual = new GameObject("Projectile");
			visual.transform.position = from;
		}
		if (isTopLayer)
		{
			to.z = from.z;
		}
		Projectile projectile = visual.AddComponent<Projectile>();
		projectile.Launch(from, to, speed, canRotate, arc);
		return projectile;
	}

	/// <summary>
	/// Fires a volley of count projectiles spread over the target area; the callbacks added with
	/// AddProjectileCallback run once the whole volley has landed.
	/// </summary>
	public void FireProjectileCluster(int count, GameObject effectsObj, string path, string impactPath, string slot, bool canRotate, float arc)
	{
		count = Mathf.Max(1, count);
		isFiringProjectileCluster = true;
		clusterInFlight = count;
		Vector3 from = GetSlotWorldPosition(slot);
		Vector3 center = effectsObj.transform.position;
		MapScene map = ActiveMap;
		float spread = map != null ? map.tileWidth : 100f;
		for (int i = 0; i < count; i++)
		{
			// An even fan across the area, so every volley lands the same way.
			float t = count == 1 ? 0f : (i / (float)(count - 1)) * 2f - 1f;
			Vector3 to = center + new Vector3(t * spread, (i % 2 == 0 ? 1f : -1f) * spread * 0.25f * Mathf.Abs(t), 0f);
			Projectile projectile = LaunchProjectile(path, from, to, 0f, canRotate, arc);
			if (!string.IsNullOrEmpty(impactPath))
			{
				projectile.OnImpactCallback += delegate
				{
					ServiceLocator.CombatManager.PlayGlobalFx(impactPath, projectile.transform.position, true);
				};
			}
			projectile.OnImpactCallback += OnClusterProjectileLanded;
		}
	}

	protected void OnClusterProjectileLanded()
	{
		clusterInFlight--;
		if (clusterInFlight > 0)
		{
			return;
		}
		isFiringProjectileCluster = false;
		List<TimeoutHandler> callbacks = new List<TimeoutHandler>(clusterCallbacks);
		clusterCallbacks.Clear();
		foreach (TimeoutHandler callback in callbacks)
		{
			callback();
		}
	}

	public void AddProjectileCallback(TimeoutHandler callback)
	{
		if (isFiringProjectileCluster)
		{
			clusterCallbacks.Add(callback);
		}
		else if (callback != null)
		{
			callback();
		}
	}

	public void AddVisualEffect(string name, GameObject effect)
	{
		GameObject old;
		if (VisualEffects.TryGetValue(name, out old) && old != null && old != effect)
		{
			GameObject.Destroy(old);
		}
		VisualEffects[name] = effect;
	}

	/// <summary>
	/// Stop lets the effect's particles die out before it goes; otherwise it goes at once.
	/// </summary>
	public void RemoveVisualEffect(string name, bool stop)
	{
		GameObject effect;
		if (name == null || !VisualEffects.TryGetValue(name, out effect))
		{
			return;
		}
		VisualEffects.Remove(name);
		if (effect == null)
		{
			return;
		}
		if (stop)
		{
			float lifetime = 0f;
			foreach (ParticleSystem ps in effect.GetComponentsInChildren<ParticleSystem>(true))
			{
				ps.Stop();
				lifetime = Mathf.Max(lifetime, ps.startLifetime);
			}
			GameObject.Destroy(effect, lifetime);
		}
		else
		{
			GameObject.Destroy(effect);
		}
	}

	public void ClearVisualEffects()
	{
		foreach (GameObject effect in VisualEffects.Values)
		{
			if (effect != null && effect != gameObject)
			{
				GameObject.Destroy(effect);
			}
		}
		VisualEffects.Clear();
	}

	public void StopLocalSounds()
	{
		foreach (AudioSource source in gameObject.GetComponentsInChildren<AudioSource>(true))
		{
			source.Stop();
		}
	}

	#endregion

	#region AI

	public void InitAI()
	{
		aiKilled = false;
		if (AIRoutine != null)
		{
			Team.CombatAIRoutines.Remove(AIRoutine);
		}
		if (IsFixture)
		{
			DefenseBuildingAIRoutine routine = new DefenseBuildingAIRoutine();
			routine.Init(this);
			AIRoutine = routine;
		}
		else
		{
			CombatHeroAIRoutine routine = new CombatHeroAIRoutine();
			routine.Init(this, rig);
			AIRoutine = routine;
		}
		Team.CombatAIRoutines.Add(AIRoutine);
		if (!IsAlive || IsStunned || IsSleeping || isAbilityActive)
		{
			AIRoutine.Pause();
		}
	}

	/// <summary>
	/// Stops the AI for good (until InitAI): every action is switched off and the routine rests.
	/// </summary>
	public void KillAI()
	{
		aiKilled = true;
		if (AIRoutine != null)
		{
			AIRoutine.ClearActions();
			AIRoutine.Pause();
			AIRoutine.Cleanup();
		}
		EndCurrentCombatAction();
	}

	public void PauseAI()
	{
		if (AIRoutine != null)
		{
			AIRoutine.Pause();
		}
	}

	/// <summary>
	/// Lets the AI act again unless something still holds it (death, stun, sleep, an ability, a
	/// stop from KillAI).
	/// </summary>
	public void ResumeAI()
	{
		if (AIRoutine == null || aiKilled || !IsAlive || IsStunned || IsSleeping || isAbilityActive)
		{
			return;
		}
		AIRoutine.Resume();
	}

	#endregion

	#region Time controls

	public void Pause(bool pauseAnimations)
	{
		if (pauseAnimations && rig != null)
		{
			rig.PauseAnimation();
		}
	}

	/// <summary>
	/// Bullet time: everyone but the fighters causing it nearly stops.
	/// </summary>
	public void BulletTime()
	{
		if (!IsCausingBulletTime && rig != null)
		{
			rig.BulletTime();
		}
	}

	public void Resume()
	{
		if (rig != null)
		{
			rig.ResumeAnimation();
		}
	}

	/// <summary>
	/// The map dims for bullet time: the fighters causing it (and their targets) are lifted above
	/// the overlay.
	/// </summary>
	public void LightsOff()
	{
		bool lift = IsCausingBulletTime;
		if (!lift)
		{
			foreach (CombatEntryComponent entry in ServiceLocator.CombatManager.Offense.Entries.Values.Concat(ServiceLocator.CombatManager.Defense.Entries.Values))
			{
				if (entry.IsCausingBulletTime && entry.CurrentTarget == this)
				{
					lift = true;
					break;
				}
			}
		}
		if (lift && !isTopLayer)
		{
			PvpMapScene map = ActiveMap as PvpMapScene;
			if (map != null)
			{
				isTopLayer = true;
				Vector3 pos = gameObject.transform.position;
				pos.z = map.ConvertToTopLayerDepth(pos.z);
				gameObject.transform.position = pos;
			}
		}
	}

	public void LightsOn()
	{
		if (isTopLayer)
		{
			isTopLayer = false;
			ResetDepth();
		}
	}

	/// <summary>
	/// Sets the draw depth from the position: lower and further right on screen draws in front.
	/// Buildings keep the depth the map gave them.
	/// </summary>
	public void ResetDepth()
	{
		if (IsFixture)
		{
			return;
		}
		Vector3 pos = gameObject.transform.position;
		pos.z = (10000f - pos.x) / -1000f + (10000f - pos.y) / -10f;
		gameObject.transform.position = pos;
	}

	#endregion

	#region Reactions

	public void PlayIdle()
	{
		if (rig != null)
		{
			rig.PlayAnimation(RigComponent.PVP_IDLE, true);
		}
	}

	public void PlayVictory()
	{
		if (rig != null)
		{
			rig.PlayVictoryAnimation();
		}
	}

	public void PlayDeath()
	{
		if (IsFixture)
		{
			if (destroyedObject != null)
			{
				destroyedObject.SetActive(true);
				gameObject.SetActive(false);
			}
			else if (rig != null)
			{
				rig.FadeOut(0.5f);
			}
			return;
		}
		if (rig != null)
		{
			rig.PlayDeathAnimation();
		}
	}

	public void OnHit(float amount)
	{
		if (rig != null && !IsAttacking && !isAbilityActive && IsAlive)
		{
			rig.PlayHitAnimation();
		}
	}

	/// <summary>
	/// The killing blow landed (health reached 0): the fighter stops what it was doing. Its
	/// ability, once cast, still plays out.
	/// </summary>
	public void OnDeathBlow()
	{
		PauseAI();
		if (!isAbilityActive && IsAttacking)
		{
			EndCurrentCombatAction();
		}
	}

	/// <summary>
	/// The fighter has fallen. A fighter casting its ability falls when the cast ends (or when its
	/// channel starts). Counts the death, tells the mission triggers, and ends the fight when a
	/// side is beaten.
	/// </summary>
	public void OnDeath()
	{
		CombatManager manager = ServiceLocator.CombatManager;
		if (deathProcessed || (manager.round != null && manager.round.GetHealth(EntityId) > 0))
		{
			return;
		}
		if (isAbilityActive && !IsChanneling)
		{
			QueueDeath = true;
			return;
		}
		QueueDeath = false;
		deathProcessed = true;

		EndCurrentCombatAction();
		isAbilityActive = false;
		HasPendingAbility = false;
		IsAbilityUseQueued = false;
		ClearStatusEffects();
		ClearVisualEffects();
		PauseAI();
		CurrentTarget = null;

		if (IsCausingBulletTime)
		{
			manager.EndBulletTime(this);
		}
		if (manager.CurrentManualTarget == this)
		{
			manager.ClearManualTarget();
		}
		OpponentTeam.RemovePriorityTarget(this);
		Team.RemovePriorityTarget(this);

		PlayDeath();
		if (HealthBar != null)
		{
			HealthBar.Hide();
		}
		CombatAbilityButton button = AbilityButton;
		if (button != null)
		{
			button.Deactivate();
		}

		if (IsHero)
		{
			manager.IncrementCounter(Team.IsOffense ? CombatManager.COUNTER_OFFENSE_HEROES_DEAD : CombatManager.COUNTER_DEFENSE_HEROES_DEAD);
		}
		manager.HandleCombatTrigger(this, TRIGGER_DEATH);

		if (!Team.IsOffense)
		{
			if (IsHero && Team.ActiveHeroes.Count == 0 && !s_DefenseHeroesDestroyed)
			{
				s_DefenseHeroesDestroyed = true;
				manager.OnDefenseHeroesDestroyed();
			}
			else if (!IsHero && Team.ActiveUnits.Count == 0 && !s_DefenseUnitsDestroyed)
			{
				s_DefenseUnitsDestroyed = true;
				manager.OnDefenseUnitsDestroyed();
			}
		}

		// The fight ends once the death has played.
		manager.SetTimeout(1f, delegate
		{
			if (manager.isActive && manager.CombatEndConditions)
			{
				manager.OnCombatEnd();
			}
		});
	}

	public void OnRevive()
	{
		deathProcessed = false;
		QueueDeath = false;
		IsReviving = true;
		if (IsFixture && destroyedObject != null)
		{
			destroyedObject.SetActive(false);
			gameObject.SetActive(true);
		}
		else if (rig != null)
		{
			rig.PlayReviveAnimation();
		}
		if (HealthBar != null)
		{
			HealthBar.Show();
		}
		CombatAbilityButton button = AbilityButton;
		if (button != null)
		{
			button.Activate();
			button.SyncImmediate();
		}
		ServiceLocator.CombatManager.HandleCombatTrigger(this, TRIGGER_REVIVE);
		ServiceLocator.CombatManager.SetTimeout(1f, delegate
		{
			IsReviving = false;
			ResumeAI();
		});
	}

	#endregion
}
