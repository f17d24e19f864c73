/*
 * Stationary AI with only search and attack. Its state chooses searching while the target is
 * missing or dead and attacking while it is alive. Entering FindTarget pauses the attack, and
 * HasTarget resumes it. A finished or out-of-range attack drops the target instead of moving, so
 * the next tick searches again.
 */
using UnityEngine;

public class DefenseBuildingAIRoutine : BaseAIRoutine
{
    protected FindTargetAIAction FindTarget;
    protected AttackTargetAIAction AttackTarget;

    protected Vector2 currentTile = Vector2.zero;

    public override int FrameFrequency
    {
        get
        {
            return 0;
        }
    }

    public void Init(CombatEntryComponent entry)
    {
        base.Init();

        Entry = entry;

        FindTarget = new FindTargetAIAction();
        AttackTarget = new AttackTargetAIAction();
        FindTarget.Routine = this;
        AttackTarget.Routine = this;
        FindTarget.Init(entry);
        // No rig is passed, so AttackTarget skips every animation call.
        AttackTarget.Init(entry, null);
        FindTarget.OnTargetFound += OnTargetFound;
        AttackTarget.OnAttackEnd += OnAttackEnd;
        AttackTarget.OnAttackOutOfRange += OnAttackOutOfRange;

        // The search starts when the first tick with a live entry and no target enters FindTarget.
        FindTarget.enabled = false;
        AttackTarget.Pause();
    }

    public override void OnUpdate(int delta)
    {
        if (!Entry.IsAttacking)
        {
            if (!Entry.IsAlive)
            {
                SetState(AIState.Idle);
            }
            else if (Entry.CurrentTarget == null || !Entry.CurrentTarget.IsAlive)
            {
                SetState(AIState.FindTarget);
            }
            else
            {
                SetState(AIState.HasTarget);
            }
        }
    }

    public override void OnStateChange(AIState oldState, AIState newState)
    {
        ClearActions();
        switch (newState)
        {
            case AIState.FindTarget:
                FindTarget.enabled = true;
                AttackTarget.Pause();
                break;
            case AIState.HasTarget:
                FindTarget.enabled = false;
                // Resume measures the next attack interval from the last attack that actually ran.
                AttackTarget.Resume();
                break;
        }
    }

    public void OnTargetFound(CombatEntryComponent entry, string priority)
    {
        Entry.CurrentTarget = entry;
        Entry.CurrentPriority = priority;
    }

    public void OnAttackEnd()
    {
        Entry.CurrentTarget = null;
    }

    public void OnAttackOutOfRange()
    {
        Entry.CurrentTarget = null;
    }
}
