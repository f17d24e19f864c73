/*
 * Runs a combatant's attacks on Entry.CurrentTarget. Each time BaseAIAction.Update fires it,
 * GetActionForCurrentTarget picks a combat action that can hit the target from the traits for
 * Entry.CurrentPriority, and Entry.RunCombatAction starts that action. Results go out through
 * three events. The owning routine uses them to restore movement, pause this action or drop the
 * target. Init marks the action Stateful, so ClearActions pauses it instead of disabling it, and
 * the routines call Resume once the target can be reached.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackTargetAIAction : BaseAIAction
{
    public CombatEntryComponent Entry;
    public RigComponent Rig;
    public float AttackSpeed;
    /// <summary>
    /// Firing interval in AI frames, at 60 per second, recomputed by RandomizeFrequency; the
    /// starting 150 is 2.5 s.
    /// </summary>
    public int Frequency = 150;
    public int BaseFrequency = 150;

    protected CombatAIComponent aiConfig;

    public override int FrameFrequency
    {
        get {
            return Frequency;
        }
    }

    public delegate void AttackStartHandler();
    public event AttackStartHandler OnAttackStart = delegate{};
    public delegate void AttackEndHandler();
    public event AttackEndHandler OnAttackEnd = delegate{};
    public delegate void AttackOutOfRangeHandler();
    public event AttackOutOfRangeHandler OnAttackOutOfRange = delegate{};

    public void Init(CombatEntryComponent entry, RigComponent rig)
    {
        base.Init();

        this.Entry = entry;
        this.Rig = rig;
        this.Stateful = true;

        GameObject template = Entry.EntityTemplate;
        aiConfig = template.GetComponent<CombatAIComponent>();
        if (aiConfig == null)
        {   
            template = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_hero_fighter_female", false);
            aiConfig = template.GetComponent<CombatAIComponent>();
        }

        UpdateStats();
        lastFrame = 0f;
        RandomizeFrequency();
        // With lastFrame at 0, a positive Frequency always exceeds Frequency / 60, so the first
        // unpaused tick fires at once.
        currFrame = Frequency;
    }

    /// <summary>
    /// lastFrameFired only moves when OnUpdate actually ran. Example: with a 150-frame interval, an
    /// attack at 10 s and Resume at 11 s, the next attack waits until currFrame passes 12.5 s.
    /// </summary>
    public override void Resume()
    {
        // reset AI action framestamp on resume after a state change
        // this prevents immediate attacks when moving into attack position.
        lastFrame = lastFrameFired;
        base.Resume();
    }

    protected void RandomizeFrequency()
    {
        // AttackSpeed multiplies the interval, so larger values attack less often, and each term
        // is truncated separately. Example: BaseFrequency 150 and AttackSpeed 1.2 give 180 plus up
        // to about 36, roughly 3.0 to 3.6 s.
        Frequency = (int)(BaseFrequency * AttackSpeed) + (int)(BaseFrequency * AttackSpeed * Util.CombatRandom.NextFloat(0f, 0.2f));
    }

    protected void UpdateStats()
    {
        Dictionary<string, float> baseStats = Entry.GetStats();
        AttackSpeed = baseStats["AttackSpeed"];
    }

    public override void OnUpdate(float delta)
    {
        // Rewind restores the previous lastFrame, so a busy or targetless tick is retried on the
        // next Update instead of after a full interval.
        if (Entry.IsAttacking || Entry.CurrentTarget == null)
        {
            Rewind();
            return;
        }

        UpdateStats();

        if (Entry.CurrentTarget.IsAlive)
        {
            if (!GetActionForCurrentTarget())
            {
                Rewind();
                OnAttackOutOfRange();
            }
            else
            {
                if (Rig != null)
                {
                    // Playback speed is inverse to AttackSpeed: 1.5 gives 0.5 and 0.75 gives 1.
                    Rig.SetAnimationSpeed(0.75f / AttackSpeed);
                }
                Entry.RunCombatAction(HandleAttackAnimationEnd);
                if (Rig != null)
                {
                    Rig.PlayAnimation("PvpIdle", true, false, false, false);
                }
                RandomizeFrequency();
                OnAttackStart();
            }
        }
        else
        {
            Rewind();
            // HandleAttackEnd sets lastFrame to currFrame after the Rewind, so a dead target
            // restarts the full interval.
            HandleAttackEnd();
        }
    }

    public void HandleAttackEnd()
    {
        lastFrame = currFrame;
        if (Rig != null)
        {
            Rig.SetAnimationSpeed(1f);
        }
        OnAttackEnd();
    }

    /// <summary>
    /// Callback passed to RunCombatAction. While the target lives and the chosen action can still
    /// run, it returns quietly so the next interval attacks again. Otherwise it raises OnAttackEnd,
    /// which the routines use to clear the target. Unlike HandleAttackEnd, it leaves animation
    /// speed and lastFrame alone.
    /// </summary>
    public void HandleAttackAnimationEnd()
    {
        if (Entry.CurrentTarget != null && Entry.CurrentTarget.IsAlive && Entry.CanRunAction(Entry.CurrentCombatAction))
        {
            return;
        }
        OnAttackEnd();
    }

    /// <summary>
    /// Tries traits in random order, each at most once, and each trait's actions in sorted order.
    /// The first action that is allowed against the target and has an event action passing
    /// CheckImpactTargets is stored on Entry with its trait. Returns false when no trait yields
    /// one, or when the list is empty.
    /// </summary>
    public bool GetActionForCurrentTarget()
    {
        List<TraitComponent> combatTraits = aiConfig.GetTraitsByCombatType(Entry.CurrentPriority);
        while (combatTraits.Count > 0)
        {
            int index = Util.CombatRandom.Next(0, combatTraits.Count);
            TraitComponent trait = combatTraits[index];
            List<CombatActionComponent> sortedActions = trait.GetSortedCombatActions();

            foreach (CombatActionComponent combatAction in sortedActions)
            {
                if (Entry.CanAttackTargetWithAction(combatAction, Entry.CurrentTarget))
                {
                    foreach (CombatEvent combatEvent in combatAction.CombatEvents)
                    {
                        foreach (CombatEventAction eventAction in combatEvent.Actions)
                        {
                            if (CheckImpactTargets(eventAction))
                            {
                                Entry.CurrentCombatAction = combatAction;
                                Entry.CurrentTrait = trait;
                                return true; // success
                            }
                        }
                    }
                }
            }

            combatTraits.Remove(trait);
        }

        return false;
    }

    /// <summary>
    /// Counts only event actions that have targeting, are not splash and have the current target as
    /// an impact target.
    /// </summary>
    public bool CheckImpactTargets(CombatEventAction eventAction)
    {
        if (eventAction.HasTargeting() && !eventAction.Splash
            && Entry.IsImpactTargetForAction(eventAction, Entry.CurrentTarget))
        {
            return true;
        }
        return false;
    }
}
