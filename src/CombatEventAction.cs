/*
 * Describes one configured step of a combat event and carries it out. Initialize reads the step
 * from a config dictionary and fills defaults for missing keys. RunAction checks combat state,
 * proc and target tags, can defer itself through a tween, works out an effects object and
 * position, then dispatches on Type to visuals, sound, projectiles, animation, camera or combat
 * resolution. ResolveCombatAction applies the gameplay Effect and returns whether it took hold,
 * which picks OnSuccess or OnFail. Follow-up events are looked up by name on the
 * CombatActionComponent, either at once or when a projectile lands.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CombatEventAction
{
	public string ResolveOn;
	public string Path;
	public string ImpactPath;
	public string Slot;
	public string Position;
	public string Offset;
	public string Parent;
	public string RGBA;
	public string EaseType;
	public float Arc;
	public float Speed;
	public bool CanRotate;
	/// <summary>
	/// Stays null unless the config has an Animations key, and PlayAnimationSequence does nothing
	/// while it is null.
	/// </summary>
	public List<AnimationSequenceAction> Animations;
	public bool Splash;
	public string Pattern;
	public string Origin;
	public int Width;
	public int Height;
	/// <summary>
	/// Tiles past the shooter's own tile for a FireProjectile alternate target; offense adds it to
	/// tile X and defense subtracts it, and 0 leaves the alternate target at Vector3.zero.
	/// </summary>
	public int ProjectileTileExtension;
	public int MaxTargets;
	public string Team;
	public string SortBy;
	public string SortDir;
	/// <summary>
	/// Both tag lists are non-null after Initialize, empty when their key is absent, and are
	/// checked against the target on every RunAction.
	/// </summary>
	public List<string> IncludeTags;
	public List<string> ExcludeTags;
	public string Effect;
	public float Duration;
	public float Delay;
	public int Ticks;
	public float Scale;
	public float DurationScale;
	public bool CanDodge;
	public bool CanStack;
	public string TargetAttribute;
	/// <summary>
	/// Left null unless the config has a Requirements key.
	/// </summary>
	public RequirementSet Requirements;
	/// <summary>
	/// Names of combat events looked up on the CombatActionComponent; null when not configured, and
	/// when a lookup returns null nothing runs.
	/// </summary>
	public string OnSuccess;
	public string OnFail;
	public string OnImpact;
	public string OnTick;
	public string OnComplete;
	public string OnDamage;
	public string OnBlock;
	/// <summary>
	/// Selects the branch in RunAction's switch; any Type containing "Local" also makes the
	/// position start from the target's EffectsPos.
	/// </summary>
	public string Type;
	public string Key;
	/// <summary>
	/// Defaults to "All", which runs on any proc; otherwise the step runs only when the sequence's
	/// proc matches exactly.
	/// </summary>
	public string Proc;
	/// <summary>
	/// Meaning depends on Type and Effect: cluster size, rotation angle, camera shake argument, or
	/// a fixed effect amount that replaces the trait value when non-zero.
	/// </summary>
	public float Value;

	public CombatEventAction()
	{
	}

	public void Initialize(Dictionary<string, object> data)
	{		
		// Type is required: indexing the dictionary directly throws KeyNotFoundException when it
		// is missing, unlike the SafeGet reads that fall back to defaults.
		Type = data["Type"].ToString();
		Effect = data.SafeGetString("Effect", string.Empty);
		Path = data.SafeGetString("Path", string.Empty);
		ImpactPath = data.SafeGetString("ImpactPath", string.Empty);
		Proc = data.SafeGetString("Proc", "All");
		Slot = data.SafeGetString("Slot", string.Empty);
		Key = data.SafeGetString("Key", string.Empty);
		RGBA = data.SafeGetString("RGBA", string.Empty);
		Position = data.SafeGetString("Position", string.Empty);
		Offset = data.SafeGetString("Offset", string.Empty);
		EaseType = data.SafeGetString("EaseType", "linear");
		Parent = data.SafeGetString("Parent", string.Empty);
		Arc = (float) data.SafeGetDouble("Arc");
		// Speed defaults to 2500 for projectiles; SetAnimationSpeed passes the same field to the
		// rig's bullet time.
		Speed = (float) data.SafeGetDouble("Speed", 2500);
		CanRotate = data.SafeGetBool("CanRotate", true);

		// A present Animations key replaces null with a list; each entry is read as a dictionary
		// and builds one step, in config order.
		if (data.ContainsKey("Animations"))
		{
			Animations = new List<AnimationSequenceAction>();
			
			List<object> objAnimations = data["Animations"] as List<object>;
			foreach(object obj in objAnimations)
			{
				AnimationSequenceAction a = new AnimationSequenceAction();
				a.Initialize(obj as Dictionary<string,object>);
				Animations.Add(a);
			}
		}

		Splash = data.SafeGetBool("Splash", false);
		
		Pattern = data.SafeGetString("Pattern", string.Empty); 
		Origin = data.SafeGetString("Origin", string.Empty);
		ResolveOn = data.SafeGetString("ResolveOn", string.Empty);
		Width = data.SafeGetInt("Width");
		Height = data.SafeGetInt("Height");
		MaxTargets = data.SafeGetInt("MaxTargets", 1);
		Team = data.SafeGetString("Team", "Opponent");
		SortBy = data.SafeGetString("SortBy", string.Empty);
		ProjectileTileExtension = data.SafeGetInt("ProjectileTileExtension");
		SortDir = data.SafeGetString("SortDir", "Ascending");

		// Tag entries are stored through ToString, so non-string config values keep their string
		// form.
		IncludeTags = new List<string>();
		if (data.ContainsKey("IncludeTags"))
		{
			List<object> objIncludeTags = data["IncludeTags"] as List<object>;
			foreach(object obj in objIncludeTags)
			{
				IncludeTags.Add(obj.ToString());
			}
		}
		ExcludeTags = new List<string>();
		if (data.ContainsKey("ExcludeTags"))
		{
			List<object> objExcludeTags = data["ExcludeTags"] as List<object>;
			foreach(object obj in objExcludeTags)
			{
				ExcludeTags.Add(obj.ToString());
			}
		}

		// The set is labelled "Requirements" before its list of requirement entries is loaded.
		if (data.ContainsKey("Requirements"))
		{
			Requirements = new RequirementSet();
			Requirements.RequirementName = "Requirements";
			Requirements.Initialize(data["Requirements"] as List<object>);
		}

		Duration = (float) data.SafeGetDouble("Duration");
		Ticks = data.SafeGetInt("Ticks");
		Scale = (float) data.SafeGetDouble("Scale", 1);
		DurationScale = (float) data.SafeGetDouble("DurationScale", 1);
		TargetAttribute = data.SafeGetString("TargetAttribute", null);
		Value = (float) data.SafeGetDouble("Value");
		Delay = (float) data.SafeGetDouble("Delay");
		CanDodge = data.SafeGetBool("CanDodge", true);
		CanStack = data.SafeGetBool("CanStack", false);
		OnSuccess = data.SafeGetString("OnSuccess", null);
		OnFail = data.SafeGetString("OnFail", null);
		OnImpact = data.SafeGetString("OnImpact", null);
		OnTick = data.SafeGetString("OnTick", null);
		OnComplete = data.SafeGetString("OnComplete", null);
		OnDamage = data.SafeGetString("OnDamage", null);
		OnBlock = data.SafeGetString("OnBlock", null);
	}
		
	/// <summary>
	/// Runs this step for one target: selfEntry is the acting unit and actionEntry the unit the
	/// step applies to. delayed is true only on the re-entry scheduled by the Delay tween, so that
	/// call skips the wait.
	/// </summary>
	public void RunAction(CombatActionComponent actionComp, CombatEntryComponent selfEntry, CombatEntryComponent actionEntry, CombatSequenceParams combatParams, bool delayed = false)
	{
		// Does nothing once the PvP combat has stopped or the combat manager is inactive, which
		// also covers delayed and projectile callbacks that fire later.
		if(!ServiceLocator.PvpManager.IsCombatRunning || !ServiceLocator.CombatManager.isActive)
		{
			return;
		}
		
		// Proc and tag filters run before any delay, so a filtered step never schedules a tween.
		if((Proc != "All" && combatParams.Proc != Proc) || !actionEntry.CheckTargetTags(IncludeTags, ExcludeTags))
			return;

		// With a positive Delay, a 0-to-1 tween of Delay seconds named after the sender starts on
		// the acting unit, and its completion hands RunDelayedAction a closure that re-enters with
		// delayed set to true; this call then returns.
		if(!delayed && Delay > 0)
		{
            TimeoutHandler cb = () => RunAction(actionComp, selfEntry, actionEntry, combatParams, true);
			iTween.ValueTo(selfEntry.gameObject, iTween.Hash("name", combatParams.Sender, "from", 0f, "to", 1f, "time", Delay, "onupdate", "blankUpdate", "onupdatetarget", ServiceLocator.MainGame.gameObject, "oncompletetarget", selfEntry.gameObject, "oncomplete", "RunDelayedAction", "oncompleteparams", cb));
			return;
		}

        // map is null when the active scene is not a PvpMapScene; it is used for top-layer depth,
        // the projectile tile extension and camera shake.
        PvpMapScene map = ServiceLocator.SceneManager.GetActiveScene() as PvpMapScene;
		GameObject actionObject = actionEntry.gameObject;

		// effectsObj defaults to the target and is chosen by Origin: the actor, the target, or the
		// current projectile when one exists, falling back to the target; other Origin values keep
		// the target.
		GameObject effectsObj = actionObject;
		RigComponent rigComp = actionObject.GetComponent<RigComponent>();
		GameObject visualEffect = null;
		string effectName = null;
        ParticleSystem[] particles = null;

		if(Origin == "Self")
		{
			effectsObj = selfEntry.gameObject;
		}
		else if(Origin == "Target")
		{
			effectsObj = actionEntry.gameObject;
		}
		else if(Origin == "Projectile")
		{
			if(Projectile.current != null)
			{
				effectsObj = Projectile.current.gameObject;
			}
			else
			{
				effectsObj = actionEntry.gameObject;
			}
		}
		
		// Parent names a child path under the chosen object, and that child becomes the effects
		// object.
		if(!string.IsNullOrEmpty(Parent))
		{
			effectsObj = effectsObj.transform.Find(Parent).gameObject;
		}
		
		// The position starts at the effects object's world position; Local types start instead
		// from the target's EffectsPos and only adjust its depth.
		Vector3 pos = effectsObj.transform.position;
		if(Type.Contains("Local"))
		{
			pos = actionEntry.EffectsPos;
			// When the actor is on the top layer and the target is not, the effects object's world
			// z is converted to top-layer depth and brought back into that object's local space,
			// so only z changes; fixtures get a fixed z of -10.
			if(selfEntry.isTopLayer && !actionEntry.isTopLayer)
			{
				Vector3 worldPos = effectsObj.transform.position;
				worldPos.z = map.ConvertToTopLayerDepth(worldPos.z);
				pos.z = effectsObj.transform.InverseTransformPoint(worldPos).z;
			}
			else if(actionEntry.IsFixture)
			{
				pos.z = -10f;
			}
		}
		else if(selfEntry.isTopLayer)
		{
			pos.z = selfEntry.gameObject.transform.position.z;
		}

		// Offset is parsed from config text only when set; Move adds it again after taking a slot
		// position.
		Vector3 offset = string.IsNullOrEmpty(Offset) ? Vector3.zero :  Util.ParseVector3FromConfig(Offset);
		pos = pos + offset;
		
		// Key picks the object to act on: "Self" and "Target" name an existing unit, while any
		// other non-empty key names a tracked effect as actor id, template id and key joined by
		// dashes, e.g. "12-7-glow" for actor 12, template 7, key glow.
		if(Key == "Self")
		{
			visualEffect = selfEntry.gameObject;
		}
		else if(Key == "Target")
		{
			visualEffect = actionEntry.gameObject;
		}
		else if(!string.IsNullOrEmpty(Key))
		{
			effectName = selfEntry.EntityId + "-" + actionComp.GetEntityTemplateId() + "-" + Key;
		}

        switch (Type)
        {
            case "FireProjectile":
                {
                    Vector3 target = Vector3.zero;
                    if(string.IsNullOrEmpty(Parent))
                    {
                        target = actionEntry.EffectsPos;
                    }
                    Vector3 altTarget = Vector3.zero;
                    if(ProjectileTileExtension>0)
                    {
                        if(selfEntry.Team.IsOffense)
                        {
                            altTarget = map.GetTilePosition(selfEntry.CurrentTileX + ProjectileTileExtension, selfEntry.CurrentTileY);
                        }
                        else
                        {
                            altTarget = map.GetTilePosition(selfEntry.CurrentTileX - ProjectileTileExtension, selfEntry.CurrentTileY);
                        }
                    }
                    Projectile singleProj = selfEntry.FireProjectile(effectsObj, altTarget, Path, Slot, target, Speed, CanRotate, Arc);
                    // When ImpactPath is set, a global effect plays at the projectile's position
                    // on impact; it is subscribed before the OnImpact handler, so it runs first.
                    if(!string.IsNullOrEmpty(ImpactPath))
                    {
                        singleProj.OnImpactCallback += delegate {
                            ServiceLocator.CombatManager.PlayGlobalFx(ImpactPath, singleProj.transform.position, true);
                        };
                    }
                    // The OnImpact event is bound with fresh params taken from the actor now, not
                    // with this call's proc.
                    singleProj.OnImpactCallback += CreateDelegateForProjectile(OnImpact, actionComp, selfEntry, actionEntry);
                    break;
                }
            case "Chain":
                {
                    // Chain runs the OnSuccess event immediately with the same parameters, so one
                    // step can start another sequence.
                    CombatEvent cevt = actionComp.GetCombatEventByName(OnSuccess);
                    if(cevt != null)
                    {
                        cevt.RunSequence(actionComp, selfEntry, actionEntry, combatParams);
                    }
                    break;
                }
            case "FireProjectileCluster":
                {
                    // A new cluster is fired only when the actor is not already firing one, but
                    // every call still registers its OnImpact callback; Value is truncated to the
                    // cluster count.
                    if(!selfEntry.isFiringProjectileCluster)
                    {
                        selfEntry.FireProjectileCluster((int) Value, effectsObj, Path, ImpactPath,  Slot, CanRotate, Arc);
                    }
                    selfEntry.AddProjectileCallback(CreateDelegateForProjectile(OnImpact, actionComp, selfEntry, actionEntry));
                    break;
                }
            case "Move":
                {
                    // For a named key the effect must be tracked on the target; Self and Target
                    // keys move the unit itself, and with nothing found Move does nothing.
                    if(!string.IsNullOrEmpty(effectName) && actionEntry.VisualEffects.ContainsKey(effectName))
                    {
                        visualEffect = actionEntry.VisualEffects[effectName];
                    }
                    if(visualEffect != null)
                    {
                        if(visualEffect.HasComponent<CombatEntryComponent>())
                        {
                            visualEffect.GetComponent<CombatEntryComponent>().QueueBreakFormation = true;
                        }
                        // With a Slot and an Origin of Self or Target, the destination becomes
                        // that unit's slot world position plus the offset, keeping the moved
                        // object's own z.
                        if(!string.IsNullOrEmpty(Slot))
                        {
                            if(Origin == "Self")
                            {
                                pos = selfEntry.GetSlotWorldPosition(Slot);
                            }
                            else if(Origin == "Target")
                            {
                                pos = actionEntry.GetSlotWorldPosition(Slot);
                            }
                            pos = pos + offset;
                            pos.z = visualEffect.transform.position.z;
                        }
                        // The move tween is named by the actor's id and runs over Duration seconds
                        // with EaseType easing.
                        iTween.MoveTo(visualEffect, iTween.Hash("name", selfEntry.EntityId, "time", Duration, "position", pos,  "easetype", EaseType ));
                    }
                    break;
                }
            case "Rotate":
                {
                    // Rotates the effects object to Value degrees around z over Duration seconds.
                    iTween.RotateTo(effectsObj, iTween.Hash("name", selfEntry.EntityId, "rotation", new Vector3( 0 , 0 , Value), "time", Duration));
                    break;
                }
            case "PlayTweens":
                {
                    // Inactive children are included, and each tweener is rewound before playing
                    // so repeated runs start from the beginning.
                    UITweener[] tweens = effectsObj.GetComponentsInChildren<UITweener>(true);
                    foreach(UITweener t in tweens)
                    {
                        t.ResetToBeginning();
                        t.Play();
                    }
                    break;
                }
            case "PlayParticles":
                {
                    // Inactive particle objects are switched on before they are played.
                    particles = effectsObj.GetComponentsInChildren<ParticleSystem>(true);
                    foreach(ParticleSystem ps in particles)
                    {
                        ps.gameObject.SetActive(true);
                        ps.Play();
                    }
                    break;
                }

		// Spawns the effect on the effects object at pos, passing whether the target faces left,
		// and tracks it on the target under effectName so StopFX, DestroyFX or Move can find it
		// later.
		case "PlayLocalFX":
			visualEffect = ServiceLocator.CombatManager.PlayLocalFx(effectsObj, Path, pos, true, !actionEntry.IsFacingRight);
			if(effectName != null)
			{
				actionEntry.AddVisualEffect(effectName, visualEffect);
			}
			// With a Slot on a character controller, a child component pins the effect to that
			// bone, tracking only position when CanRotate is false and staying shown on hidden
			// bones.
			if(!string.IsNullOrEmpty(Slot) && effectsObj.HasComponent<JuiceboxCharacterController>())
			{
				JuiceboxCharacterControllerChild child = visualEffect.AddComponent<JuiceboxCharacterControllerChild>();
				child.BoneID = Slot;
				child.OnlyTrackPosition = !CanRotate;
				child.ShowOnHiddenBones = true;
			}
			// A Scale other than 1 multiplies each particle system's start size, e.g. 0.5 halves
			// it.
			if(Scale != 1)
			{
				particles = visualEffect.GetComponentsInChildren<ParticleSystem>(true);
				foreach(ParticleSystem ps in particles)
				{
					ps.startSize = ps.startSize * Scale;
				}
			}
			break;
            case "PlayLocalSound":
                // The sound uses the effects object's audio position rather than the computed pos.
                ServiceLocator.CombatManager.PlayLocalSound(effectsObj, Path, effectsObj.GetAudioPosition());
                break;
            case "StopLocalSound":
                ServiceLocator.CombatManager.StopLocalSound(effectsObj, Path, pos);
                break;
            case "PlayGlobalFX":
                {
                    // A Slot replaces pos with the target's slot world position, dropping the
                    // offset and depth adjustments made above.
                    if(!string.IsNullOrEmpty(Slot))
                    {
                        pos = actionEntry.GetSlotWorldPosition(Slot);
                    }
                    visualEffect = ServiceLocator.CombatManager.PlayGlobalFx(Path, pos, true, !actionEntry.IsFacingRight);
                    if(effectName != null)
                    {
                        actionEntry.AddVisualEffect(effectName, visualEffect);
                    }
                    if(Scale != 1)
                    {
                        particles = visualEffect.GetComponentsInChildren<ParticleSystem>(true);
                        foreach(ParticleSystem ps in particles)
                        {
                            ps.startSize = ps.startSize * Scale;
                        }
                    }
                    break;
                }
            case "StopFX":
                {
                    // StopFX and DestroyFX both remove the tracked effect named from Key; they
                    // differ only in the flag, true here and false for DestroyFX.
                    actionEntry.RemoveVisualEffect(effectName, true);
                    break;
                }
            case "DestroyFX":
                {
                    actionEntry.RemoveVisualEffect(effectName, false);
                    break;
                }
            case "PulseColor":
                {
                    // Sets the silhouette colour from RGBA, then runs two half-Duration tweens
                    // feeding UpdatePulseColor, 0 to 1 and then 1 to 0 after a half-Duration
                    // delay; a Duration of 1 gives a 0.5 s rise and a 0.5 s fall.
                    if(rigComp != null && !string.IsNullOrEmpty(RGBA))
                    {
                        rigComp.SkeletonController.SilhouetteColor = Util.ParseColorFromConfig(RGBA);
                        iTween.ValueTo(rigComp.gameObject, iTween.Hash("from", 0f, "to", 1f, "time", Duration / 2f, "onupdate", "UpdatePulseColor"));
                        iTween.ValueTo(rigComp.gameObject, iTween.Hash("from", 1f, "to", 0f, "time", Duration / 2f, "delay", Duration / 2f, "onupdate", "UpdatePulseColor"));
                    }
                    break;
                }
            case "PlayAnimation":
                {
                    if(rigComp != null && !string.IsNullOrEmpty(Key))
                    {
                        rigComp.PlayAnimationWithSpineName(Key, false, true, true, false);
                    }
                    break;
                }
            case "PlayAnimationSequence":
                {
                    // Steps are copied so the configured list is never modified; a non-zero
                    // DurationScale sets the copy's Duration to the actor's trait value times the
                    // scale, e.g. trait 4 and scale 0.5 give 2.
                    if(rigComp != null && Animations != null)
                    {
                        List<AnimationSequenceAction> copiedSeq = new List<AnimationSequenceAction>();
                        foreach(AnimationSequenceAction a in Animations)
                        {
                            AnimationSequenceAction clone = a.Copy();
                            if(clone.DurationScale != 0)
                            {
                                clone.Duration = selfEntry.GetTraitValue(combatParams.Trait) * clone.DurationScale;
                            }
                            copiedSeq.Add(clone);
                        }
                        rigComp.PlayAnimationSequence(copiedSeq);
                    }
                    break;
                }
            case "SetAnimationSpeed":
                {
                    if(rigComp != null)
                    {
                        rigComp.BulletTime(Speed, 0.2f);
                    }
                    break;
                }
            case "FadeOut":
                {
                    // Rigged objects fade through the rig; others fade through TweenUtil on the
                    // target object, not on effectsObj.
                    if(rigComp != null)
                    {
                        rigComp.FadeOut(Duration, 0);
                    }
                    else
                    {
                        TweenUtil.FadeOut(actionObject, Duration, 0, null);
                    }
                    break;
                }
            case "FadeIn":
                {
                    if(rigComp != null)
                    {
                        rigComp.FadeIn(Duration);
                    }
                    else
                    {
                        TweenUtil.FadeIn(actionObject, Duration, 0, null);
                    }
                    break;
                }
            case "PlayDefaultAnimation":
                {
                    rigComp.PlayDefaultAnimation();
                    break;
                }
            case "StartBulletTime":
                {
                    // Bullet time is started and ended only for offense units.
                    if(selfEntry.Team.IsOffense)
                    {
                        ServiceLocator.CombatManager.StartBulletTime(selfEntry);
                    }
                    break;
                }
            case "EndBulletTime":
                {
                    if(selfEntry.Team.IsOffense)
                    {
                        ServiceLocator.CombatManager.EndBulletTime(selfEntry);
                    }
                    break;
                }
            case "ShakeCamera":
                {
                    map.ShakeCamera(Value, Duration);
                    break;
                }
            case "CheckRequirements":
                {
                    // The requirement context describes the target, not the actor, under HeroData,
                    // HeroID and Entry; passing runs OnSuccess and failing runs OnFail.
                    var reqContext = new Dictionary<string,object>();
                    reqContext["HeroData"] = actionEntry.Data;
                    reqContext["HeroID"] = actionEntry.EntityId;
                    reqContext["Entry"] = actionEntry;
                    if(Requirements.CheckRequirements(reqContext))
                    {
                        CombatEvent cevt = actionComp.GetCombatEventByName(OnSuccess);
                        if(cevt != null)
                        {
                            cevt.RunSequence(actionComp, selfEntry, actionEntry, combatParams);
                        }
                    }
                    else
                    {
                        CombatEvent cevt = actionComp.GetCombatEventByName(OnFail);
                        if(cevt != null)
                        {
                            cevt.RunSequence(actionComp, selfEntry, actionEntry, combatParams);
                        }
                    }
                    break;
                }
            case "CombatResolution":
                {
                    // On success, OnSuccess runs and the target's health bar refreshes, plus the
                    // actor's when they differ, since life steal, heals and life swap can change
                    // the actor's health.
                    if(ResolveCombatAction(actionComp, selfEntry, actionEntry, combatParams))
                    {
                        CombatEvent cevt = actionComp.GetCombatEventByName(OnSuccess);
                        if(cevt != null)
                        {
                            cevt.RunSequence(actionComp, selfEntry, actionEntry, combatParams);
                        }

                        ServiceLocator.CombatManager.UpdateIndividualHealth(actionEntry.EntityId, actionEntry.HealthBar.gameObject, combatParams.IsCritical);
                        if(actionEntry != selfEntry)
                        {
                            ServiceLocator.CombatManager.UpdateIndividualHealth(selfEntry.EntityId, selfEntry.HealthBar.gameObject, combatParams.IsCritical);
                        }
                    }
                    else
                    {
                        CombatEvent cevt = actionComp.GetCombatEventByName(OnFail);
                        if(cevt != null)
                        {
                            cevt.RunSequence(actionComp, selfEntry, actionEntry, combatParams);
                        }
                    }
                    break;
                }
            case "EndAction":
                {
                    selfEntry.OnCombatActionEnd();
                    break;
                }
        }
	}

    /// <summary>
    /// Builds a projectile-impact callback. Sender and trait are captured from the actor when the
    /// callback is built, not when it fires, and Proc is left null, so IsCritical is false and only
    /// "All"-proc steps of that event pass.
    /// </summary>
    public TimeoutHandler CreateDelegateForProjectile(string combatEventId, CombatActionComponent actionComp, CombatEntryComponent selfEntry, CombatEntryComponent actionEntry)
    {
        CombatSequenceParams combatParams = new CombatSequenceParams();
        combatParams.Sender = selfEntry.ProjectileSenderId;
        combatParams.Trait = selfEntry.CurrentTrait;
        return delegate 
        {
            // The event is looked up when the callback fires; if the lookup returns null nothing
            // runs.
            CombatEvent cevt = actionComp.GetCombatEventByName(combatEventId);
            if(cevt != null)
            {
                cevt.RunSequence(actionComp, selfEntry, actionEntry, combatParams);
            }
        };
    }
		
	/// <summary>
	/// Applies Effect from selfEntry to targetEntry and reports whether it took hold; an
	/// unrecognised Effect returns false. value is Value when non-zero, otherwise the actor's trait
	/// value, and most effects multiply it by Scale.
	/// </summary>
	public bool ResolveCombatAction(CombatActionComponent actionComp, CombatEntryComponent selfEntry, CombatEntryComponent targetEntry, CombatSequenceParams combatParams)
	{
		Dictionary<string, float> stats = selfEntry.GetStats();
		float value = (Value != 0 ? Value : selfEntry.GetTraitValue(combatParams.Trait));

		MasterTuningComponent tuner = MasterTuningComponent.Instance;
		if(Effect == "Damage" || Effect == "TraitDamage")
		{
			Dictionary<string, float> targetStats = targetEntry.GetStats();

			if(CanDodge)
			{
				// The target's Dodge over DODGEMod is the dodge probability, e.g. Dodge 20 with
				// DODGEMod 100 gives a threshold of 0.8, so a roll above 0.8 dodges and returns
				// false.
				float dodgeChance = 1 - targetStats["Dodge"] / (float) tuner.DODGEMod;
				float dodgeRandom = Util.CombatRandom.NextFloat(0,1,null);
				if(dodgeRandom > dodgeChance)
				{
					targetEntry.OnDodge();
					return false;
				}
			}

			// Immunity matching the action's attribute blocks the hit through the matching
			// immunity status effect, returning false before any damage is rolled.
			if(actionComp.CombatAttribute == "Magic" && targetEntry.IsImmuneToMagic)
			{
				targetEntry.StatusEffects["MagicImmunity"].OnBlock();
				return false;
			}
			else if(actionComp.CombatAttribute == "Physical" && targetEntry.IsImmuneToPhysical)
			{
				targetEntry.StatusEffects["PhysicalImmunity"].OnBlock();
				return false;
			}

			float damage = 0f;
			float offset = 0f;
			float critFactor = 1f;
			if(combatParams.IsCritical)
			{
				critFactor = (float) tuner.CRITICALMultiplier;
			}

			// A TargetAttribute that is neither "PhysicalAttack" nor "MagicPower", including the
			// null default, leaves damage at zero.
			if(TargetAttribute == "PhysicalAttack")
			{
				if(Effect == "TraitDamage")
				{
					damage = value;
				}
				else
				{
					damage = stats["PhysicalAttack"];
				}
				damage = ServiceLocator.BuffManager.BuffEntryAttribute(selfEntry, "PhysicalAttack", damage);
				// Mitigation is armor minus penetration, floored at 0, divided by ARMORMod,
				// square-rooted and scaled by ARMORFactor, then buffed; e.g. armor 50, penetration
				// 10, ARMORMod 100 and ARMORFactor 0.5 give sqrt(0.4)*0.5 ≈ 0.32, removing about
				// 32% of damage.
				offset = Mathf.Sqrt(Math.Max(0, targetStats["Armor"] - stats["ArmorPenetration"]) / (float) tuner.ARMORMod)* (float) tuner.ARMORFactor;
				offset = ServiceLocator.BuffManager.BuffEntryAttribute(targetEntry, "Armor", offset);
			}
			else if(TargetAttribute == "MagicPower")
			{
				if(Effect == "TraitDamage")
				{
					damage = value;
				}
				else
				{
					damage = stats["MagicPower"];
				}	
				damage = ServiceLocator.BuffManager.BuffEntryAttribute(selfEntry, "MagicPower", damage);
				// Magic mitigation follows the same formula using MagicResistance,
				// SpellPenetration and the magic tuning values.
				offset = Mathf.Sqrt(Math.Max(0, targetStats["MagicResistance"] - stats["SpellPenetration"]) / (float) tuner.MAGICRESISTANCEMod) * (float) tuner.MAGICRESISTANCEFactor;
				offset = ServiceLocator.BuffManager.BuffEntryAttribute(targetEntry, "MagicResistance", offset);
			}
			
            // Damage is rolled to 80–100%, reduced by the mitigation fraction, multiplied by the
            // crit factor and Scale, then truncated; e.g. 100 rolled to 90 with offset 0.25, crit
            // 1.5 and Scale 1 gives (90-22.5)*1.5 = 101.
            float r1 = Util.CombatRandom.NextFloat(0.8f, 1f);
			damage = damage * r1;
			int finalDamage = (int) (((damage - (damage * offset)) * critFactor) * Scale);
			
			// On a successful hit the actor is notified and, unless this is splash, heals itself
			// by its LifeSteal stat truncated to int, a flat amount rather than a share of the
			// damage.
			bool success = targetEntry.Team.DamageEntry(targetEntry, selfEntry, finalDamage, combatParams.IsCritical, actionComp.IsAbility);
            if(success)
            {
                selfEntry.OnDealtDamage(actionComp, this, targetEntry);
                if(!Splash)
                {
                    selfEntry.Team.HealEntry(selfEntry, selfEntry, (int)stats["LifeSteal"]);
                }
            }
			return success;
		}
		
		if(Effect == "Heal")
		{
			// Heal adds HealingPower/HEALINGMod of the base, then rolls 80–100% and applies Scale;
			// e.g. value 100, HealingPower 50 and HEALINGMod 100 give 150, then 120 to 150 after
			// the roll.
			float healPts = value + value * (stats["HealingPower"] / (float) tuner.HEALINGMod);
			float r2 = Util.CombatRandom.NextFloat(0.8f, 1f);
			healPts = healPts * r2;
			healPts = healPts * Scale;
			return targetEntry.Team.HealEntry(targetEntry, selfEntry, (int) healPts);
		}
		
		if(Effect == "AddWard")
		{
            // Ward and energy add value times Scale, truncated to int.
            float points = value * Scale;
			return targetEntry.Team.ApplyEntryWard(targetEntry, (int) points);
		}
		
		if(Effect == "AddEnergy")
		{
            float points = value * Scale;
			return targetEntry.Team.AddEnergy(targetEntry, (int) points);
		}

		if(Effect == "Revive")
		{
            // Revive passes value times Scale as a health percentage without truncation.
            float hpPercent = value * Scale;
			return targetEntry.Team.ReviveEntry(targetEntry, selfEntry, hpPercent);
		}
		
		if(Effect == "Kill")
		{
			return targetEntry.Team.KillEntry(targetEntry, selfEntry);
		}

		if(Effect == "AddStatusEffect")
		{
			return targetEntry.Team.AddStatusEffect(targetEntry.EntityId, selfEntry, combatParams.Trait, actionComp, this);
		}

		if(Effect == "RemoveStatusEffect")
		{
			return targetEntry.Team.RemoveStatusEffect(targetEntry.EntityId, this);
		}

		if(Effect == "ClearNegativeStatusEffect")
		{
			bool success = targetEntry.Team.ClearNegativeStatusEffects(targetEntry.EntityId, this);
			return success;
		}
		
		if(Effect == "LifeSwap")
		{
            // LifeSwap damages the target by its lead over the actor and heals the actor by that
            // gap times factor; otherwise the target takes the actor's full health as damage and
            // the actor heals by the target's health times factor. E.g. actor 30, target 80,
            // factor 1: the target takes 50 and the actor heals 50. It returns true whatever the
            // team calls report.
            float factor = value * Scale;
            int selfHP = ServiceLocator.CombatManager.round.GetHealth(selfEntry.EntityId);
            int targetHP = ServiceLocator.CombatManager.round.GetHealth(targetEntry.EntityId);
            if(targetHP > selfHP)
            {
                int diff = targetHP - selfHP;
                targetEntry.Team.DamageEntry(targetEntry, selfEntry, diff, false, actionComp.IsAbility);
                targetEntry.Team.HealEntry(selfEntry, selfEntry, (int) (diff * factor));
            }
            else
            {
                targetEntry.Team.DamageEntry(targetEntry, selfEntry, selfHP, false, actionComp.IsAbility);
                targetEntry.Team.HealEntry(selfEntry, selfEntry, (int) (targetHP * factor));
            }
            return true;
		}

        return false;
	}

	/// <summary>
	/// A step counts as targeting only when Pattern is non-empty.
	/// </summary>
	public bool HasTargeting()
	{
		return !string.IsNullOrEmpty(Pattern);
	}
}
