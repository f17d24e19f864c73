/*
 * Base state machine for combat AI. Update counts calls and runs OnUpdate once more than
 * FrameFrequency calls have passed, every call at 0. It then ticks every registered action even
 * while paused, though each action returns early while IsPaused is set. SetState raises
 * OnStateChange only on a real change.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class BaseAIRoutine
{
    public enum AIState { Idle, FindTarget, HasTarget, UseAbility }

    public CombatEntryComponent Entry;
    public AIState CurrentState;
    public int currFrame = 0, lastFrame = 0;
    public bool IsPaused = false;
    protected List<BaseAIAction> AIActions;

    public virtual int FrameFrequency
    {
        get
        {
            return 0;
        }
    }

    public virtual void Init()
    {
        AIActions = new List<BaseAIAction>();
        // CurrentState already defaults to Idle, so this call changes nothing and OnStateChange
        // does not run here.
        SetState(AIState.Idle);
    }

    public virtual void Pause()
    {
        IsPaused = true;
    }

    public virtual void Resume()
    {
        IsPaused = false;
    }

    public virtual void Cleanup()
    {
        // cleanup references, etc to allow the routine to unload
    }

    /// <summary>
    /// Needs Init to have created the list first.
    /// </summary>
    public void AddAction(BaseAIAction action)
    {
        AIActions.Add(action);
    }

    public void Update(float deltaTime)
    {
        currFrame++;
        int delta = currFrame - lastFrame;
        if (delta > FrameFrequency)
        {
            lastFrame = currFrame;
            if (!IsPaused)
            {
                OnUpdate(delta);
            }
        }

        foreach(BaseAIAction ai in AIActions)
        {
            ai.Update(deltaTime);
        }
    }

    public void SetState(AIState state)
    {
        if (CurrentState != state)
        {
            AIState oldState = CurrentState;
            CurrentState = state;
            OnStateChange(oldState, CurrentState);
        }
    }

    /// <summary>
    /// Stateful actions are paused so their clocks keep running. The others are disabled, and
    /// re-enabling them later makes them fire at once.
    /// </summary>
    public void ClearActions()
    {
        foreach(BaseAIAction action in AIActions)
        {
            if (!action.Stateful)
            {
                action.enabled = false;
            }
            else
            {
                action.Pause();
            }
        }
    }

    public virtual void OnStateChange(AIState oldState, AIState newState)
    {

    }

    public virtual void OnUpdate(int delta)
    {

    }
}
