/*
 * Runs scripted UI tutorials: a script is an entity template whose UIHookComponent holds an
 * ordered array of hooks, and currentHookIdx points at the one being processed. QueueHooks selects
 * a script and calls PumpScriptedUI, which checks whether the hook can already be skipped, then
 * performs it at once or after its delay through ReallyPumpScript. A hook that completes advances
 * the index, and some hooks chain straight into the next pump. The "EndOn" hooks do nothing when
 * pumped; they wait for outside code to call the matching Try method, which runs HandleScriptEnd.
 * TryHookSkip jumps ahead when a hook's skip condition is met in play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class UIHookManager : MonoBehaviour {
	public const string FTUE_LEVEL_HERO_STEP			= "e_uxscript_level_hero";

	/* Variables */
	public string					currentScriptEtID;
	/// <summary>
	/// Position in the current script's UIHooks array. QueueHooks and HandleScriptEnd reset it to
	/// 0; hook completion, SelectFixture, TryForceNextRush and TryHookSkip advance it. Every reader
	/// checks it against UIHooks.Length first, except ReallyPumpScript.
	/// </summary>
	protected int					currentHookIdx;
	/// <summary>
	/// When true, BreakChainIfNecessary may abandon the script, the arrow from SpotlightUI gets a
	/// false second argument, and the fixture spotlights do not call ForceFixtureInteraction.
	/// </summary>
	public bool						CurrentScriptCanBeCancelled = false;
	/// <summary>
	/// Object currently under a spotlight, either a UI button or a highlighted fixture.
	/// ReallyPumpScript clears it when a non-spotlight hook completes; TryHookSkip and
	/// BreakChainIfNecessary clear it as well.
	/// </summary>
	public GameObject				SpotlightedUI = null;
	/// <summary>
	/// Set only while the SelectFixture coroutine waits a frame, so any PumpScriptedUI call in that
	/// window returns without acting on a hook that is about to change.
	/// </summary>
	protected bool					ignorePump;


    /// <summary>
    /// Starts a script from its first hook. The fields are reset before the first pump, so a script
    /// still running is simply replaced without running its end handling.
    /// </summary>
    public void QueueHooks(string entityTemplateId, bool canBeCancelled=false)
    {
        currentScriptEtID = entityTemplateId;
        CurrentScriptCanBeCancelled = canBeCancelled;
        // Logged before anything else, so a start is counted even if the script then finds no
        // hooks.
        ServiceLocator.Stats.Count("ui", "script_start", currentScriptEtID);
        currentHookIdx = 0;
        ignorePump = false;
		JB.StartUXScriptMilestone (entityTemplateId);

		// start delaying transaction flush until we have completed this ux script
		ServiceLocator.TransactionManager.WaitForExplicitFlush = true;
		PumpScriptedUI();
    }

    /* Getters */
    public string CurrentScriptEtID {
        get { return currentScriptEtID; }
    }

    /* Functions */
    public bool IsRunningHook() {
        // HandleScriptEnd sets the ID to String.Empty and BreakChainIfNecessary sets it to null;
        // both read as "not running" here.
        return (!String.IsNullOrEmpty(currentScriptEtID));
    }

	public bool IsUISpotlighted() {
		return (SpotlightedUI != null);
	}

    public bool IsFixtureSpotlighted()
    {
        // True only when the spotlit object carries an InteractionController or an
        // ExcavateInteractionController, meaning a map fixture rather than a HUD button.
        return (SpotlightedUI != null && (SpotlightedUI.HasComponent<InteractionController>() || SpotlightedUI.HasComponent<ExcavateInteractionController>()));
    }

	/// <summary>
	/// Only reports whether the current hook is an EndOnCollect; it does not compare the target and
	/// does not advance. TryEndOnCollect does the actual ending.
	/// </summary>
	public bool IsEndOnCollectPending() {
		if (String.IsNullOrEmpty(currentScriptEtID)) {
			return false;
		}
		
		GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);

		UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
		if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
			return false;
		}
		
		UIHookElement hook = hookComp.UIHooks[currentHookIdx];
		
		string target = Util.ParseTarget(hook.HookTarget);
		if (hook.HookType == "EndOnCollect") {
			return true;
		}
		
		return false;
	}

    /// <summary>
    /// Main driver, called by QueueHooks and again by outside code whenever the game wants the
    /// script to move on. Returns with no effect when no script is running, while the SelectFixture
    /// coroutine is in its frame wait, or when the index is past the last hook.
    /// </summary>
    public void PumpScriptedUI() {
        if (string.IsNullOrEmpty(currentScriptEtID) || ignorePump) { return; }
        
        GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);

        if (scriptDef == null || !scriptDef.HasComponent<UIHookComponent>()) {
            GameLog.error("Attempted to pump UIHook on " + currentScriptEtID + " but no hooks were found");
            return;
        }
        UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
        if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
            return;
        }
        UIHookElement hook = hookComp.UIHooks[currentHookIdx];

        // A FixtureSelected hook is skipped at once when the player already has an interactive
        // fixture selected, so the script does not point at something already done.
        if (hook.HookSkipType == "FixtureSelected") {
            MapScene activeMap = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
            if (activeMap != null && activeMap.SelectedFixture != null && activeMap.SelectedFixture.HasComponent<InteractionController>()) {
                int prevHookIdx = currentHookIdx;
                string prevScriptEtID = currentScriptEtID;
                this.TryFixtureSelectSkip(activeMap.SelectedFixture.GetComponent<InteractionController>().EntityTemplateId);
                // A skip that moved on has already pumped the next hook itself.
                if (currentHookIdx != prevHookIdx || currentScriptEtID != prevScriptEtID) {
                    return;
                }
                // The skip may have left the index unchanged but the bounds are rechecked before
                // re-reading the hook, mirroring the guard above.
                if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
                    return;
                }
                hook = hookComp.UIHooks[currentHookIdx];
            }
        }
        else if (hook.HookSkipType == "TimerComplete") {
            MapScene activeMap = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
            if (activeMap != null) {
                GameObject fixtureGO = activeMap.GetFixtureByEntityTemplateId(hook.HookSkipTarget);
                // The skip is tried only after the target fixture's progress bar has stopped, i.e.
                // its timer has run out.
                if (fixtureGO != null && fixtureGO.HasComponent<InteractionController>() && !fixtureGO.GetComponent<InteractionController>().IsProgressBarActive()) {
                    int prevHookIdx = currentHookIdx;
                    string prevScriptEtID = currentScriptEtID;
                    this.TryTimerCompleteSkip(hook.HookSkipTarget);
                    // A skip that moved on has already pumped the next hook itself.
                    if (currentHookIdx != prevHookIdx || currentScriptEtID != prevScriptEtID) {
                        return;
                    }
                    if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
                        return;
                    }
                    hook = hookComp.UIHooks[currentHookIdx];
                }
            }
        }

        // Immediately handle the hook, if the hook isn't ready we'll just try again later
        if (hook.HookDelay == 0)
        {
            // Zero-delay hooks bypass the readiness check below. Hook types not listed in
            // ReallyPumpScript's switch, such as EndOnCollect, then simply do nothing there and
            // wait for their Try method.
            ReallyPumpScript();
            return;
        }

        // See if we're ready to pump, and add the delay
        bool canColor = false;
        // canColor means "the hook can be performed now". If it stays false nothing is scheduled,
        // and the hook only runs when something calls PumpScriptedUI again. Hook types missing
        // from this switch also leave it false.
        string hookTarget = Util.ParseTarget(hook.HookTarget);
        switch (hook.HookType) {
            case "CloseAllPopups":
            case "DisplayUIHint":
            case "FlyupText":
            case "SelectFixture":
                canColor = true;
                break;
            case "SpotlightUI":
                // HookNumClicks of 0 or less is raised to 1, e.g. 0 becomes Math.Max(1, 0) = 1.
                canColor = CanSpotlightUI(hookTarget, Math.Max(1, hook.HookNumClicks));
                break;
            case "FocusFixture":
            case "SpotlightFixture":
            case "SpotlightAndFocusFixture":
                canColor = CanSpotlightFixture(hookTarget);
                break;
            case "ForceNextRush": 
            case "EndOnUIClose": 
            case "EndOnUIClick": 
			// These wait for TryForceNextRush or the TryEndOn methods, so a delay on them is never
			// scheduled.
			case "EndOnFixturePlace":
                // These are handled elsewhere
                return;
        }

        if (canColor)
        {
            // The callback is named by string, so renaming ReallyPumpScript must update this
            // literal. The hook index is not captured; the callback acts on whatever hook is
            // current when the delay expires.
            iTween.DelayedCall(this.gameObject, (float)hook.HookDelay, "ReallyPumpScript");
        }
    }

    /// <summary>
    /// Performs the current hook and, when it reports completion, advances the index. It does no
    /// null or bounds checks, relying on PumpScriptedUI having just validated the script and index.
    /// </summary>
    protected void ReallyPumpScript() {
        GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);
        UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
        UIHookElement hook = hookComp.UIHooks[currentHookIdx];

        // Stays false for hook types the switch does not handle, leaving the index where it is.
        bool isComplete = false;

        string hookTarget = Util.ParseTarget(hook.HookTarget);
        switch (hook.HookType) {
            case "CloseAllPopups":
                isComplete = true;
                ServiceLocator.UIManager.CloseAllPopups(true);
                break;
            case "FlyupText":
                isComplete = true;
                ServiceLocator.UIManager.ShowFlyupText(JB.Loc(hookTarget).ApplyMacros(), FlyupTextBehavior.DEFAULT, "FlyupText", 0.0f);
                break;
            case "DisplayUIHint":
                isComplete = this.DisplayUI(hookTarget);
                break;
            case "SelectFixture":
                // The coroutine advances the index and pumps by itself after a frame, so the
                // completion logic below must not run for it.
                StartCoroutine(SelectFixture(hookTarget));
                return;
            case "FocusFixture":
                isComplete = FocusFixture(hookTarget);
                break;
            case "SpotlightUI":
                if (hookTarget == "Shop_e_building_house_int_train_00") {
                    // Assigned on the hook object itself before it is passed to SpotlightUI, so
                    // this Y offset is what the arrow receives for that target.
                    hook.HookYOffset = 80;
                }
                // Completion here means the arrow was attached, not that the button was clicked;
                // the click is expected to be handled by a following hook.
                isComplete = this.SpotlightUI(hookTarget, Math.Max(1, hook.HookNumClicks), hook.HookArrowOrientation, hook.HookYOffset);
                GameLog.SessionLog("Spotlighting " + hookTarget);
                break;
            case "SpotlightFixture":
                isComplete = this.SpotlightFixture(hookTarget);
                GameLog.SessionLog("Spotlighting " + hookTarget);
                break;
            case "SpotlightAndFocusFixture":
                isComplete = this.SpotlightAndFocusFixture(hookTarget);
                GameLog.SessionLog("Spotlighting " + hookTarget);
                break;
            case "ForceNextRush": 
            case "EndOnUIClose": 
            case "EndOnUIClick": 
			case "EndOnFixturePlace":
                return;
        }

        if (isComplete) {
            // The spotlight hooks have just set SpotlightedUI and must keep it; every other
            // completed hook drops any earlier spotlight.
            if (hook.HookType != "SpotlightUI" && hook.HookType != "SpotlightAndFocusFixture" && hook.HookType != "SpotlightFixture") {
                this.SpotlightedUI = null;
            }
            ++currentHookIdx;

            // Attempt to pump the next hook immediately after FlyupText or before DisplayUIHint types to fix an issue with the order of hooks
            if (hook.HookType == "FlyupText") {
                // Chains straight on after a flyup. If the next hook has a delay it is scheduled
                // rather than run at once.
                this.PumpScriptedUI();
            }
            else if (currentHookIdx < hookComp.UIHooks.Length) {
                hook = hookComp.UIHooks[currentHookIdx];
                if (hook.HookType == "DisplayUIHint") {
                    this.PumpScriptedUI();
                }
            }
        }
    }

    /// <summary>
    /// Uses the town HUD's tip when the HUD is active, otherwise a tooltip. Always returns true, so
    /// DisplayUIHint hooks complete on their first attempt.
    /// </summary>
    protected bool DisplayUI(string target) {
        if (ServiceLocator.UIManager.TownHUD != null && ServiceLocator.UIManager.TownHUD.gameObject.activeSelf)
        {
            ServiceLocator.UIManager.TownHUD.ShowHUDTip(target);
        }
        else
        {
            Tooltip.Show(JB.Loc(target).ApplyMacros(), null, 0f, false);
        }
        return true;
    }

    /// <summary>
    /// Readiness test for SpotlightUI that mirrors the search in SpotlightUI without changing
    /// anything. With no popup open it looks in the map HUD and then in the context-menu root under
    /// the HUD UI root; with a popup open it looks only inside that popup. The target counts only
    /// if it has a UIButton.
    /// </summary>
    protected bool CanSpotlightUI(string target, int numClicks) {
        GameObject spotlightTarget = null;
        bool isInPopup = false;
        if (ServiceLocator.UIManager.CurrentPopup == null) {
            MapScene activeMap = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
            spotlightTarget = Util.FindGameObjectRecursively(activeMap.HUD.transform, target);

            // can also look in the help request popup
            if (spotlightTarget == null)
            {
                GameObject helpRequestPopup = Util.FindGameObjectRecursively(ServiceLocator.HUDUIRoot, "ContextMenuRoot(Clone)");
                if (helpRequestPopup != null)
                    spotlightTarget = Util.FindGameObjectRecursively(helpRequestPopup.transform, target);
            }
        }
        else {
            spotlightTarget = Util.FindGameObjectRecursively(ServiceLocator.UIManager.CurrentPopup.transform, target);
            isInPopup = true;
        }

        if (spotlightTarget != null && spotlightTarget.HasComponent<UIButton>()) {
            return true;
        }

        GameLog.warn("FTUE Step Wanted To Target " + target + " But it could not be found!");
        return false;
    }

    /// <summary>
    /// Ready only when no popup is open, the map's persistent fixtures include one whose template
    /// ID or Inherits value equals the target, and the active scene is a MapScene.
    /// </summary>
    protected bool CanSpotlightFixture(string target) {
        if (ServiceLocator.UIManager.CurrentPopup == null) {
            foreach (KeyValuePair<string, EntityPersistentData> kvp in GameState.Map.Fixtures) {
                if (kvp.Value.EntityTemplateId == target || kvp.Value.Inherits == target) {
                    MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
                    if (map != null) {
                        return true;
                    }
                }
            }
        }

        GameLog.warn("FTUE Step Wanted To Target Fixture " + target + " But it could not be found!");
        return false;
    }

    /// <summary>
    /// Uses the same search order as CanSpotlightUI. On success it clears the HUD tip and tooltip,
    /// attaches the arrow, and records the button in SpotlightedUI; it returns false with no side
    /// effects when no UIButton target is found.
    /// </summary>
    protected bool SpotlightUI(string target, int numClicks, int arrowOrientation=0, int arrowYOffset=0) {
        GameObject spotlightTarget = null;
        bool isInPopup = false;
        if (ServiceLocator.UIManager.CurrentPopup == null) {
            MapScene activeMap = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
            spotlightTarget = Util.FindGameObjectRecursively(activeMap.HUD.transform, target);
            if (spotlightTarget == null)
            {
                // can also look in the help request popup
                GameObject helpRequestPopup = Util.FindGameObjectRecursively(ServiceLocator.HUDUIRoot, "ContextMenuRoot(Clone)");
                if (helpRequestPopup != null)
                    spotlightTarget = Util.FindGameObjectRecursively(helpRequestPopup.transform, target);
            }
            else
            {
                // Slightly evil HACK to make sure the arrow is visible
                activeMap.DeselectActiveFixture(true);
            }
        }
        else {
            spotlightTarget = Util.FindGameObjectRecursively(ServiceLocator.UIManager.CurrentPopup.transform, target);
            isInPopup = true;
        }

        if (spotlightTarget != null && spotlightTarget.HasComponent<UIButton>()) {
            if (ServiceLocator.UIManager.TownHUD != null) {
                ServiceLocator.UIManager.TownHUD.HideHUDTip();
            }
            Tooltip.Hide();

            // The second argument is true only when no PvP combat is running and the script cannot
            // be cancelled.
            spotlightTarget.GetComponent<UIButton>().AttachSpotlightArrow(numClicks, !ServiceLocator.PvpManager.IsCombatRunning && !CurrentScriptCanBeCancelled, arrowOrientation, arrowYOffset);

            // Only done for targets found inside a popup.
            if (isInPopup && ServiceLocator.UIManager.CurrentPopup.transform.Find("ClickInterceptor(Clone)") != null) {
                // Turn off ClickOutside while we're spotlighting within a UIPopup
                ServiceLocator.UIManager.CurrentPopup.transform.Find("ClickInterceptor(Clone)").gameObject.GetComponent<UIButton>().enabled = false;
            }

            // Recorded so BreakChainIfNecessary, TryHookSkip and IsUISpotlighted can later find
            // and release this button.
            SpotlightedUI = spotlightTarget;
            if (ServiceLocator.UIManager.TownHUD != null) {
                ServiceLocator.UIManager.TownHUD.EnableHUDInteraction();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Spotlights the first fixture, in dictionary iteration order, whose template ID or Inherits
    /// value matches. Returns true once a MapScene is active even if HighlightFixture returned
    /// null; returns false when a popup is open or nothing matches.
    /// </summary>
    protected bool SpotlightFixture(string target) {
        if (ServiceLocator.UIManager.CurrentPopup == null) {
            foreach (KeyValuePair<string, EntityPersistentData> kvp in GameState.Map.Fixtures) {
                if (kvp.Value.EntityTemplateId == target || kvp.Value.Inherits == target) {
                    MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
                    if (map != null) {
                        if (ServiceLocator.UIManager.TownHUD != null) {
                            ServiceLocator.UIManager.TownHUD.HideHUDTip();
                        }

                        // Clears the current selection before highlighting, so only the spotlit
                        // fixture is picked out.
                        map.DeselectActiveFixture(true);
                        SpotlightedUI = map.HighlightFixture(kvp.Key, true, true);
                        if (SpotlightedUI != null) {
                            InteractionController ic = SpotlightedUI.GetComponent<InteractionController>();
                            if (ic != null)
                            {
                                ic.RefreshChildInteractions();
                                // The controller's child interactions are refreshed and it is made
                                // interactive so the spotlit fixture can still be clicked.
                                ic.SetInteractive(true);
                            }
                        }
                        if (!CurrentScriptCanBeCancelled) {
                            // For a script that cannot be cancelled, interaction is forced onto
                            // this fixture key.
                            map.ForceFixtureInteraction(kvp.Key);
                        }
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Clears any fixture highlight on the active map; does nothing when the active scene is not a
    /// MapScene.
    /// </summary>
    public void ClearMapArrowIfRelevant() {
        MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
        if (map != null) {
            map.ClearHighlightedFixture();
        }
    }

    /// <summary>
    /// Abandons a cancellable script when the player acts on some object other than the spotlit
    /// one. The ID is set to null directly, so none of HandleScriptEnd's counters, transaction or
    /// triggers run, and currentHookIdx is left for the next QueueHooks to reset.
    /// </summary>
    public void BreakChainIfNecessary(GameObject go) {
        // This handles the case where a UI is being spotlit and you somehow achieve the same goal elsewhere
        if (CurrentScriptCanBeCancelled && go != null && SpotlightedUI != null && SpotlightedUI != go) {
            currentScriptEtID = null;
            ClearMapArrowIfRelevant();
            if (SpotlightedUI != null) {
                UIButton ub = SpotlightedUI.GetComponent<UIButton>();
                if (ub != null) {
                    // Only UI buttons carry an arrow; fixture spotlights skip this step and are
                    // cleared by ClearMapArrowIfRelevant above.
                    ub.DetatchSpotlightArrow();
                }
                if (SpotlightedUI != null) {
                    InteractionController ic = SpotlightedUI.GetComponent<InteractionController>();
                    // SpotlightedUI is cleared before the refresh below, so the controller is
                    // refreshed with no spotlight recorded.
                    SpotlightedUI = null;
                    if (ic != null)
                    {
                        ic.RefreshChildInteractions();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same as SpotlightFixture, plus focusing the map on the fixture before any forced
    /// interaction.
    /// </summary>
    protected bool SpotlightAndFocusFixture(string target) {
        if (ServiceLocator.UIManager.CurrentPopup == null) {
            foreach (KeyValuePair<string, EntityPersistentData> kvp in GameState.Map.Fixtures) {
                if (kvp.Value.EntityTemplateId == target || kvp.Value.Inherits == target) {
                    MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
                    if (map != null) {
                        if (ServiceLocator.UIManager.TownHUD != null) {
                            ServiceLocator.UIManager.TownHUD.HideHUDTip();
                        }
                        map.DeselectActiveFixture(true);
                        SpotlightedUI = map.HighlightFixture(kvp.Key, true, true);
                        if (SpotlightedUI != null) {
                            InteractionController ic = SpotlightedUI.GetComponent<InteractionController>();
                            if (ic != null)
                            {
                                ic.RefreshChildInteractions();
                                ic.SetInteractive(true);
                            }
                        }
                        map.FocusOnFixture(kvp.Key);
                        if (!CurrentScriptCanBeCancelled) {
                            map.ForceFixtureInteraction(kvp.Key);
                        }
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Focuses the map on the first matching fixture without highlighting it. As the hook type is
    /// not a spotlight type, ReallyPumpScript clears SpotlightedUI when this completes.
    /// </summary>
    protected bool FocusFixture(string target) {
        if (ServiceLocator.UIManager.CurrentPopup == null) {
            foreach (KeyValuePair<string, EntityPersistentData> kvp in GameState.Map.Fixtures) {
                if (kvp.Value.EntityTemplateId == target || kvp.Value.Inherits == target) {
                    MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
                    if (map != null) {
                        if (ServiceLocator.UIManager.TownHUD != null) {
                            ServiceLocator.UIManager.TownHUD.HideHUDTip();
                        }
                        map.DeselectActiveFixture(true);
                        map.FocusOnFixture(kvp.Key);
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Selects the fixture a frame later by simulating a click, with interaction turned on only for
    /// that click. It advances the index and pumps afterwards whether or not a click happened, e.g.
    /// when the fixture was already selected.
    /// </summary>
    protected System.Collections.IEnumerator SelectFixture(string target) {
        ignorePump = true;
        yield return new WaitForEndOfFrame();

        MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
        if (map != null) {
            GameObject fixtureGO = map.GetFixtureByEntityTemplateId(target);
            InteractionController ic = fixtureGO.GetComponent<InteractionController>();
            if (ic != null && !ic.IsFixtureSelected()) {
                ic.SetInteractive(true);
                ic.OnClick();
                ic.SetInteractive(false);
            }
        }
        // Cleared before pumping, otherwise the PumpScriptedUI call below would return at once.
        ignorePump = false;

        currentHookIdx++;
        PumpScriptedUI();
    }

    /// <summary>
    /// Reports whether the current hook is waiting for a recruited hero; unlike
    /// TryEndOnRecruitedHero it neither checks a popup nor ends the script.
    /// </summary>
    public bool HandleRecruitedHero() {
        if (String.IsNullOrEmpty(currentScriptEtID)) {
            return false;
        }
        
        GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);

        UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
        if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
            return false;
        }
        
        UIHookElement hook = hookComp.UIHooks[currentHookIdx];

        if (hook.HookType == "EndOnRecruitedHero") {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Lets outside code ask whether the next RushPopup should be consumed by TryForceNextRush; it
    /// has no side effects.
    /// </summary>
    public bool CanForceNextRush() {
        if (String.IsNullOrEmpty(currentScriptEtID)) {
            return false;
        }

        GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);

        UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
        if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
            return false;
        }

        UIHookElement hook = hookComp.UIHooks[currentHookIdx];

        if (hook.HookType == "ForceNextRush") {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Consumes the given popup when the current hook is ForceNextRush and the popup has a
    /// RushPopup component, then advances the script. Returns false and leaves the popup alone in
    /// every other case.
    /// </summary>
    public bool TryForceNextRush(GameObject popup) {
        if (String.IsNullOrEmpty(currentScriptEtID) || !popup.HasComponent<RushPopup>()) {
            return false;
        }
        
        GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);

        UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
        if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
            return false;
        }

        UIHookElement hook = hookComp.UIHooks[currentHookIdx];

        // Special handling case for ForceNextRush, it immediately just closes out the next RushPopup and moves forward
        if (hook.HookType == "ForceNextRush") {
            if (ServiceLocator.UIManager.TownHUD != null) {
                ServiceLocator.UIManager.TownHUD.HideHUDTip();
            }
            ServiceLocator.UIManager.FlushPopup(popup);

            currentHookIdx++;

            // Attempt to pump the next hook immediately, once more for DisplayUIHint types, to fix an issue with the order of hooks
            if (currentHookIdx < hookComp.UIHooks.Length) {
                hook = hookComp.UIHooks[currentHookIdx];
                if (hook.HookType == "DisplayUIHint") {
                    this.PumpScriptedUI();
                }
                this.PumpScriptedUI();
            }
            return true;
        }

        return false;
    }

	/// <summary>
	/// Ends the script when the current hook is EndOnRecruitedHero and the given popup is the
	/// ProcessingPopup. The hook's target is not compared.
	/// </summary>
	public bool TryEndOnRecruitedHero(GameObject popup, float delay=0.0f) {
		if (String.IsNullOrEmpty(currentScriptEtID)) {
			return false;
		}
		
		// Fetch the current hook
		GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);
		
		UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
		if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
			return false;
		}
		
		UIHookElement hook = hookComp.UIHooks[currentHookIdx];
		
		// Unity names instantiated objects with a "(Clone)" suffix, so it is removed before
		// comparing, e.g. "ProcessingPopup(Clone)" becomes "ProcessingPopup".
		string testPopup = popup.name.Replace("(Clone)", string.Empty);
		if (hook.HookType == "EndOnRecruitedHero" && "ProcessingPopup" == testPopup) {
			HandleScriptEnd(delay);
			return true;
		}

		return false;
	}

    /// <summary>
    /// Ends the script when the current hook is EndOnUIClose and the closed popup's name, without
    /// "(Clone)", equals the parsed hook target.
    /// </summary>
    public bool TryEndOnUIClose(GameObject popup, float delay=0.0f) {
        if (String.IsNullOrEmpty(currentScriptEtID)) {
            return false;
        }
        
        // Fetch the current hook
        GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);

        UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
        if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
            return false;
        }

        UIHookElement hook = hookComp.UIHooks[currentHookIdx];

        string testPopup = popup.name.Replace("(Clone)", string.Empty);
        string entityTemplateName = Util.ParseTarget(hook.HookTarget);
        if (hook.HookType == "EndOnUIClose" && entityTemplateName == testPopup) {
            HandleScriptEnd(delay);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike TryEndOnUIClose, the button name is compared unchanged, and the script ends with no
    /// delay.
    /// </summary>
    public bool TryEndOnUIClick(GameObject button) {
        if (String.IsNullOrEmpty(currentScriptEtID)) {
            return false;
        }
        
        GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);

        UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
        if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
            return false;
        }

        UIHookElement hook = hookComp.UIHooks[currentHookIdx];

        string btnName = button.name;
        string entityTemplateName = Util.ParseTarget(hook.HookTarget);
        if (hook.HookType == "EndOnUIClick" && entityTemplateName == btnName) {
            HandleScriptEnd();
            return true;
        }

        return false;
    }

	/// <summary>
	/// Called after a scene change; the delay passed to HandleScriptEnd only affects the final
	/// map-start branch there.
	/// </summary>
	public bool TryEndOnSceneChange() {
		if (String.IsNullOrEmpty(currentScriptEtID)) {
			return false;
		}
		
		GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);

        UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
        if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
            return false;
        }

        UIHookElement hook = hookComp.UIHooks[currentHookIdx];

		string sceneName = Util.ParseTarget(hook.HookTarget);
		if (hook.HookType == "EndOnSceneChanged") {
			// if the target scene is empty, or equal to the target scene, then allow ending.
			if (String.IsNullOrEmpty(sceneName) || sceneName == ServiceLocator.SceneManager.ActiveScene) {
				// add a small delay to allow for the previous scene to deactivate and the new zone scene to become the active scene
				HandleScriptEnd(0.25f);
				return true;
			}
		}
		
		return false;
	}


	/// <summary>
	/// Ends the script only when the collected template ID equals the parsed hook target, with a
	/// 0.25 s delay before the map start script.
	/// </summary>
	public bool TryEndOnCollect(string entityTemplateId) {
		if (String.IsNullOrEmpty(currentScriptEtID)) {
			return false;
		}
		
		GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);
		
		UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
		if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
			return false;
		}

		UIHookElement hook = hookComp.UIHooks[currentHookIdx];

		string target = Util.ParseTarget(hook.HookTarget);
		if (hook.HookType == "EndOnCollect" && target == entityTemplateId) {
			HandleScriptEnd(0.25f);
			return true;
		}
		
		return false;
	}

    /// <summary>
    /// Any hero placement ends an EndOnHeroPlace hook; no target is compared.
    /// </summary>
    public bool TryEndOnHeroPlace() {
        if (String.IsNullOrEmpty(currentScriptEtID)) {
            return false;
        }
        
        GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);

        UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
        if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
            return false;
        }

        UIHookElement hook = hookComp.UIHooks[currentHookIdx];

        if (hook.HookType == "EndOnHeroPlace") {
            HandleScriptEnd(0.1f);
            return true;
        }

        return false;
    }

	/// <summary>
	/// Ends the script on placing the fixture named by the parsed hook target, with a 0.1 s delay.
	/// </summary>
	public bool TryEndOnFixturePlace(string entityTemplateId) {
		if (String.IsNullOrEmpty(currentScriptEtID)) {
			return false;
		}
		
		GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);

		UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
		if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
			return false;
		}

		UIHookElement hook = hookComp.UIHooks[currentHookIdx];

		string target = Util.ParseTarget(hook.HookTarget);
		if (hook.HookType == "EndOnFixturePlace" && target == entityTemplateId) {
			HandleScriptEnd(0.1f);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Ends the script on upgrading the fixture named by the parsed hook target, with a 0.5 s
	/// delay.
	/// </summary>
	public bool TryEndOnFixtureUpgrade(string entityTemplateId) {
		if (String.IsNullOrEmpty(currentScriptEtID)) {
			return false;
		}

		GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);

		UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
		if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
			return false;
		}

		UIHookElement hook = hookComp.UIHooks[currentHookIdx];

		string target = Util.ParseTarget(hook.HookTarget);
		if (hook.HookType == "EndOnFixtureUpgrade" && target == entityTemplateId) {
			HandleScriptEnd(0.5f);
			return true;
		}

		return false;
	}

    /// <summary>
    /// Finishes the current script: records completion, queues the end transaction, refreshes
    /// quests, clears hints, then hands control on. Only one of three follow-ups runs: the script's
    /// OnScriptComplete triggers if it has any, otherwise resuming combat, otherwise the map start
    /// script, and only that last one uses the delay.
    /// </summary>
    protected void HandleScriptEnd(float delay=0.0f) {
		JB.EndUXScriptMilestone (currentScriptEtID);
        GameState.Player.incrementCounter(currentScriptEtID + "_completions", 1);
        // Stored in seconds: a server time of 1500000 ms is saved as 1500.0.
        GameState.Player.SetCounterValue(currentScriptEtID + "_completetime", (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0));
        ServiceLocator.Stats.Count("ui", "script_complete", currentScriptEtID);

        // The only difference between the two branches is the second constructor argument: false
        // while PvP combat is running, true otherwise.
        if (ServiceLocator.PvpManager.IsCombatRunning) {
            EndUXScriptTransaction qet = new EndUXScriptTransaction(currentScriptEtID, false);
            qet.queue();
        }
        else {
	        EndUXScriptTransaction qet = new EndUXScriptTransaction(currentScriptEtID, true);
	        qet.queue();
		}

		ServiceLocator.QuestManager.CheckAndInitAvailableQuests();

        if (ServiceLocator.UIManager.TownHUD != null) {
            ServiceLocator.UIManager.TownHUD.HideHUDTip();
        }
        Tooltip.Hide();
        
        // Handle Triggers if any exist
        GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);

        TriggerComponent trigComp = scriptDef.GetComponent<TriggerComponent>();
        TriggerData[] triggers = null;
        if (trigComp != null)
            triggers = trigComp.GetTriggersByKey("OnScriptComplete");
        
        currentHookIdx = 0;
        // Cleared before triggers run, so IsRunningHook already reports false and a trigger may
        // queue a new script without being overwritten afterwards.
        currentScriptEtID = String.Empty;
        if (triggers != null && triggers.Length > 0) {
            ServiceLocator.TriggerManager.HandleTrigger(scriptDef, "OnScriptComplete", null);   
        }
        else if (ServiceLocator.PvpManager.IsCombatRunning) {
            ServiceLocator.CombatManager.ResumeFromScript();
        }
        else {
            MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
            // Interactions stay disabled through the delay; RunMapStartScript disables them again
            // when it runs.
            map.DisableAllInteractions();
            if (delay > 0)
            {
                this.SetTimeout(delay, new TimeoutHandler(this.RunMapStartScript));
            }
            else
            {
                RunMapStartScript();
            }
        }
    }

    /// <summary>
    /// Fires the OnStart triggers of the "e_map_start_triggers" template. Interactions are disabled
    /// first because it can run after a timeout, when the map state may have changed.
    /// </summary>
    public void RunMapStartScript() {
        MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
        map.DisableAllInteractions();
        ServiceLocator.TriggerManager.HandleTrigger(ServiceLocator.EntityTemplates.getEntityTemplateByName("e_map_start_triggers", false), "OnStart", null);
    }

    /// <summary>
    /// Thin wrappers that fix the skip type passed to TryHookSkip.
    /// </summary>
    public void TryTimerCompleteSkip(string target) {
        TryHookSkip("TimerComplete", target);
    }

    public void TryCollectSkip(string target) {
        TryHookSkip("Collect", target);
    }

    public void TryFixtureSelectSkip(string target) {
        TryHookSkip("FixtureSelected", target);
    }

    /// <summary>
    /// Called when something happens in play, like a timer ending, a collection or a fixture
    /// selection. It skips every consecutive hook whose skip type and parsed skip target match. If
    /// one of them is an EndOn hook the script ends; otherwise the first non-matching hook is
    /// pumped. If the current hook does not match, nothing changes.
    /// </summary>
    public void TryHookSkip(string type, string target) {
        bool keepPumping = true;
        bool isFirstTry = true;
        while (keepPumping) {
            // Fetch the current hook
            if (String.IsNullOrEmpty(currentScriptEtID)) {
                // We already completed for some reason
                return;
            }
            
            GameObject scriptDef = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentScriptEtID, false);
            
            if (scriptDef == null || !scriptDef.HasComponent<UIHookComponent>()) {
                GameLog.error("Attempted to pump UIHook on " + currentScriptEtID + " but no hooks were found");
                return;
            }
            UIHookComponent hookComp = scriptDef.GetComponent<UIHookComponent>();
            if (hookComp == null || hookComp.UIHooks == null || currentHookIdx >= hookComp.UIHooks.Length) {
                return;
            }
            UIHookElement hook = hookComp.UIHooks[currentHookIdx];

            if (hook.HookSkipType == type && Util.ParseTarget(hook.HookSkipTarget) == target) {
                // We're all done with forced UI actions, so reenable and go for it
                if (isFirstTry) {
                    MapScene activeScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
                    // For a FixtureSelected skip the selection itself satisfied the hook, so it is
                    // kept.
                    if (hook.HookSkipType != "FixtureSelected") {
                        activeScene.DeselectActiveFixture(true);
                    }
                    activeScene.EnableAllInteractions();

                    Tooltip.Hide();
                    if (ServiceLocator.UIManager.TownHUD != null) {
                        ServiceLocator.UIManager.TownHUD.HideHUDTip();
                    }
                    if (SpotlightedUI != null) {
                        UIButton ub = SpotlightedUI.GetComponent<UIButton>();
                        if (ub != null) {
                            ub.DetatchSpotlightArrow();
                            // Cleared only for UI buttons; a spotlit fixture, which has no
                            // UIButton, stays recorded.
                            SpotlightedUI = null;
                        }
                    }
                    isFirstTry = false;
                }
                if (hook.HookType.Contains("EndOn")) {
                    HandleScriptEnd(0.25f);
                    return;
                }
                else {
                    // The loop goes round again to test the next hook. Example: hooks 0 and 1 skip
                    // on FixtureSelected "X" and hook 2 has no skip; TryFixtureSelectSkip("X")
                    // moves the index to 2 and then pumps hook 2.
                    ++currentHookIdx;
                }
            }
            else {
                // Pumps only when at least one hook was skipped. Running past the last hook
                // returns through the bounds check above without pumping or ending the script.
                if (!isFirstTry) {
                    this.PumpScriptedUI();
                }
                keepPumping = false;
            }
        }
    }
}
