/*
 * Drives one entity's skeletal character rig: its animations, hair slots, tint, fades and child
 * attachments. Init resolves the entity's template to get an animation-name map and defers
 * skeleton setup until the skeleton controller reports ready; then hair slots are located and the
 * load callback fires after a short delay. Logical names are mapped in PlayAnimation, and
 * PlayAnimationWithSpineName either switches now or queues the animation. OnAnimationComplete,
 * registered on the controller, then starts the queued animation, steps a scripted sequence, or
 * falls back to the default animation. While DoTownAnimation is on, a self-rescheduling timeout
 * plays random idles.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RigComponent : MonoBehaviour
{
    /// <summary>
    /// Reassigned in Init from this GameObject, and nearly every method dereferences it, so Init
    /// must run first.
    /// </summary>
    public JuiceboxCharacterController SkeletonController;

    protected EntityPersistentData heroData;
    protected string baseName;
    protected int hairType;
    protected Color hairColor;
    protected Color skinTone;
    /// <summary>
    /// Skeleton-level name stored by a non-instant play; OnAnimationComplete starts it when the
    /// current animation finishes.
    /// </summary>
    protected string nextAnimation;
    /// <summary>
    /// Loop flag of the latest accepted play request; setAnimation copies it to the controller and
    /// OnAnimationComplete checks it to decide whether to return to the default animation.
    /// </summary>
    protected bool loop = true;

    public TimeoutHandler OnLoadedCallback;
    public TimeoutHandler OnAnimationCompleteCallback;

    /// <summary>
    /// Set only by a non-looping play with pickOnNext; the next completion clears it and calls the
    /// controller's OnPickNextAction once.
    /// </summary>
    public bool pickOnAnimComplete;

    /// <summary>
    /// Counts completions of the current sequence action and is reset to zero each time
    /// RunNextAnimationAction starts a new action.
    /// </summary>
    protected int loopCounter;
    protected bool useCustomHair = true;
    /// <summary>
    /// These four indices stay -1 when the skeleton has no slot of that name or custom hair is off;
    /// SetSlotAttachment and SetSlotColor skip -1.
    /// </summary>
    protected int topHairSlotIndex = -1;
    protected int bottomHairSlotIndex = -1;
    protected int extensionHairSlotIndex = -1;
    protected int facialHairSlotIndex = -1;


    /// <summary>
    /// Speed to restore when a sequence ends or playback resumes; captured by PlayAnimationSequence
    /// and BulletTime.
    /// </summary>
    protected float animationSpeed = 1.0f;
    protected bool isSkeletonInited = false;
    /// <summary>
    /// Maps a skeleton event name to callbacks, run in registration order by HandleAnimationEvent.
    /// </summary>
    protected Dictionary<string, List<TimeoutHandler>> animationEvents;
    protected List<AnimationSequenceAction> animationSequence;
    protected AnimationSequenceAction animationAction;

    /// <summary>
    /// Minimum running time of the current sequence action; it advances only through
    /// UpdateAnimationTimer, and a Duration of 0 means no minimum.
    /// </summary>
    protected TickTimer animationTimer;

    protected List<GameObject> childAttachments;

    public bool IsLoaded { get { return SkeletonController.IsLoaded; } }
    public string CurrentAnimation { get { return SkeletonController.currentAnimation; } }
    public EntityPersistentData HeroData { get { return heroData; } }
    public string EntityId;
    public string EntityTemplateId;

    public string DefaultAnimation;
    public string IdleAnimation;

    public const string FRONT_WALK = "FrontWalk";
    public const string BACK_WALK = "BackWalk";
    public const string FRONT_RUN = "FrontRun";
    public const string TOWN_IDLE = "TownIdle";
    public const string EQUIP = "Equip";
    public const string PUMP = "Pump";
    public const string VICTORY = "Victory";
    public const string ATTACK = "Attack";
    public const string ATTENTION = "Attention";
    public const string PVP_IDLE = "PvpIdle";
    public const string DEATH = "Death";
    public const string HIT = "Hit";
    public const string REVIVE = "Revive";
    public const string CAST = "Cast";

    public const string SLASH_H = "SlashH";
    public const string SLASH_V = "SlashV";
    public const string SPECIAL = "Special";

    /// <summary>
    /// PlayRandomIdleAnimation picks from this array.
    /// </summary>
    public static string[] IDLES_WITH_WEAPONS = { EQUIP, VICTORY, ATTACK, ATTENTION };
    public static string[] IDLES_WITHOUT_WEAPONS = { CAST };
    public static string[] ATTACK_ANIMATIONS = { SLASH_H, SLASH_V };

    /// <summary>
    /// Translates logical names such as FRONT_WALK into the skeleton's own animation names; set in
    /// Init from the entity template.
    /// </summary>
    protected AnimationComponent AnimationMap;

    /// <summary>
    /// Seconds between town idle ticks are drawn between these two bounds.
    /// </summary>
    const float m_townIdleTickTimeMin = 20.0f;
    const float m_townIdleTickTimeMax = 45.0f;
    bool m_DoTownAnimation = false;


    /// <summary>
    /// Must run before any other member because it creates the event dictionary, timer and
    /// attachment list. A null idleAnimation becomes TOWN_IDLE for both DefaultAnimation and
    /// IdleAnimation. Skeleton setup runs at once if the controller is already loaded, otherwise
    /// when its SkeletonReady fires.
    /// </summary>
    public void Init( EntityPersistentData data, string idleAnimation = null, TimeoutHandler onLoadedCallback = null)
    {
       
        heroData = data;
        EntityId = data.EntityId;
        EntityTemplateId = data.EntityTemplateId;

        var heroObj = ServiceLocator.EntityTemplates.getEntityTemplateByName( data.EntityTemplateId.ParseTarget(), false );

        AnimationMap = heroObj.GetComponent<AnimationComponent>();

        if(idleAnimation == null) {
            idleAnimation = TOWN_IDLE;
        }

        DefaultAnimation = IdleAnimation = idleAnimation;
        // Added with += so a handler already stored on the field is kept alongside the new one.
        OnLoadedCallback += onLoadedCallback;

        SkeletonController = gameObject.GetComponent<JuiceboxCharacterController>();
        animationEvents = new Dictionary<string, List<TimeoutHandler>>();
        animationTimer = new TickTimer();
        childAttachments = new List<GameObject>();


        Callback c = () => 
        {
            var statData = heroObj.GetComponent<StatisticsComponent>();

            baseName = statData.Class + statData.Sex;
            hairType = data.Stats.HairType;
            // A stored hair type of 0 is treated as 1, so SetHair builds names like
            // "attachment_A_1" rather than "_0".
            if (hairType == 0) hairType = 1;

            initSkeleton();

            CheckOnLoaded();
        };

        if (!SkeletonController.IsLoaded)
        {
            // Plain assignment replaces any handler already set on SkeletonReady.
            SkeletonController.SkeletonReady = c;
        }
        else
        {
            c();
        }
    }

    /// <summary>
    /// The sequence timer advances only here, so Duration on sequence actions depends on the caller
    /// feeding frame time.
    /// </summary>
    public void UpdateAnimationTimer( float deltaTime )
    {
        animationTimer.UpdateTime( deltaTime );
    }

    protected void initSkeletonController()
    {
        // Routes named skeleton events to the callbacks registered with AddAnimationEvent.
        SkeletonController.OnSkeletonAnimationEvent += HandleAnimationEvent;
        SkeletonController.SetShader("tk2d/BlendVertexColor");
    }

    protected virtual void initSkeleton()
    {
        // The flag makes this run once, so the event handler is subscribed once and attachments
        // are spawned once.
        if(isSkeletonInited == false) {
            isSkeletonInited = true;

            initSkeletonController();
            initChildAttachments();

            // With custom hair off, the slot indices stay -1 and SetHair returns early.
            if (!useCustomHair) return;

            // Scans every slot by name and marks matches as custom; if a name occurs twice the
            // later index wins.
            int clen = SkeletonController.Skeleton.Slots.Count;
            for (int i = 0; i < clen; i++)
            {
                var slot = SkeletonController.Skeleton.Slots[i];
                if (slot.Data.Name == "hair_f")
                {
                    topHairSlotIndex = i;
                    slot.IsCustom = true;
                }
                else if (slot.Data.Name == "hair_b")
                {
                    bottomHairSlotIndex = i;
                    slot.IsCustom = true;
                }
                else if (slot.Data.Name == "hair_e")
                {
                    extensionHairSlotIndex = i;
                    slot.IsCustom = true;
                }
                else if (slot.Data.Name == "scruff")
                {
                    facialHairSlotIndex = i;
                    slot.IsCustom = true;
                }
            }

            // Applies the hair with white; later setAnimation calls reapply hairType and hairColor
            // after each switch.
            SetHair(hairType, Color.white);
        }
    }

    /// <summary>
    /// Spawns each attachment prefab listed on the template as a child that follows the named
    /// bone's position. An exception for one attachment is swallowed and the loop continues with
    /// the next.
    /// </summary>
    protected void initChildAttachments()
    {
        var heroObj = ServiceLocator.EntityTemplates.getEntityTemplateByName( EntityTemplateId, false );
        var assetData = heroObj.GetComponent<AssetComponent>();

        foreach (var attachment in assetData.ChildAttachments 
                           ) {
            try
            {
                GameObject attachmentGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk(attachment.Asset);
                childAttachments.Add(attachmentGO);

                gameObject.AddChild(attachmentGO);
                var rig = attachmentGO.AddComponent<JuiceboxCharacterControllerChild>();
                rig.OnlyTrackPosition = true;
                rig.BoneID = attachment.Bone;
                rig.ShowOnHiddenBones = true;
            }
            catch (Exception e)
            {
            }
        }
    }

    /// <summary>
    /// Takes the handler and clears the field before scheduling, so repeated calls fire it once; it
    /// runs 0.15 seconds later through SetTimeout.
    /// </summary>
    public virtual void CheckOnLoaded()
    {
        if (OnLoadedCallback == null) return;
        if (OnLoadedCallback != null)
        {
            var foo = OnLoadedCallback;
            OnLoadedCallback = null;

            this.SetTimeout(.15f, foo);
        }
    }

    /// <summary>
    /// Runs the callback immediately when the skeleton is loaded; otherwise it is added to
    /// OnLoadedCallback, which CheckOnLoaded fires after skeleton setup.
    /// </summary>
    public virtual void AwaitLoad(TimeoutHandler callback)
    {
        if (SkeletonController != null && IsLoaded)
        {
            callback();
        }
        else
        {
            OnLoadedCallback += callback;
        }
    }

    public void OnShowHeroDetails()
    {
        // The popup gets a list holding only this hero's id.
        var heroDetailPopup = ServiceLocator.UIManager.QueuePopup<HeroDetailsPopup>("HeroDetailsPopup", true, false);
        heroDetailPopup.Init( heroData.EntityId, new List<string>() { heroData.EntityId }, false );
    }

    public void OnRigClick()
    {
        // Notifies the controller, plays the template's Tap clip if one is set, then plays the
        // one-shot attention animation.
        SkeletonController.OnRigClick( heroData.EntityId );
        var heroObj = ServiceLocator.EntityTemplates.getEntityTemplateByName( EntityTemplateId, false );
        var userAudio = heroObj.GetComponent<CharacterAudioComponent>();
        if (userAudio != null && !string.IsNullOrEmpty(userAudio.Tap))
        {
            ServiceLocator.SoundManager.PlayClip(userAudio.Tap, gameObject.GetAudioPosition());
        }
        PlayAttentionAnimation();
    }

    /// <summary>
    /// Called when [finish marching].
    /// </summary>
    public void PlayDefaultAnimation()
    {
        // Looping and instant but not interrupting, so if the default animation is already playing
        // it is left running rather than restarted.
        PlayAnimation(DefaultAnimation, true, true, false);
    }

    public void PlayFrontWalkAnimation()
    {
        PlayAnimation(FRONT_WALK, true, true, false);
    }

    public void PlayBackWalkAnimation()
    {
        // While BACK_WALK plays, IsFacingForward is false, so setAnimation reapplies hair with the
        // "attachment_B" prefix.
        PlayAnimation(BACK_WALK, true);
    }

    public void PlayVictoryAnimation()
    {
        // One-shot; when it completes, OnAnimationComplete returns the rig to the looping default
        // animation.
        PlayAnimation(VICTORY, false, true, true);
    }

    public void PlayVictoryLoop()
    {
        PlayAnimation(VICTORY, true, true, true);
    }

    public void PlayPumpAnimation()
    {
        PlayAnimation(PUMP, false, true, true);
    }

    public void PlayAttentionAnimation()
    {
        PlayAnimation(ATTENTION, false, true, true);
    }

    public void PlayEquipAnimation()
    {
        PlayAnimation(EQUIP, false, true, true);
    }

    /// <summary>
    /// attacks animation
    /// </summary>
    public void PlayAttackAnimation()
    {
        // The upper bound of Next is exclusive, so index is 0 or 1, choosing SlashH or SlashV.
        int index = Util.CombatRandom.Next(0, ATTACK_ANIMATIONS.Length);
        PlayAnimation(ATTACK_ANIMATIONS[index], false, true, true);
    }

    public void PlayMarchingAnimation()
    {
        PlayAnimation(FRONT_RUN, true);
        SkeletonController.ApplyRandomOffset();
    }

    public void PlayDeathAnimation()
    {
        // Making DEATH the default stops OnAnimationComplete from returning to idle after the
        // death animation ends.
        DefaultAnimation = DEATH;
        PlayAnimation(DEATH, false, true, true);
    }

    public void PlayReviveAnimation()
    {
        // Restoring IdleAnimation as default lets the rig return to idle once the one-shot revive
        // finishes.
        DefaultAnimation = IdleAnimation;
        PlayAnimation(REVIVE, false, true, true);
    }

    public void PlayHitAnimation()
    {
        PlayAnimation(HIT, false, true, true);
    }

    public void PlayCastAnimation()
    {
        PlayAnimation(CAST, false, true, true);
    }

    public string GetSpineAnimationName(string name)
    {
        return AnimationMap.GetAnimation(name);
    }

    public void PlayAnimation(string name, bool loop = false, bool instant = true, bool interrupt = true, bool pickOnNext = false)
    {
        // Logical names are mapped here; sequence actions bypass this and pass skeleton names
        // directly.
        name = AnimationMap.GetAnimation(name);
        PlayAnimationWithSpineName(name, loop, instant, interrupt, pickOnNext);
    }

    /// <summary>
    /// If nothing is playing, the request is forced instant. A request for the current animation
    /// restarts it only when both instant and interrupt are set; otherwise it returns without
    /// touching any state. Instant requests switch now and drop any queued name, while others are
    /// queued. The completion handler is registered whenever the request is queued or non-looping.
    /// Example: Idle is looping and Victory is requested with instant false; nextAnimation becomes
    /// Victory, and when Idle's cycle completes OnAnimationComplete starts it.
    /// </summary>
    public void PlayAnimationWithSpineName(string name, bool loop = false, bool instant = true, bool interrupt = true, bool pickOnNext = false)
    {
        if (string.IsNullOrEmpty(SkeletonController.currentAnimation))
        {
            instant = true;
        }

        if (SkeletonController.currentAnimation == name)
        {
            if (instant && interrupt)
            {
                if (SkeletonController.IsMidAnimation) ClearAnimation();
            }
            else
            {
                return;
            }
        }

        this.loop = loop;

        if (instant == true)
        {
            setAnimation(name);
            nextAnimation = null;
        }
        else
        {
            nextAnimation = name;
        }

        // pickOnNext is honoured only for non-looping requests.
        if (loop == false && pickOnNext == true)
        {
            pickOnAnimComplete = true;
        }

       
        
        if (!instant || !loop)
        {
            SkeletonController.OnAnimationComplete = OnAnimationComplete;
        }
    }

    /// <summary>
    /// The list is consumed in place by RemoveAt, so the caller's list empties as actions run; the
    /// current speed is saved for restoring afterwards.
    /// </summary>
    public void PlayAnimationSequence(List<AnimationSequenceAction> seq)
    {
        animationSequence = seq;
        animationSpeed = SkeletonController.AnimationSpeed;
        RunNextAnimationAction();
    }

    /// <summary>
    /// Pops the first action, resets its loop counter and timer, applies its speed, and plays its
    /// key as a one-shot, which registers OnAnimationComplete. When none remain, the sequence state
    /// is cleared, the saved speed is restored and OnAnimationComplete runs its non-sequence path.
    /// </summary>
    public void RunNextAnimationAction()
    {
        if (animationSequence != null && animationSequence.Count > 0)
        {
            animationAction = animationSequence[0];
            animationSequence.RemoveAt(0);
            loopCounter = 0;
            animationTimer.Duration = animationAction.Duration;
            animationTimer.Reset();
            SetAnimationSpeed(animationAction.Speed);
            PlayAnimationWithSpineName(animationAction.Key);
        }
        else
        {
            animationSequence = null;
            animationAction = null;
            SetAnimationSpeed(animationSpeed);
            OnAnimationComplete(SkeletonController.currentAnimation);
        }
    }

    /// <summary>
    /// Drops the sequence without restoring speed or firing completion callbacks.
    /// </summary>
    public void ClearAnimationSequence()
    {
        animationSequence = null;
        animationAction = null;
    }

    /// <summary>
    /// Called by setAnimation on every switch, including the empty name used by ClearAnimation.
    /// </summary>
    public virtual void OnAnimationStart(string name)
    {
    }

    /// <summary>
    /// Clears the animation.
    /// </summary>
    public void ClearAnimation()
    {
        setAnimation(string.Empty);
    }

    public void SetAnimationSpeed( float speed )
    {
        SkeletonController.AnimationSpeed = speed;
    }

    /// <summary>
    /// Called when [finish marching].
    /// </summary>
    public void OnFinishMarching()
    {
        SetAnimationSpeed(1);
        PlayDefaultAnimation();
    }

    /// <summary>
    /// Pauses the animation.
    /// </summary>
    public virtual void PauseAnimation()
    {
        SkeletonController.Paused = true;
    }

    /// <summary>
    /// Slows and speeds up the animation
    /// </summary>
    public virtual void BulletTime(float amount = .0f, float time = .1f)
    {
        // Saves the current speed, then tweens speed from its current value to amount over time
        // seconds by calling SetAnimationSpeed on each update. With the defaults it slows to 0
        // over 0.1 seconds. The tween name lets ResumeAnimation stop it.
        animationSpeed = SkeletonController.AnimationSpeed;
        iTween.ValueTo(gameObject, iTween.Hash(
            "name", "AnimationPause",
            "from", SkeletonController.AnimationSpeed,
            "to", amount,
            "time", time,
            "onupdate", "SetAnimationSpeed"
            ));
    }

    public virtual void ResumeAnimation()
    {
        // Stopping the tween first keeps it from overwriting the speed restored below.
        iTween.StopByName(gameObject, "AnimationPause");
        if (animationAction != null)
        {
            SkeletonController.AnimationSpeed = animationAction.Speed;
        }
        else
        {
            SkeletonController.AnimationSpeed = animationSpeed;
        }
        SkeletonController.Paused = false;
    }

    /// <summary>
    /// The this != null test uses Unity's destroyed-object comparison, so a destroyed rig ignores
    /// late completions. The handler is cleared first, so each registration fires once.
    /// </summary>
    public virtual void OnAnimationComplete(string previousAnimation)
    {
        if (this != null && SkeletonController != null)
        {
            SkeletonController.OnAnimationComplete = null;

            if (animationAction != null)
            {
                // Example: with Loop 2 and Duration 0, the first completion makes the counter 1
                // and replays the key; the second makes it 2 and moves to the next action.
                loopCounter++;
                if (loopCounter >= animationAction.Loop)
                {
                    // Once enough loops have run, the action still replays until its timer has
                    // completed, unless it has no duration.
                    if (animationTimer.Duration == 0 || animationTimer.IsComplete)
                    {
                        RunNextAnimationAction();
                    }
                    else
                    {
                        PlayAnimationWithSpineName(animationAction.Key);
                    }
                }
                else
                {
                    PlayAnimationWithSpineName(animationAction.Key);
                }
            }
            else
            {
                // Normal path: start any queued animation, otherwise return to the default
                // animation, then handle pick-next and the one-shot completion callback.
                bool startedNext = false;
                if (nextAnimation != null && SkeletonController.currentAnimation != nextAnimation)
                {
                    setAnimation(nextAnimation);
                    nextAnimation = null;
                    startedNext = true;
                    if (!loop) SkeletonController.OnAnimationComplete = OnAnimationComplete;
                }

                // Returns to the looping default only if nothing queued was started, the finished
                // animation did not loop, it was not already the default, and the default is not
                // DEATH.
                if (!startedNext && loop == false && previousAnimation != AnimationMap.GetAnimation( DefaultAnimation ) && DefaultAnimation != DEATH)
                {
                    PlayAnimation(DefaultAnimation, true);
                }

                if (pickOnAnimComplete)
                {
                    pickOnAnimComplete = false;
                    SkeletonController.OnPickNextAction();
                }

                if (OnAnimationCompleteCallback != null)
                {
                    // Cleared before the call, so the callback can register a new one for the next
                    // completion.
                    var foo = OnAnimationCompleteCallback;
                    OnAnimationCompleteCallback = null;

                    foo();
                }
            }
        }
    }

    /// <summary>
    /// Clears any animation in progress before switching. An empty name only clears the current
    /// animation; any other name pushes the loop flag and name to the controller and reapplies
    /// hair, since the facing may have changed.
    /// </summary>
    protected void setAnimation(string name)
    {
        if (SkeletonController.IsMidAnimation)
        {
            SkeletonController.ClearAnimation();
        }

        if (string.IsNullOrEmpty(name))
        {
            SkeletonController.currentAnimation = string.Empty;
        }
        else
        {
            SkeletonController.loop = loop;
            SkeletonController.currentAnimation = name;

            SetHair(hairType, hairColor);
        }

		SkeletonController.enqueuedAnimation = null;
        OnAnimationStart(name);
	}

    /// <summary>
    /// Random Idle Animation
    /// </summary>
    public void PlayRandomIdleAnimation()
    {
        // Random.Range with ints excludes the maximum, so one of the four weapon idles is chosen.
        int randomID = UnityEngine.Random.Range(0, IDLES_WITH_WEAPONS.Length);
        PlayAnimation(IDLES_WITH_WEAPONS[randomID]);
    }

    /// <summary>
    /// Needs Init first, since childAttachments is created there. Each attachment's particle
    /// emitters are restarted and faded in through a ParticleSystemFader that is added on first
    /// use.
    /// </summary>
    public virtual void FadeIn(float time = 0.25f)
    {
        if (SkeletonController != null)
        {
            SkeletonController.FadeIn(time);
        }
        foreach (var childAttachment in childAttachments)
        {
            ParticleSystem[] emitters = childAttachment.GetComponentsInChildren<ParticleSystem>();
            foreach (var emitter in emitters)
            {
                // make sure emitter is playing!
                emitter.Play();
            }
            var fader = childAttachment.GetComponent<ParticleSystemFader>();
            if (fader == null)
            {
                fader = childAttachment.AddComponent<ParticleSystemFader>();
            }
            fader.FadeIn(time);
        }
    }

    /// <summary>
    /// Mirrors FadeIn: emitters are stopped and each attachment's fader fades out over time.
    /// </summary>
    public virtual void FadeOut(float time = 0.25f, float delay = 0.0f)
    {
        if (SkeletonController != null)
        {
            SkeletonController.FadeOut(time);
        }
        foreach (var childAttachment in childAttachments)
        {
            ParticleSystem[] emitters = childAttachment.GetComponentsInChildren<ParticleSystem>();
            foreach (var emitter in emitters)
            {
                emitter.Stop();
            }
            var fader = childAttachment.GetComponent<ParticleSystemFader>();
            if (fader == null)
            {
                fader = childAttachment.AddComponent<ParticleSystemFader>();
            }
            fader.FadeOut(time);
        }
    }

    public virtual void SetColor(Color color)
    {
        SkeletonController.TintColor = color;
    }

    /// <summary>
    /// Type and color are stored even before skeleton setup so that later setAnimation calls
    /// reapply them. The same attachment name goes to all four hair slots. Example: type 3 while
    /// facing forward gives "attachment_A_3", and during BACK_WALK it gives "attachment_B_3".
    /// Exceptions while setting slots are swallowed.
    /// </summary>
    public virtual void SetHair(int type, Color color)
    {
        hairType = type;
        hairColor = color;

        if (isSkeletonInited == false || useCustomHair == false)
        {
            return;
        }

        try
        {
            string atPrefix = "attachment_" + (IsFacingForward() ? "A" : "B");
            string hairName = "_" + type;

            SetSlotAttachment(topHairSlotIndex, atPrefix + hairName);
            SetSlotAttachment(bottomHairSlotIndex, atPrefix + hairName);
            SetSlotAttachment(extensionHairSlotIndex, atPrefix + hairName);
            SetSlotAttachment(facialHairSlotIndex, atPrefix + hairName);

            SetSlotColor(topHairSlotIndex, color);
            SetSlotColor(bottomHairSlotIndex, color);
            SetSlotColor(extensionHairSlotIndex, color);
            SetSlotColor(facialHairSlotIndex, color);
        }
        catch (Exception e)
        {
        }
    }

    public void SetSkinTone(Color color)
    {
        skinTone = color;

        // The tone is stored, but it is pushed to the controller only after skeleton setup.
        if (isSkeletonInited == false)
        {
            return;
        }

        SkeletonController.SetSkinTone(color);
    }

    public void SetSlotAttachment(int slotIndex, string attachmentName)
    {
        // -1 marks a hair slot the skeleton lacks.
        if (slotIndex == -1)
        {
            return;
        }

        SkeletonController.SetSlotAttachment(slotIndex, attachmentName);
    }

    public void SetSlotColor(int slotIndex, Color color)
    {
        if (slotIndex == -1)
        {
            return;
        }

        SkeletonController.SetSlotColor(slotIndex, color);
    }

    /// <summary>
    /// Determines whether this instance is facing forward.
    /// hero is not facing forward only while the BackWalk animation plays.
    /// </summary>
    /// <returns><c>true</c> if this instance is facing forward; otherwise, <c>false</c>.</returns>
    public bool IsFacingForward()
    {
        // Compares against the mapped BACK_WALK name, since the controller holds skeleton-level
        // names.
        return SkeletonController.currentAnimation != AnimationMap.GetAnimation(BACK_WALK);
    }

    /// <summary>
    /// Adds the animation event.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="callback">Callback.</param>
    public void AddAnimationEvent(string name, TimeoutHandler callback)
    {
        // Duplicates are kept, so registering the same callback twice makes it run twice per
        // event.
        if (!animationEvents.ContainsKey(name))
        {
            animationEvents.Add(name, new List<TimeoutHandler>());
        }
        animationEvents[name].Add(callback);
    }

    public void ClearAnimationEvents()
    {
        if (animationEvents != null) animationEvents.Clear();
    }

    /// <summary>
    /// Registered callbacks run synchronously in order; events with no registrations are ignored.
    /// </summary>
    protected void HandleAnimationEvent(string name, JuiceboxCharacterController controller)
    {
        if (animationEvents.ContainsKey(name))
        {
            foreach (TimeoutHandler item in animationEvents[name])
            {
                item();
            }
        }
    }

    public Vector3 GetSlotWorldPosition(string slotName)
    {
        // The controller's result is treated as local to this object and transformed into world
        // space with its transform.
        var vec = SkeletonController.GetWorldPosition(slotName);
        return gameObject.transform.TransformPoint(vec);
    }

    public Vector3 GetSlotLocalPosition(string slotName)
    {
        // Returns the controller's value untouched, which GetSlotWorldPosition treats as local.
        return SkeletonController.GetWorldPosition(slotName);
    }

    /// <summary>
    /// Switching from off to on plays the town idle at once and starts the chain of timed ticks;
    /// once the flag is off, the next pending tick stops without rescheduling.
    /// </summary>
    public bool DoTownAnimation
    {
       get { return m_DoTownAnimation; }
       set 
       {
            if (value && !m_DoTownAnimation)
            {
               m_DoTownAnimation = true;
               TownAnimationTick(true);
            }
            else
            {
               m_DoTownAnimation = false;
            }
       }
    }

    /// <summary>
    /// The first tick sets TOWN_IDLE as default and loops it. Later ticks play a random one-shot
    /// idle only while the default is showing, so other animations are not cut off. Each tick then
    /// schedules the next one 20 to 45 seconds later.
    /// </summary>
    public void TownAnimationTick(bool isFirst = false)
    {
        if (this != null && m_DoTownAnimation && SkeletonController != null)
        {
            if (isFirst)
            {
                DefaultAnimation = TOWN_IDLE;
                PlayAnimation(DefaultAnimation, true);
            }
            else
            {
                if (SkeletonController.currentAnimation == AnimationMap.GetAnimation(DefaultAnimation)) PlayRandomIdleAnimation();
            }
            float nextTick = UnityEngine.Random.Range(m_townIdleTickTimeMin, m_townIdleTickTimeMax);
            this.SetTimeout(nextTick, () => {
                TownAnimationTick();    
            });

        }
    }


    /// <summary>
    /// Drops event and completion callbacks; pending timeouts are guarded by the this != null
    /// checks in the tick and completion handlers.
    /// </summary>
    private void OnDestroy()
    {
        ClearAnimationEvents();
        OnAnimationCompleteCallback = null;
    }
}
