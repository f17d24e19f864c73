/*
 * Defines a combat action's configuration and how its scripted events run. InitializeComponent
 * parses target requirements, a TargetingInfo and named CombatEvents, each holding an ordered list
 * of CombatEventAction entries. A caller looks up an event by key and calls RunSequence, which
 * fills in missing sequence parameters, rolls the proc once, resolves targets per action and runs
 * each action on each target. HasTargets and GetDuration let callers check an event beforehand.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class CombatActionComponent : BaseComponent
{
    #region constants
    /// <summary>
    /// These strings are compared against values loaded from data. PROC_TYPE_ALL and
    /// TARGETING_PATTERN_ALL share the value All, and COMBAT_RESOLVE_REMOVE_STATUS_EFFECT and
    /// ACTION_REMOVE_STATUS_EFFECT share RemoveStatusEffect.
    /// </summary>
    public const string TARGETING_ORIGIN_SELF = "Self";
    public const string TARGETING_ORIGIN_TARGET = "Target";
    public const string TARGETING_ORIGIN_PROJECTILE = "Projectile";
    public const string TARGETING_PATTERN_RECTANGLE = "Rectangle";
    public const string TARGETING_PATTERN_ALL = "All";
    public const string TARGETING_TEAM_FRIENDLY = "Friendly";
    public const string TARGETING_TEAM_OPPONENT = "Opponent";

    public const string COMBAT_RESOLVE_EFFECT_DAMAGE = "Damage";
    public const string COMBAT_RESOLVE_EFFECT_TRAIT_DAMAGE = "TraitDamage";
    public const string COMBAT_RESOLVE_EFFECT_HEAL = "Heal";
    public const string COMBAT_RESOLVE_EFFECT_REVIVE = "Revive";
    public const string COMBAT_RESOLVE_EFFECT_ADD_ENERGY = "AddEnergy";
    public const string COMBAT_RESOLVE_EFFECT_ADD_WARD = "AddWard";
    public const string COMBAT_RESOLVE_ADD_STATUS_EFFECT = "AddStatusEffect";
    public const string COMBAT_RESOLVE_REMOVE_STATUS_EFFECT = "RemoveStatusEffect";
    public const string COMBAT_RESOLVE_CLEAR_NEGATIVE_STATUS_EFFECT = "ClearNegativeStatusEffect";
    public const string COMBAT_RESOLVE_EFFECT_KILL = "Kill";
    public const string COMBAT_RESOLVE_EFFECT_LIFE_SWAP = "LifeSwap";

	public const string STATUS_EFFECT_STUN = "Stun";
    public const string STATUS_EFFECT_SLEEP = "Sleep";
    public const string STATUS_EFFECT_INVINCIBILITY = "Invincibility";
    public const string STATUS_EFFECT_FLAT_BUFF = "FlatBuff";
    public const string STATUS_EFFECT_PERCENT_BUFF = "PercentBuff";
    public const string STATUS_EFFECT_OVERRIDE_BUFF = "OverrideBuff";
    public const string STATUS_EFFECT_CHANNEL = "Channel";
    public const string STATUS_EFFECT_SILENCE = "Silence";
    public const string STATUS_EFFECT_MAGIC_IMMUNITY = "MagicImmunity";
    public const string STATUS_EFFECT_PHYSICAL_IMMUNITY = "PhysicalImmunity";
    public const string STATUS_EFFECT_TAUNT = "Taunt";
    public const string STATUS_EFFECT_CONFUSION = "Confusion";
    public const string STATUS_EFFECT_PREVENT_ABILITY = "PreventAbility";
    public const string STATUS_EFFECT_PREVENT_ENERGY_REGEN = "PreventEnergyRegen";
    public const string STATUS_EFFECT_INFLUENCE = "Influence";

    public const string COMBAT_EVENT_ON_START = "OnStart";
	public const string COMBAT_EVENT_ON_END = "OnEnd";
	public const string COMBAT_EVENT_ON_IMPACT = "OnImpact";
	public const string COMBAT_EVENT_ON_SUCCESS = "OnSuccess";
	public const string COMBAT_EVENT_ON_FAIL = "OnFail";
    public const string COMBAT_EVENT_ON_COMPLETE = "OnComplete";

	public const string PROC_TYPE_ALL = "All";
	public const string PROC_TYPE_NORMAL = "Normal";
	public const string PROC_TYPE_CRITICAL = "Critical";

	public const string ACTION_CHAIN = "Chain";
	public const string ACTION_FADE_OUT = "FadeOut";
	public const string ACTION_FADE_IN = "FadeIn";
	public const string ACTION_PULSE_COLOR = "PulseColor";
	public const string ACTION_PLAY_DEFAULT_ANIMATION = "PlayDefaultAnimation";
	public const string ACTION_PLAY_LOCAL_FX = "PlayLocalFX";
	public const string ACTION_PLAY_LOCAL_SOUND = "PlayLocalSound";
	public const string ACTION_STOP_LOCAL_SOUND = "StopLocalSound";
    public const string ACTION_PLAY_GLOBAL_FX = "PlayGlobalFX";
    public const string ACTION_PLAY_ANIMATION = "PlayAnimation";
    public const string ACTION_PLAY_ANIMATION_SEQUENCE = "PlayAnimationSequence";
	public const string ACTION_PLAY_TWEENS = "PlayTweens";
	public const string ACTION_PLAY_PARTICLES = "PlayParticles";
    public const string ACTION_ROTATE = "Rotate";
    public const string ACTION_SHAKE_CAMERA = "ShakeCamera";
    public const string ACTION_FIRE_PROJECTILE = "FireProjectile";
    public const string ACTION_FIRE_PROJECTILE_CLUSTER = "FireProjectileCluster";
    public const string ACTION_COMBAT_RESOLUTION = "CombatResolution";
    public const string ACTION_CHECK_REQUIREMENTS = "CheckRequirements";
    public const string ACTION_STOP_FX = "StopFX";
    public const string ACTION_DESTROY_FX = "DestroyFX";
    public const string ACTION_SET_COLOR = "SetColor";
    public const string ACTION_REMOVE_STATUS_EFFECT = "RemoveStatusEffect";
    public const string ACTION_START_BULLET_TIME = "StartBulletTime";
    public const string ACTION_END_BULLET_TIME = "EndBulletTime";
    public const string ACTION_MOVE = "Move";
    public const string ACTION_SET_ANIMATION_SPEED = "SetAnimationSpeed";
    public const string ACTION_END_ACTION = "EndAction";

	public const string COMBAT_ATTRIBUTE_PHYSICAL = "Physical";
	public const string COMBAT_ATTRIBUTE_MAGIC = "Magic";

	public const string SORT_ASCENDING = "Ascending";
	public const string SORT_DESCENDING = "Descending";
	public const string SORT_RANDOM = "Random";

	public const string SORT_ROW = "Row";
	public const string SORT_ETID = "ETID";
	#endregion

	public string CombatAttribute;
    /// <summary>
    /// RunSequence draws the debug area display only for ability actions.
    /// </summary>
    public bool IsAbility;
    /// <summary>
    /// InitializeComponent always assigns new, possibly empty, objects to Targeting,
    /// TargetRequirements and CombatEvents, so callers need not null-check them afterwards.
    /// </summary>
    public TargetingInfo Targeting;
    public int Priority;
	public RequirementCollection TargetRequirements;
	public List<CombatEvent> CombatEvents;

    public CombatActionComponent() { }

	/// <summary>
	/// These fields are built before the base initializer is called. Each CombatEvents entry maps
	/// an event name, such as OnStart, to a list of action dictionaries, and that name becomes the
	/// event's Key.
	/// </summary>
	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData) {
		TargetRequirements = new RequirementCollection();
		if (componentData.ContainsKey("TargetRequirements")) {
			TargetRequirements.Initialize(componentData["TargetRequirements"] as Dictionary<string, object>);
		}

		Targeting = new TargetingInfo();
		if (componentData.ContainsKey("Targeting")) {
			Targeting.Initialize(componentData["Targeting"] as Dictionary<string, object>);
		}

		CombatEvents = new List<CombatEvent>();
		if (componentData.ContainsKey("CombatEvents")) {
			Dictionary<string, object> events = componentData["CombatEvents"] as Dictionary<string, object>;
			foreach(KeyValuePair<string, object> item in events) {
				CombatEvent evt = new CombatEvent();
				evt.Initialize(item.Value as List<object>);
				evt.Key = item.Key;
				CombatEvents.Add(evt);
			}
		}
		    	
    	base.InitializeComponent(entityName, componentData);
	}

	/// <summary>
	/// Performs a linear search by Key and returns null for a null name or when nothing matches.
	/// Keys come from dictionary keys, so at most one event matches.
	/// </summary>
	public CombatEvent GetCombatEventByName(string name) {
		if (name != null) {
			foreach(CombatEvent evt in CombatEvents) {
				if (evt.Key == name) {
					return evt;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// True only when some action in some event has an Effect of AddStatusEffect and a Key of
	/// Channel.
	/// </summary>
	public bool HasChanneling() {
		foreach(CombatEvent evt in CombatEvents) {
			foreach(CombatEventAction action in evt.Actions) {
				if (action.Effect == COMBAT_RESOLVE_ADD_STATUS_EFFECT && action.Key == STATUS_EFFECT_CHANNEL) {
					return true;
				}
			}
		}
		return false;
	}
}

[Serializable]
public class TargetingInfo {
    public bool Override;
    public string Team;
    public int AwarenessMin;
    public int AwarenessMax;
    public int RangeMin;
    public int RangeMax;
    public List<int> RowOrder;
	public string SortBy;
	public string SortDir;
    public List<string> IncludeTags;
    public List<string> ExcludeTags;

    public TargetingInfo() { }

	/// <summary>
	/// Team and the four awareness and range values are read with the indexer, so they must be
	/// present or a KeyNotFoundException is thrown. Override defaults to false, SortBy to an empty
	/// string and SortDir to Ascending. Convert.ToInt32 rounds to even, so a parsed 2.5 becomes 2.
	/// </summary>
	public void Initialize(Dictionary<string, object> data) {
        Override = data.SafeGetBool("Override", false);
		Team = data["Team"].ToString();
		AwarenessMin = System.Convert.ToInt32(data["AwarenessMin"]);
		AwarenessMax = System.Convert.ToInt32(data["AwarenessMax"]);
		RangeMin = System.Convert.ToInt32(data["RangeMin"]);
		RangeMax = System.Convert.ToInt32(data["RangeMax"]);
		SortBy = data.SafeGetString("SortBy", string.Empty);
		SortDir = data.SafeGetString("SortDir", CombatActionComponent.SORT_ASCENDING);
		
		// RowOrder and both tag lists are always created, so a missing key gives an empty list
		// rather than null.
		RowOrder = new List<int>();
        if (data.ContainsKey("RowOrder")) {
            List<object> rows = data["RowOrder"] as List<object>;
            foreach(object row in rows) {
                RowOrder.Add(System.Convert.ToInt32(row));
            }
        }

        IncludeTags = new List<string>();
        if (data.ContainsKey("IncludeTags")) {
            List<object> tags = data["IncludeTags"] as List<object>;
            foreach (object tag in tags) {
                IncludeTags.Add(tag.ToString());
            }
        }

        ExcludeTags = new List<string>();
        if (data.ContainsKey("ExcludeTags")) {
            List<object> tags = data["ExcludeTags"] as List<object>;
            foreach (object tag in tags) {
                ExcludeTags.Add(tag.ToString());
            }
        }
    }
}

[Serializable]
public class CombatEvent {
	public string Key;
	public List<CombatEventAction> Actions;

	public CombatEvent() { }

	/// <summary>
	/// Replaces any earlier actions. The data's list order is kept, and RunSequence runs the
	/// actions in that order.
	/// </summary>
	public void Initialize(List<object> data) {
		Actions = new List<CombatEventAction>();
		foreach(object item in data) {
            CombatEventAction action = new CombatEventAction();
            action.Initialize(item as Dictionary<string, object>);
            Actions.Add(action);
        }
	}
	
	// Runs the combat sequence.
	public void RunSequence(CombatActionComponent actionComp, CombatEntryComponent selfEntry, CombatEntryComponent actionEntry = null, CombatSequenceParams combatParams = null) {
		// Nothing runs unless PvP combat is running and the combat manager is active.
		if (!ServiceLocator.PvpManager.IsCombatRunning || !ServiceLocator.CombatManager.isActive) {
			return;
		}

        // Missing fields are filled on the passed object itself, so the caller's params object
        // comes back with Sender, Trait and Proc set.
        if (combatParams == null) {
            combatParams = new CombatSequenceParams();
        }

        if (combatParams.Sender == null) {
            combatParams.Sender = selfEntry.EntityId;
        }

        if (combatParams.Trait == null) {
            combatParams.Trait = selfEntry.CurrentTrait;
        }

        // The proc is rolled once per sequence, so every action in the sequence sees the same
        // result. Example: CriticalStrike 25, CRITICALCHANCEMod 100 and CRITICALCHANCEFactor 0.5
        // give sqrt(0.25) * 0.5 = 0.25, so a draw of 0.25 or less makes the sequence Critical.
        if (combatParams.Proc == null) {
            combatParams.Proc = CombatActionComponent.PROC_TYPE_NORMAL;

            Dictionary<string, float> stats = selfEntry.GetStats();
            MasterTuningComponent tuningComp = MasterTuningComponent.Instance;
            float chance = (float)Math.Sqrt(stats["CriticalStrike"] / (float)tuningComp.CRITICALCHANCEMod) * (float)tuningComp.CRITICALCHANCEFactor;
            float rand = Util.CombatRandom.NextFloat(0, 1, null);
            if (rand <= chance) {
                combatParams.Proc = CombatActionComponent.PROC_TYPE_CRITICAL;
            }
        }

		foreach(CombatEventAction action in Actions) {
            List<CombatEntryComponent> targetList = new List<CombatEntryComponent>();
            // Actions with their own targeting use their impact targets. Target-origin actions
            // without targeting fall back to actionEntry and then to the current target. All other
            // actions run on selfEntry alone.
            if (action.ResolveOn == CombatActionComponent.TARGETING_ORIGIN_TARGET || action.HasTargeting()) {
                if (action.HasTargeting()) {
	                targetList = selfEntry.GetImpactTargetsForAction(action);
                    if (ServiceLocator.CombatManager.ShowGrid && actionComp.IsAbility && selfEntry.Team.IsOffense) {
                        selfEntry.ShowDebugAOE(action);
                    }
	            } else if (actionEntry != null) {
	            	targetList.Add(actionEntry);
	            } else if (selfEntry.CurrentTarget != null) {
	            	// Backup in case there is no actionEntry, just use currentTarget.
	            	targetList.Add(selfEntry.CurrentTarget);
	            }
            } else {
            	targetList.Add(selfEntry);
            }

            // Each target gets its own RunAction call, and every call shares one params object and
            // therefore one proc.
            foreach(CombatEntryComponent target in targetList) {
                action.RunAction(actionComp, selfEntry, target, combatParams, false);
            }
        }
	}

    /// <summary>
    /// Unlike RunSequence, this checks only whether PvP combat is running, not
    /// CombatManager.isActive, and it also requires selfEntry to be alive.
    /// </summary>
    public bool HasTargets(CombatActionComponent actionComp, CombatEntryComponent selfEntry) {
        if (!ServiceLocator.PvpManager.IsCombatRunning || !selfEntry.IsAlive) {
            return false;
        }

        foreach (CombatEventAction action in Actions) {
            if (action.HasTargeting()) {
                // An action counts when it has impact targets now, or when it targets opponents
                // and the whole action has valid targets. Actions without targeting never make
                // this true.
                if (selfEntry.GetImpactTargetsForAction(action).Count > 0 ||
                   (action.Team == CombatActionComponent.TARGETING_TEAM_OPPONENT &&
                    selfEntry.GetValidTargetsForAction(actionComp).Count > 0)) {
                    return true;
                }
            }
        }
        return false;
    }

	/// <summary>
	/// Returns the longest Duration among actions whose Proc matches, is All or is empty, and 0
	/// when none qualify. Example: durations of 2 for Critical, 1.5 for All and 1 for an empty proc
	/// give 1.5 for Normal and 2 for Critical.
	/// </summary>
	public double GetDuration(string proc) {
		double duration = 0;
		foreach(CombatEventAction action in Actions) {
			if (action.Proc == proc || action.Proc == CombatActionComponent.PROC_TYPE_ALL || String.IsNullOrEmpty(action.Proc)) {
				if (action.Duration > duration) {
					duration = action.Duration;
				}
			}
		}
		return duration;
	}
}
