/*
 * Keeps an AI-controlled unit under an influence effect locked onto one priority target,
 * re-picking only when it has no current target or that target has died.
 */
using UnityEngine;
using System.Collections.Generic;

public class InfluenceStatusEffectLog : StatusEffectLog
{
    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);

        // Always check for a new target but don't pick until they die (only for AI)
        if (!Target.Team.IsOffense && Target.CurrentCombatAction != null)
        {
            if (Target.CurrentTarget == null || !Target.CurrentTarget.IsAlive)
            {
                // The first valid target in the returned list is taken; if the list is empty, the
                // dead or missing target stays as it is until a later update finds one.
                List<CombatEntryComponent> targets = Target.GetValidTargetsForAction(Target.CurrentCombatAction);
                if (targets.Count > 0)
                {
                    // The old target's priority entry and manual-target marker are cleared before
                    // the new one is tagged, so only one target carries them at a time.
                    if (Target.CurrentTarget != null)
                    {
                        Target.Team.RemovePriorityTarget(Target.CurrentTarget);
                        Target.CurrentTarget.OnManualTargetRemove();
                    }

                    Target.CurrentTarget = targets[0];
                    Target.Team.AddPriorityTarget(Target.CurrentTarget);
                    Target.CurrentTarget.OnManualTargetAdd();
                }
            }
        }
    }
}
