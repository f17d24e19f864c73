/*
 * One application of a status effect: it holds the caster, target, trait, action config and
 * resolution, times itself with a TickTimer, and runs named combat sequences from the action
 * config on block, damage, tick and completion. Create chooses the subclass and must fill every
 * field before Setup runs.
 */
using UnityEngine;

public class StatusEffectLog
{
    public TickTimer Timer;

    public CombatEntryComponent Caster = null; // Only used for channeling
    public CombatEntryComponent Target;
    public TraitComponent Trait;
    public CombatActionComponent ActionConfig;
    public CombatEventAction Resolution;

    public virtual void Setup()
    {
        Timer = new TickTimer();
        // A positive fixed duration wins; otherwise it scales with the caster's trait, so a trait
        // value of 4 with DurationScale 0.5 gives 2.
        Timer.Duration = Resolution.Duration > 0 ? Resolution.Duration : (Caster.GetTraitValue(Trait) * Resolution.DurationScale);
        Timer.Ticks = Resolution.Ticks;
        Timer.Start(false);
    }

    public float Value
    {
        // A nonzero fixed value wins; otherwise trait times Scale, so trait 10 with Scale 0.2
        // gives 2; it is recomputed on every read.
        get { return Resolution.Value != 0 ? Resolution.Value : Caster.GetTraitValue(Trait) * Resolution.Scale; }
    }

    public void OnBlock()
    {
        // On block, the target acts as both sides of the sequence.
        RunSequence(Resolution.OnBlock, Target, Target);
    }

    public void OnDamage(CombatEntryComponent target)
    {
        RunSequence(Resolution.OnDamage, Target, target);
    }

    public void OnTick()
    {
        RunSequence(Resolution.OnTick, Caster, Target);
        // The next tick is scheduled only after the tick sequence has run.
        Timer.UpdateNextTick();
    }

    public virtual void OnUpdate(float deltaTime)
    {
        Timer.UpdateTime(deltaTime);
    }

    public void OnComplete()
    {
        RunSequence(Resolution.OnComplete, Caster, Target);
    }

    /// <summary>
    /// An unknown or empty sequence name just finds nothing and is skipped; the sender is always
    /// the target's entity id, whichever entries are passed in.
    /// </summary>
    public void RunSequence(string seq, CombatEntryComponent selfEntry, CombatEntryComponent actionEntry)
    {
        CombatEvent spawnSequence = ActionConfig.GetCombatEventByName(seq);
        if (spawnSequence != null)
        {
            CombatSequenceParams spawnParams = new CombatSequenceParams();
            spawnParams.Sender = Target.EntityId;
            spawnParams.Trait = Trait;
            spawnSequence.RunSequence(ActionConfig, selfEntry, actionEntry, spawnParams);
        }
    }

    public static StatusEffectLog Create(string type, CombatEntryComponent caster, CombatEntryComponent target, TraitComponent trait, CombatActionComponent actionConfig, CombatEventAction res)
    {
        StatusEffectLog log;
        // Channel and Influence get subclasses with per-update behavior; every other type uses the
        // base log.
        if (type == "Channel")
        {
            log = new ChannelStatusEffectLog();
        }
        else if (type == "Influence")
        {
            log = new InfluenceStatusEffectLog();
        }
        else
        {
            log = new StatusEffectLog();
        }

        log.Caster = caster;
        log.Target = target;
        log.Trait = trait;
        log.ActionConfig = actionConfig;
        log.Resolution = res;
        // Setup reads Resolution, Caster and Trait, so it has to come after all the assignments
        // above.
        log.Setup();

        return log;
    }
}
