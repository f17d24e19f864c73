/*
 * Tracks one status-effect type on one combat entry as a list of logs: AddLog applies each log's
 * gameplay side effect by its resolution key, Update advances timers, fires ticks and drops
 * finished logs, and RemoveLog undoes the side effect and then runs the log's completion sequence.
 * The effect counts as active while any log remains.
 */
using System.Collections.Generic;
using UnityEngine;
public class StatusEffect
{
    public string Type;
    public CombatEntryComponent Entry;
    public List<StatusEffectLog> Logs;

    public StatusEffect(string type, CombatEntryComponent entry)
    {
        Type = type;
        Entry = entry;
        Logs = new List<StatusEffectLog>();
    }


    public bool IsActive
    {
        get { return Logs.Count > 0; }
    }

    public void Destroy()
    {
        // Goes through RemoveLog rather than clearing the list, so every buff, pause and priority
        // change is undone; it reads Logs[0] because each call shrinks the list.
        while (Logs.Count > 0)
        {
            RemoveLog(Logs[0]);
        }
    }

    public void Update(float deltaTime)
    {
        // Runs backward so RemoveLog can take out the current log without skipping the next one.
        for (int i = Logs.Count - 1; i >= 0; i--)
        {
            StatusEffectLog log = Logs[i];
            log.OnUpdate(deltaTime);

            // A log can tick and then complete in the same update, in which case the tick sequence
            // runs before the removal.
            if (log.Timer.IsTick)
            {
                log.OnTick();
            }

            if (log.Timer.IsComplete)
            {
                RemoveLog(log);
            }
        }
    }

    public CombatEntryComponent Caster
    {
        get
        {
            // Returns the last non-null caster in list order, or null if no log has one.
            CombatEntryComponent caster = null;
            if (Logs != null)
            {
                foreach (StatusEffectLog log in Logs)
                {
                    if (log.Caster != null)
                    {
                        caster = log.Caster;
                    }
                }
            }

            return caster;
        }
    }

    public void AddLog(StatusEffectLog log)
    {
        Logs.Add(log);

        string type = log.Resolution.Key;
        // Stun and Sleep pause the AI and cancel the current action; RemoveLog resumes the AI but
        // does not restart the action.
        if (type == "Stun" || type == "Sleep")
        {
            Entry.PauseAI();
            Entry.EndCurrentCombatAction();
        }
        else if (type == "Silence")
        {
            // Silence cancels only an interruptible action whose attribute is Magic, and it has no
            // undo step in RemoveLog.
            if (Entry.CanBeInterrupted && Entry.CurrentCombatAction != null && Entry.CurrentCombatAction.CombatAttribute == "Magic")
            {
                Entry.EndCurrentCombatAction();
            }
        }
        else if (type == "FlatBuff")
        {
            // Flat and percent buffs add into a running total per attribute, so logs of +5 and +3
            // give 8, and removing the +5 log leaves 3.
            Entry.FlatStatsBuffs[log.Resolution.TargetAttribute] += log.Value;
            Entry.RefreshStats();
        }
        else if (type == "PercentBuff")
        {
            Entry.PercentStatsBuffs[log.Resolution.TargetAttribute] += log.Value;
            Entry.RefreshStats();
        }
        else if (type == "OverrideBuff")
        {
            // An override assigns rather than adds, so the latest override log sets the value, and
            // RemoveLog deletes the attribute's entry.
            Entry.OverrideStatBuffs[log.Resolution.TargetAttribute] = log.Value;
            Entry.RefreshStats();
        }
        else if (type == "Channel")
        {
            // An entry already queued to die runs its death here instead of starting the channel
            // effect; the HUD effect plays only if the entity has an active ability entry.
            if (Entry.QueueDeath)
            {
                Entry.OnDeath();
            }
            else
            {
                if (ServiceLocator.CombatManager.CombatHUD.ActiveAbilities.ContainsKey(Entry.EntityId))
                {
                    ServiceLocator.CombatManager.CombatHUD.ActiveAbilities[Entry.EntityId].PlayChannelEffect();
                }
            }
        }
        else if (type == "Taunt")
        {
            // Taunt makes this entry a priority target for the opposing team until the log is
            // removed.
            Entry.OpponentTeam.AddPriorityTarget(Entry);
        }
        else if (type == "Influence")
        {
            // For the offense team, influence hands targeting to the player; otherwise the AI's
            // current target becomes a team priority target, which InfluenceStatusEffectLog keeps
            // current.
            if (Entry.Team.IsOffense)
            {
                ServiceLocator.CombatManager.StartManualTargeting();
            }
            else if (Entry.CurrentTarget != null)
            {
                Entry.Team.AddPriorityTarget(Entry.CurrentTarget);
                Entry.CurrentTarget.OnManualTargetAdd();
            }
        }
        else if (type == "Confusion")
        {
            // Confusion forces a target refresh, clears hate and cancels the current action;
            // removal repeats the refresh and hate reset but cancels nothing.
            Entry.QueueTargetRefresh = true;
            Entry.ResetHate();
            Entry.EndCurrentCombatAction();
        }

    }

    /// <summary>
    /// Mirrors AddLog for each type, then runs the log's completion sequence last, after the side
    /// effect has been undone.
    /// </summary>
    public void RemoveLog(StatusEffectLog log)
    {
        Logs.Remove(log);

        string type = log.Resolution.Key;
        if (type == "Stun" || type == "Sleep")
        {
            Entry.ResumeAI();
        }
        else if (type == "FlatBuff")
        {
            Entry.FlatStatsBuffs[log.Resolution.TargetAttribute] -= log.Value;
            Entry.RefreshStats();
        }
        else if (type == "PercentBuff")
        {
            Entry.PercentStatsBuffs[log.Resolution.TargetAttribute] -= log.Value;
            Entry.RefreshStats();
        }
        else if (type == "OverrideBuff")
        {
            Entry.OverrideStatBuffs.Remove(log.Resolution.TargetAttribute);
            Entry.RefreshStats();
        }
        else if (type == "Channel")
        {
            if (ServiceLocator.CombatManager.CombatHUD.ActiveAbilities.ContainsKey(Entry.EntityId))
            {
                ServiceLocator.CombatManager.CombatHUD.ActiveAbilities[Entry.EntityId].StopChannelEffect();
            }
        }
        else if (type == "Taunt")
        {
            Entry.OpponentTeam.RemovePriorityTarget(Entry);
        }
        else if (type == "Influence")
        {
            if (Entry.Team.IsOffense)
            {
                ServiceLocator.CombatManager.EndManualTargeting();
            }
            else if (Entry.CurrentTarget != null)
            {
                Entry.Team.RemovePriorityTarget(Entry.CurrentTarget);
                Entry.CurrentTarget.OnManualTargetRemove();
            }
        }
        else if (type == "Confusion")
        {
            Entry.QueueTargetRefresh = true;
            Entry.ResetHate();
        }

        log.OnComplete();
    }

    /// <summary>
    /// Only non-ability actions are forwarded, and only to logs whose resolution targets the same
    /// attribute as the damaging action.
    /// </summary>
    public void OnDamage(CombatActionComponent actionComp, CombatEventAction action, CombatEntryComponent target)
    {
        if (!actionComp.IsAbility)
        {
            foreach (StatusEffectLog log in Logs)
            {
                if (log.Resolution.TargetAttribute == action.TargetAttribute)
                {
                    log.OnDamage(target);
                }
            }
        }
    }

    public void OnBlock()
    {
        foreach (StatusEffectLog log in Logs)
        {
            log.OnBlock();
        }
    }

    /// <summary>
    /// Buff kinds are keyed by their target attribute, so a FlatBuff on Attack returns Attack;
    /// every other action returns its key unchanged.
    /// </summary>
    public static string GetTypeFromAction(CombatEventAction resolveAction)
    {
        string type = resolveAction.Key;

        if (resolveAction.Key == "FlatBuff" || resolveAction.Key == "PercentBuff" || resolveAction.Key == "OverrideBuff")
        {
            type = resolveAction.TargetAttribute;
        }

        return type;
    }
}
