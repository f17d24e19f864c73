/*
 * Plays a three-segment opening animation. StartAnim stores the finish and ready callbacks by
 * method name and loads every prefab in AnimationPrefabNames, counting down LoadedAnimations as
 * each one arrives. Update waits for the count to reach zero, requires exactly three loaded
 * segments, and then sets UIState to starting. Each assignment to UIState plays the matching
 * segment, and PlayNext steps from starting to looping, closing and ended. The loop ends only
 * after CompleteAnim, at the end of a cycle. Ending resets the sequence, destroys the loaded
 * children and invokes the finish callback. OpenItemAnimation hides whether a segment is a
 * particle or a tween animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//This is the actual parent GO who controls the animation loading
public class OpenItemAnimationSequence : MonoBehaviour
{
    public const string OPEN_ANIM_STARTING = "OPEN_ANIM_STARTING";
    public const string OPEN_ANIM_LOOPING = "OPEN_ANIM_LOOPING";
    public const string OPEN_ANIM_CLOSING = "OPEN_ANIM_CLOSING";
    public const string OPEN_ANIM_ENDED = "OPEN_ANIM_ENDED";

    public UISprite Background;
    public string[] AnimationPrefabNames;
    public string[] SoundNames;

    /// <summary>
    /// Set once all segments have loaded and the sequence has started. Reset clears it.
    /// </summary>
    public bool IsReady = false;
    /// <summary>
    /// Set by CompleteAnim; it allows the looping segment to end.
    /// </summary>
    public bool IsClearToComplete = false;

    protected Dictionary<string, OpenItemAnimation> openAnimations;

    protected bool isOpenAnimationPlaying = false;
    protected EventDelegate eDel;
    protected EventDelegate readyDel;
    public OpenItemAnimation currentAnimationPlaying;
    /// <summary>
    /// Counts down from the number of prefab names. Readiness needs zero.
    /// </summary>
    public int LoadedAnimations = 0;
    protected ShopItemConfigurationComponent sic;

    

    // -------------- UI STATE ---------- //
    private string _UIState;
    /// <summary>
    /// Realtime point at which Update advances to the next state. Zero means no timer.
    /// </summary>
    protected float timeToStep;
    protected string UIState
    {
        get
        {
            return _UIState;
        }
        set
        {
            // The value is stored before the handler runs, so PlayAnim sees the new state when
            // choosing a duration. null or an unknown value only stores it.
            _UIState = value;
            switch (_UIState)
            {
                case OPEN_ANIM_STARTING:
                    SetStartingSequence();
                    break;
                case OPEN_ANIM_LOOPING:
                    SetLoopingSequence();
                    break;
                case OPEN_ANIM_CLOSING:
                    SetEndingSequence();
                    break;
                case OPEN_ANIM_ENDED:
                    PingCaller();
                    break;
                default:
                    break;
            }
        }
    }

    protected void Init()
    {
        openAnimations = new Dictionary<string, OpenItemAnimation>();
        LoadedAnimations = AnimationPrefabNames.Length;
        for (int i = 0; i < AnimationPrefabNames.Length; i++)
        {
            string animPrefab = AnimationPrefabNames[i];
            // Every branch of the callback calls OnAnimationLoaded once, directly or through
            // CustomChest.Init. A failed load therefore still counts down.
            ServiceLocator.ResourceCache.Create(animPrefab, gameObject, (GameObject go) =>
            {
                if (go != null && go.transform != null)
                {
                    OpenItemAnimation anim = new OpenItemAnimation();
                    anim.gameObject = go;

                    if (go.HasComponent<UIParticleSystem>())
                    {
                        UIParticleSystem uips = go.GetComponent<UIParticleSystem>();
                        // Particle segments target the background, are kept running by AutoStop
                        // false, and get a depth offset above the background.
                        uips.m_target = this.Background;
                        uips.AutoStop = false;
                        uips.DepthOffset = 1000;
                        anim.UIParticleSystem = uips;

                        // ParticleSystem is set only in this branch. A prefab with a
                        // ParticleSystem but no UIParticleSystem is treated as a tween segment,
                        // and its duration, time and loop come from the values stored on it.
                        anim.ParticleSystem = go.GetComponent<ParticleSystem>(); //Not Necessary, but for legacy
                    }
                    else
                    {
                        anim.Tweens = go.GetComponentsInChildren<UITweener>();

                        //raise the UIWidget's depth above the background
                        UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
                        foreach (UIWidget widget in widgets)
                        {
                            widget.depth += 1000; //Should be a constant for the opening system sanity
                        }
                    }

                    // Keyed by prefab name. Duplicate names overwrite each other, so Count drops
                    // below 3 and Update throws. A failed load also adds no entry.
                    openAnimations[animPrefab] = anim;
                    // Kept inactive until PlayAnim activates it.
                    go.SetActive(false);
                    Vector3 temp = go.transform.localScale;
                    
                    gameObject.AddChild(go);

                    // Particle segments get unit scale; the others get back the scale read before
                    // AddChild.
                    if (anim.ParticleSystem != null)
                    {
                        go.transform.localScale = Vector3.one;
                    }
                    else
                    {
                        go.transform.localScale = temp;
                    }
                    go.transform.localPosition = Vector3.zero;

                    if (go.HasComponent<CustomChest>())
                    {
                        //We need to load the Chest model in, lets route it to here.
                        CustomChest customChest = go.GetComponent<CustomChest>();
                        customChest.Init(sic, OnAnimationLoaded);
                    }
                    else
                    {
                        OnAnimationLoaded();
                    }
                }
                else
                {
                    OnAnimationLoaded();
                }
            });
        }
    }

    protected void OnAnimationLoaded()
    {
        LoadedAnimations--;
        // Fires the ready callback once, when the last segment arrives, then clears it.
        if (LoadedAnimations <= 0 && readyDel != null)
        {
            readyDel.Execute();
            readyDel = null;
        }
    }

    protected void Reset()
    {
        IsReady = false;
        IsClearToComplete = false;
        currentAnimationPlaying = null;

        // The setter's default branch ignores null, so this only clears the state.
        UIState = null;
        isOpenAnimationPlaying = false;
        if (openAnimations != null)
        {
            openAnimations.Clear();
        }
        // With openAnimations null and LoadedAnimations 0, the readiness check in OnUpdate stays
        // false until StartAnim runs again.
        openAnimations = null;
        
        foreach (Transform child in transform)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }
        LoadedAnimations = 0;
    }

    /// <summary>
    /// callback and readyCallback are method names invoked on target. Either one is skipped when
    /// target or the name is null.
    /// </summary>
    public void StartAnim(MonoBehaviour target, ShopItemConfigurationComponent sic, string callback, string readyCallback = null)
    {
        this.sic = sic;
        if (target != null && callback != null)
        {
            eDel = new EventDelegate();
            eDel.target = target;
            eDel.methodName = callback;
        }
        if (target != null && readyCallback != null)
        {
            readyDel = new EventDelegate();
            readyDel.target = target;
            readyDel.methodName = readyCallback;
        }

        Init();
    }
    
    /// <summary>
    /// Lets the looping segment end at the next loop boundary instead of looping forever.
    /// </summary>
    public void CompleteAnim()
    {
        IsClearToComplete = true;
    }

    protected void SetStartingSequence()
    {
        if (SoundNames != null && SoundNames.Length > 0)
        {
            ServiceLocator.SoundManager.PlayClip(SoundNames[0]);
        }

        if(currentAnimationPlaying != null)
        {
            currentAnimationPlaying.gameObject.SetActive(false);
        }
        // Segments are looked up by the first three prefab names, in that order: start, loop, end.
        PlayAnim(AnimationPrefabNames[0]);
    }

    protected void SetLoopingSequence()
    {
        if (SoundNames != null && SoundNames.Length > 1)
        {
            ServiceLocator.SoundManager.PlayClip(SoundNames[1]);
        }

        if (currentAnimationPlaying != null)
        {
            currentAnimationPlaying.gameObject.SetActive(false);
        }
        PlayAnim(AnimationPrefabNames[1]);
        if (currentAnimationPlaying != null)
        {
            currentAnimationPlaying.loop = true;
            // PlayAnim may have set a timer for a segment that was not yet looping; clearing it
            // holds the loop until CompleteAnim.
            timeToStep = 0;
        }
    }

    protected void SetEndingSequence()
    {
        
        // Stops the looping sound before the closing sound starts 0.4 seconds later.
        if (SoundNames != null && SoundNames.Length > 1)
        {
            ServiceLocator.SoundManager.StopClip(SoundNames[1]);
        }

        if (SoundNames != null && SoundNames.Length > 2)
        {
            this.SetTimeout(.4f, () =>
            {
                ServiceLocator.SoundManager.PlayClip(SoundNames[2]);
            });
        }

        if (currentAnimationPlaying != null)
        {
            currentAnimationPlaying.gameObject.SetActive(false);
        }
        PlayAnim(AnimationPrefabNames[2]);
    }

    // Pings our callback for completeness
    protected void PingCaller()
    {
        // Reset runs before the finish callback, so the callback sees a cleared sequence.
        Reset();
        if (eDel != null)
        {
            eDel.Execute();
        }
        eDel = null;
    }

    /// <summary>
    /// Advances one state. Ended and null are left as they are.
    /// </summary>
    protected void PlayNext()
    {
        switch (UIState)
        {
            case OPEN_ANIM_STARTING:
                UIState = OPEN_ANIM_LOOPING;
                break;
            case OPEN_ANIM_LOOPING:
                UIState = OPEN_ANIM_CLOSING;
                break;
            case OPEN_ANIM_CLOSING:
                UIState = OPEN_ANIM_ENDED;
                break;
            default:
                /// should never happen. 
                break;
        }

    }

    void Update()
    {
        OnUpdate();
    }

    // Constantly checks our state
    protected virtual void OnUpdate()
    {
        // Sanity for whether this is ready yet... 
        if (!IsReady && LoadedAnimations <= 0 && openAnimations != null)
        {
            // The check runs on every frame while the count is wrong, because IsReady stays false.
            if (openAnimations.Count != 3)
            {
                throw new Exception("Not enough animation segments to play full sequence " + openAnimations.Count);
            }
            IsReady = true;
            UIState = OPEN_ANIM_STARTING;
        }
        
        if (IsReady && currentAnimationPlaying != null)
        {
            if (IsClearToComplete)
            { 
                if (UIState == OPEN_ANIM_LOOPING)
                {
                    // temp OFF THIS LOOP. 
                    currentAnimationPlaying.loop = false;

                    // Sets the loop's end time once; timeToStep stays nonzero until PlayAnim
                    // resets it.
                    if (timeToStep == 0)
                    {
                        float animTime = currentAnimationPlaying.time;
                        float loopTime = currentAnimationPlaying.duration;

                        // Example with loopTime 1.2: an animTime of 2.0 gives a divisor of 1 and a
                        // step after 1.2*2-2.0-0.1 = 0.3 s, while an animTime of 0.5 gives a step
                        // after 1.2-0.5-0.1 = 0.6 s. Tween segments report time 0, so they step
                        // after 1.1 s.
                        int divisor = (int)Mathf.Floor(animTime / loopTime);
                        if (divisor > 0)
                        {
                            timeToStep = Time.realtimeSinceStartup + (loopTime * (divisor + 1) - animTime - .1f);
                        }
                        else
                        {
                            timeToStep = Time.realtimeSinceStartup + (loopTime - animTime - .1f);
                        }
                    }
                }
            }

            // Tween segments always report isPlaying true, so only the timer advances them.
            if (!currentAnimationPlaying.isPlaying || (timeToStep > 0 && Time.realtimeSinceStartup > timeToStep))
            {
                PlayNext();
            }
        }
    }

    // animation key
    protected void PlayAnim(string key)
    {
        timeToStep = 0;

        // Sanity, make sure we have this key...
        if (openAnimations.ContainsKey(key))
        {
            currentAnimationPlaying = openAnimations[key];
            switch (UIState)
            {
                case OPEN_ANIM_STARTING:
                    // These stored durations apply only to segments without a ParticleSystem;
                    // particle segments report their own duration.
                    currentAnimationPlaying.duration = 0.67f;
                    break;
                case OPEN_ANIM_LOOPING:
                    currentAnimationPlaying.duration = 1.2f;
                    break;
                case OPEN_ANIM_CLOSING:
                    currentAnimationPlaying.duration = 1f;
                    break;
            }

            if (!currentAnimationPlaying.loop)
            {
                // A segment that does not loop steps 0.1 seconds before it ends. For example, 0.67
                // gives a step after 0.57 seconds.
                timeToStep = Time.realtimeSinceStartup + (currentAnimationPlaying.duration - .1f);
            }

            currentAnimationPlaying.Play();
        }
    }
}

/// <summary>
/// Wraps one loaded segment as either a particle system or a set of tweens.
/// </summary>
public class OpenItemAnimation
{
    public GameObject gameObject;
    public ParticleSystem ParticleSystem;
    public UIParticleSystem UIParticleSystem;
    public UITweener[] Tweens;

    public void Play()
    {
        gameObject.SetActive(true);
        if(UIParticleSystem != null)
        {
            UIParticleSystem.Play();
        }
        else if (Tweens != null && Tweens.Length > 0)
        {
            foreach (UITweener tween in Tweens)
            {
                tween.enabled = true;
            }
        }
    }

    //Specialized component API
    protected float mDuration;
    /// <summary>
    /// Particle segments return the system's own duration and ignore any value set here.
    /// </summary>
    public float duration
    {
        get
        {
            if (ParticleSystem != null)
            {
                return ParticleSystem.duration;
            }
            else
            {
                return mDuration;
            }
        }
        set
        {
            mDuration = value;
        }
    }

    public float time
    {
        get
        {
            if(ParticleSystem != null)
            {
                return ParticleSystem.time;
            }
            return 0;
        }
    }

    public bool loop
    {
        get
        {
            if (ParticleSystem != null)
            {
                return ParticleSystem.loop;
            }
            else if (Tweens != null && Tweens.Length > 0)
            {
                // Only the first tween's style counts: Loop or PingPong means looping.
                return Tweens[0].style == UITweener.Style.Loop || Tweens[0].style == UITweener.Style.PingPong;
            }
            return false;
        }
        set
        {
            // Only particle segments change. For tween segments the setter does nothing.
            if (ParticleSystem != null)
            {
                ParticleSystem ps = gameObject.GetComponent<ParticleSystem>();
                if (ps != null)
                {
                    ps.loop = value;
                }
                ParticleSystem[] children = gameObject.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem child in children)
                {
                    child.loop = value;
                }
            }
        }
    }

    public bool isPlaying
    {
        get
        {
            if (ParticleSystem != null)
            {
                return ParticleSystem.isPlaying;
            }
            // Tween segments always report playing, so the caller relies on its timer.
            return true;
        }
    }
}
