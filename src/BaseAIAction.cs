/*
 * Base class for the AI actions a routine ticks. Update keeps a clock in seconds for each action
 * and runs OnUpdate once more than FrameFrequency AI frames have passed since lastFrame, or at
 * once after a re-enable. A paused action still advances lastFrame without running. A disabled
 * action, a paused routine or a battle speed of 0 stops the clock entirely.
 */
using UnityEngine;

public abstract class BaseAIAction
{
    protected const float AI_FPS = 60f;

    /// <summary>
    /// Seconds on this action's clock: lastFrame is the latest firing slot, prevLastFrame the one
    /// before it, and lastFrameFired the latest slot in which OnUpdate actually ran.
    /// </summary>
    public float currFrame = 0f, lastFrame = 0f, prevLastFrame = 0f, lastFrameFired = 0f;
    public float framePotential = 0f;

    private bool isPaused = false;

    public BaseAIRoutine Routine;

    public virtual int FrameFrequency
    {
        get
        {
            return 0;
        }
    }

    protected bool m_ROImmediate = false;
    public virtual bool RunOnceImmediate
    {
        get
        {
            return m_ROImmediate;
        }
        set
        {
            m_ROImmediate = value;
        }
    }

    protected bool m_Stateful = false;
    public virtual bool Stateful
    {
        get
        {
            return m_Stateful;
        }
        set
        {
            m_Stateful = value;
        }
    }

    protected bool m_enabled = true;

    public bool enabled
    {
        get
        {
            return m_enabled;
        }
        set
        {
            bool wasEnabled = m_enabled;
            m_enabled = value;
            // OnEnable runs only on a false-to-true change, so the next Update after a re-enable
            // fires immediately.
            if (!wasEnabled && m_enabled)
            {
                OnEnable();
            }
        }
    }

    public virtual void Init()
    {
        Routine.AddAction(this);
    }

    public virtual void Pause()
    {
        isPaused = true;
    }

    public virtual void Resume()
    {
        isPaused = false;
    }
    
    /// <summary>
    /// Undoes the latest advance of lastFrame, so the next Update fires again instead of waiting a
    /// full interval.
    /// </summary>
    public virtual void Rewind()
    {
        lastFrame = prevLastFrame;
    }

    public virtual void OnEnable()
    {
        m_ROImmediate = true;
    }

    public void Update(float deltaTime)
    {
        if (!enabled)
            return;

        if (ServiceLocator.CombatManager.BattleSpeed == 0f)
            return;

        if (Routine != null && Routine.IsPaused)
            return;

        float dt = deltaTime;
        if (ServiceLocator.CombatManager.BattleSpeed < 1f)
        {
            // Below 1x, speed-scaled time builds up in framePotential and is added once at least
            // one AI frame's worth has accrued.
            framePotential += dt * ServiceLocator.CombatManager.BattleSpeed;
            // Example at 0.5x with 1/60 s frames: each frame adds 1/120, so the clock moves by
            // 1/60 every second frame.
            if (framePotential >= (1f / AI_FPS))
            {
                currFrame += framePotential;
                framePotential = 0f;
            }
        }
        else
        {
            // At 1x and above, raw deltaTime is added without scaling by BattleSpeed.
            framePotential = 0f;
            currFrame += dt; 
        }

        float delta = currFrame - lastFrame;
        // Integer frames divided by the float give seconds, for example 15 frames is 0.25 s; the
        // test is strict.
        if (delta > FrameFrequency / AI_FPS || RunOnceImmediate)
        {
            RunOnceImmediate = false;
            prevLastFrame = lastFrame;
            lastFrame = currFrame;
            if (!isPaused)
            {
                lastFrameFired = lastFrame;
                OnUpdate(delta);
            }
        }
    }

    public abstract void OnUpdate(float delta);
}
