/*
 * Drains the target's meter as a channel runs: each update sets it to ENERGYMax times the
 * unfinished fraction, so 100 at 30% complete gives 70, and fractions are truncated by the int
 * cast.
 */
using UnityEngine;

public class ChannelStatusEffectLog : StatusEffectLog
{
    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);

        // Conver to int so Meter doesn't tween
        double val = MasterTuningComponent.Instance.ENERGYMax - Timer.PercentComplete * MasterTuningComponent.Instance.ENERGYMax;

        ServiceLocator.CombatManager.round.SetMeter(Target.EntityId, (int)val);
    }
}
