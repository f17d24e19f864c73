/*
 * Runs the actions described by arrays of trigger records. Each batch is deferred until a scene
 * transition completes, drained at once, or started as a coroutine, and RunTriggerAction then
 * walks the triggers in order, skipping those whose requirements fail and dispatching on
 * ActionType. Narration actions in one run share a single QuestNarrationPopup. When nothing fires
 * and combat is running, combat is resumed from script. Helpers convert narrative triggers,
 * pre-roll decision loot, total grant quantities and look up an entity's triggers by key, while
 * DecisionOption describes one choice at a decision point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TriggerManager
{
    public TriggerManager()
    {}

    public void TriggerNarrativeAction(string etId, NarrativeTriggerData[] narTriggers, Dictionary<string, object> ExtraData, bool forceImmediate = false)
    {
        // A null narTriggers (an option built without "Triggers") counts as empty; an empty array
        // still reaches TriggerAction and may resume a running combat.
        if (narTriggers == null)
        {
            narTriggers = new NarrativeTriggerData[0];
        }
        // The copies leave Requirements and DecisionOptions null, so the requirement check in
        // RunTriggerAction never skips them.
        TriggerData[] triggers = new TriggerData[narTriggers.Length];
        for (int i = 0; i < narTriggers.Length; ++i)
        {
            triggers[i] = new TriggerData();
            triggers[i].ActionButtonText = narTriggers[i].ActionButtonText;
            triggers[i].ActionDialog = narTriggers[i].ActionDialog;
            triggers[i].ActionKey = narTriggers[i].ActionKey;
            triggers[i].ActionQuantity = narTriggers[i].ActionQuantity;
            triggers[i].ActionSpeaker = narTriggers[i].ActionSpeaker;
            triggers[i].ActionTitle = narTriggers[i].ActionTitle;
            triggers[i].ActionType = narTriggers[i].ActionType;
            triggers[i].ParamArray = narTriggers[i].ParamArray;
            triggers[i].TimerDuration = narTriggers[i].TimerDuration;
            triggers[i].TriggerExtraFlags = narTriggers[i].TriggerExtraFlags;
            triggers[i].TriggerType = narTriggers[i].TriggerType;
        }
        TriggerAction(etId, triggers, ExtraData, forceImmediate);
    }


    /// <summary>
    /// During a scene transition the batch is deferred. On the PvP map scene with PvP active, the
    /// coroutine is drained synchronously, so every action runs within this call and a Wait step's
    /// WaitForSeconds is returned but not waited on. Otherwise the coroutine engine runs it, so
    /// waits take effect and this call returns before later steps run.
    /// </summary>
    public void TriggerAction(string etId, TriggerData[] triggers, Dictionary<string, object> ExtraData, bool forceImmediate = false)
    {
		if (ServiceLocator.SceneManager.IsSceneTransitioning)
		{
			SuspendTriggers(etId, triggers, ExtraData, forceImmediate);
		}
		else if (ServiceLocator.SceneManager.ActiveScene != null && ServiceLocator.SceneManager.ActiveScene == "PvpMapScene" && ServiceLocator.PvpManager.IsPvp)
		{
			IEnumerator routine = RunTriggerAction(etId, triggers, ExtraData, forceImmediate);
			while (routine.MoveNext())
			{
			}
		}
		else
		{
			ServiceLocator.CoroutineEngine.StartCoroutine(RunTriggerAction(etId, triggers, ExtraData, forceImmediate));
		}
    }
	
	public void SuspendTriggers(string etId, TriggerData[] triggers, Dictionary<string, object> ExtraData, bool forceImmediate = false)
	{
		// Each deferred batch adds its own handler. When the handler runs it goes back through
		// TriggerAction, so the transition check is made again and the batch can be deferred once
		// more.
		ServiceLocator.SceneManager.OnSceneTransitionCompleteCallback += delegate()
        {
            TriggerAction(etId, triggers, ExtraData, forceImmediate);
        };
	}

    public IEnumerator RunTriggerAction(string etId, TriggerData[] triggers, Dictionary<string, object> ExtraData, bool forceImmediate = false)
    {
        // Receives the whole array before any requirement check or action runs.
        ServiceLocator.UIManager.ParseTriggersForConversation(etId, triggers);
        QuestNarrationPopup qnp = null;
        var hadNarration = false;
        var injectAt = -1;
        // If a narration popup is already showing, entries are injected into it starting at index
        // 1, and the index grows by one per narration trigger; for example, three dialog triggers
        // go to 1, 2 and 3 in order. Otherwise injectAt stays -1 and the popup is created later in
        // this run.
        if (ServiceLocator.UIManager.CurrentPopup is QuestNarrationPopup)
        {
            qnp = ServiceLocator.UIManager.CurrentPopup as QuestNarrationPopup;
            hadNarration = true;
            injectAt = 1;
        }
        // Set by any trigger that passes its requirements, even one whose ActionType matches no
        // case. Combat is resumed at the end only when this stays false.
        bool triggerFired = false;
        // Null when the active scene is not a MapScene; TryFixturePlace acts only when it is
        // non-null.
        MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
        for (int i = 0; i < triggers.Length; ++i)
        {
            TriggerData trigger = triggers[i];
            // A trigger runs when it has no RequirementSet or no inner array; otherwise
            // CheckAndMeetRequirements decides, with ExtraData passed through.
            if (trigger.Requirements != null && trigger.Requirements.Requirements != null && !trigger.Requirements.CheckAndMeetRequirements(ExtraData))
            {
                continue;
            }
            triggerFired = true;
            bool popupOnTop = false;
            // An "immediate" flag anywhere in the list matters only when this run creates the
            // narration popup: the popup is then opened at once instead of queued.
            if (trigger.TriggerExtraFlags != null)
            {
                for (int j = 0; j < trigger.TriggerExtraFlags.Length; ++j)
                {
                    if (trigger.TriggerExtraFlags[j] == "immediate")
                    {
                        popupOnTop = true;
                    }
                }
                
            }

            switch (trigger.ActionType)
            {
                case "Wait":
                    if (trigger.Params.ContainsKey("Time"))
                    {
                        yield return new WaitForSeconds((float)Convert.ToDouble(trigger.Params["Time"]));
                    }
                    break;
                case "IncrementCounter":
                    // The cast truncates ActionQuantity toward zero, so 2.9 becomes 2.
                    GameState.Player.incrementCounter(trigger.ActionKey, (int)trigger.ActionQuantity);
                    break;
                case "SetCounter":
                    GameState.Player.SetCounterValue(trigger.ActionKey, (int)trigger.ActionQuantity);
                    break;
                case "GoHome":
                    // Skips the scene change when MapScene is already active.
                    if (ServiceLocator.SceneManager.ActiveScene != "MapScene")
                    {
                        ServiceLocator.SceneManager.ShowScene("MapScene", true, true, null);
                    }
                    break;
                case "FinishCombat":
                    ServiceLocator.CombatManager.Finish(true);
                    break;
                case "GrantLoot":
                    // Lets grab the decision ID
                    if (ExtraData == null || !ExtraData.ContainsKey("DecisionId"))
                    {
                        break;
                    }
                    // Pending grants are looked up under DecisionId and Choice joined by '#'; for
                    // example, "d1" and "2" give "d1#2". ExtraData must also carry Choice.
                    string DecisionId = ExtraData["DecisionId"].ToString();
                    string choice = ExtraData["Choice"].ToString();
                    List<Grant> pendingGrants = GameState.Player.GetPendingGrants(DecisionId + "#" + choice);
                    foreach (Grant loot in pendingGrants)
                    {
                        ServiceLocator.Rewards.DoGrant(loot);
                    }
                    break;

                case "FillAbilityBar":
                    // Acts only while combat is running with a live round. Every offense entry
                    // whose template matches ActionKey gets its meter set to ENERGYMax, and an
                    // empty key or "all" in any letter case matches every entry.
                    if (ServiceLocator.PvpManager.IsCombatRunning && ServiceLocator.CombatManager.round != null)
                    {
                        foreach (CombatEntryComponent entry in ServiceLocator.CombatManager.Offense.Entries.Values)
                        {
                            if (string.IsNullOrEmpty(trigger.ActionKey) || trigger.ActionKey.ToUpper() == "ALL" || Util.ParseTarget(trigger.ActionKey) == entry.EntityTemplateId)
                            {
                                ServiceLocator.CombatManager.round.SetMeter(entry.EntityId, (int)MasterTuningComponent.Instance.ENERGYMax);
                            }
                        }
                    }
                    break;
                case "GrantResource":
                    // Source is tagged from the components on the etId template and is left unset
                    // here when no template has that name; SourceId is always etId.
                    Grant triggerGrant = new Grant();
                    triggerGrant.GrantType = "ResourceGrant";
                    triggerGrant.EntityTemplateId = trigger.ActionKey;
                    triggerGrant.Value = trigger.ActionQuantity;
                    GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(etId);
                    if (et != null)
                    {
                        if (et.GetComponent<QuestComponent>() != null)
                        {
                            triggerGrant.Source = "quest";
                        }
                        else if (et.GetComponent<InAppPurchaseComponent>() != null)
                        {
                            triggerGrant.Source = "iap";
                        }
                        else
                        {
                            triggerGrant.Source = "unknown";
                        }
                    }
                     
                    triggerGrant.SourceId = etId;

                    // ExtraData can scale the amount per resource key, and the value must be a
                    // boxed double for the cast. For example, quantity 50 with ExtraData[key] =
                    // 2.0 grants 100.
                    if (ExtraData != null && ExtraData.ContainsKey(triggerGrant.EntityTemplateId))
                    {
                        triggerGrant.Value *= (double)ExtraData[triggerGrant.EntityTemplateId];
                    }

                    ServiceLocator.Rewards.DoGrant(triggerGrant);
                    break;
                case "DescribeDialogBox":
                case "NarratorLeftDialogBox":
                case "NarratorRightDialogBox":
                case "DecisionPoint":
                case "GameRuleDialogBox":

                    // soloNarrator and preventSkip are true when their flag appears anywhere in
                    // TriggerExtraFlags. leftSided is true only for NarratorLeftDialogBox, so
                    // every other narration type passes false.
                    bool soloNarrator = false;
                    if (trigger.TriggerExtraFlags != null && Array.IndexOf(trigger.TriggerExtraFlags, "soloNarrator") >= 0)
                        soloNarrator = true;

                    bool preventSkip = false;
                    if (trigger.TriggerExtraFlags != null && Array.IndexOf(trigger.TriggerExtraFlags, "preventSkip") >= 0)
                        preventSkip = true;

                    bool leftSided = (trigger.ActionType == "NarratorLeftDialogBox");

                    // Null or empty text becomes null before it is passed to the popup.
                    string buttonTextKey = (!string.IsNullOrEmpty(trigger.ActionButtonText)) ? trigger.ActionButtonText: null;

                    string titleKey = (!string.IsNullOrEmpty(trigger.ActionTitle)) ? trigger.ActionTitle : null;

                    // The popup is created at most once per run, at the first narration trigger.
                    // When forceImmediate is set, the trigger's index i is passed to QueuePopup as
                    // its last argument; otherwise -1 is passed.
                    if (qnp == null)
                    {
                        if (popupOnTop == true)
                        {
                            qnp = ServiceLocator.UIManager.OpenPopupImmediate<QuestNarrationPopup>("QuestNarrationPopup", true, true);
                        }
                        else {
                            qnp = ServiceLocator.UIManager.QueuePopup<QuestNarrationPopup>("QuestNarrationPopup", true, true, forceImmediate ? i : -1);
                        }
                    }

                    // There are four shapes of entry. DescribeDialogBox and GameRuleDialogBox each
                    // use their own method. Other narration types with an ActionKey become icon
                    // entries, which take ActionQuantity but not DecisionOptions or TimerDuration.
                    // The rest become hero entries, which carry decision options and the timer.
                    if (trigger.ActionType == "DescribeDialogBox")
                    {
                        qnp.QueueDescribe(etId, trigger.ActionSpeaker, buttonTextKey, trigger.ActionDialog, trigger.DecisionOptions, trigger.TimerDuration, preventSkip, trigger, injectAt);

                    }
                    else if (trigger.ActionType == "GameRuleDialogBox")
                    {
                        qnp.QueueBlank(etId, trigger.ActionSpeaker, buttonTextKey, trigger.ActionDialog, trigger.DecisionOptions, trigger.TimerDuration, preventSkip, trigger, injectAt);
                    }
                    else if (!string.IsNullOrEmpty(trigger.ActionKey))
                    {
                        qnp.QueueIcon(trigger.ActionKey, trigger.ActionQuantity, titleKey, buttonTextKey, trigger.ActionSpeaker, trigger.ActionDialog, soloNarrator, preventSkip, leftSided, trigger, injectAt);
                    }
                    else
                    {
                        qnp.QueueHero(etId, titleKey, buttonTextKey, trigger.ActionSpeaker, trigger.ActionDialog, trigger.DecisionOptions, trigger.TimerDuration, soloNarrator, preventSkip, leftSided, trigger, injectAt);
                    }

                    if (hadNarration)
                    {
                        injectAt++;
                    }
                    break;
                case "FadeBackgroundMusic":
                    ServiceLocator.SoundManager.RemoveBackgroundMusic();
                    break;
                case "PlaySound":
                    ServiceLocator.SoundManager.PlayClip(trigger.ActionKey);
                    break;
                case "QuestDetailsPopup":
                    // Queues the details popup only when one is neither next in the queue nor
                    // already open, so repeated triggers do not stack copies.
                    if (!ServiceLocator.UIManager.IsQuestDetailsNext() && QuestDetailsPopup.Instance == null)
                    {
                        QuestDetailsPopup asset = ServiceLocator.UIManager.QueuePopup<QuestDetailsPopup>("QuestDetailsNew", true, true, -1);
                        asset.Init(trigger.ActionKey);
                    }
                    break;
                case "ShowDailyBonus":
                    map.MaybeDoDailyBonus();
                    break;
                case "ShowPopup":
                    System.Type thePopupType = Type.GetType(trigger.Params["PopupType"] as string);
                    // Unless a first-recruit popup is already next, one is queued and set up with
                    // the InteractionController stored in ExtraData under "controller", and the
                    // chat view is hidden. ExtraData must therefore be non-null here.
                    if (!ServiceLocator.UIManager.IsPopupTypeNext(typeof(FirstRecruitFreePopup)))
                    {
                        FirstRecruitFreePopup recruitPopup = ServiceLocator.UIManager.QueuePopup<FirstRecruitFreePopup>("FirstRecruitFreePopup", true, false, -1);
                        InteractionController ic = (ExtraData["controller"] as InteractionController);
                        recruitPopup.Setup(ic);                        
                        ServiceLocator.Chat.HideView();
                    }
                    break;
                case "StartScriptedUX":
                    // Skipped when the named script is already current. Otherwise its hooks are
                    // queued before its OnScriptedUX triggers are handled. HandleTrigger goes back
                    // through TriggerAction, so those triggers run as a separate batch, possibly
                    // as a new coroutine.
                    if (ServiceLocator.UIHookManager.CurrentScriptEtID != trigger.ActionKey)
                    {
                        GameObject script = ServiceLocator.EntityTemplates.getEntityTemplateByName(trigger.ActionKey);
                        GameLog.SessionLog("BEGIN SCRIPT: " + trigger.ActionKey);
                        ServiceLocator.UIHookManager.QueueHooks(trigger.ActionKey);
                        ServiceLocator.TriggerManager.HandleTrigger(script, "OnScriptedUX", null);
                    }
                    break;
                case "FTUESelectHero":
                    {
                        // Needs at least one recruitment-building fixture in the map state; the
                        // first one's position locates the scene fixture that receives both
                        // effects.
                        var FtueFixtures = GameState.Map.GetFixturesByEntityTemplateId("e_building_recruitment_01");
                        var FtueFixture = map.GetFixtureByPosition(FtueFixtures[0].Fixture.XPos, FtueFixtures[0].Fixture.YPos);
                        map.DeselectActiveFixture(true);

                        // Each effect gets a ParticleSystemAutoDestruct added. The hero-select
                        // popup opens through SetTimeout with 1, while the second effect is added
                        // in this same step.
                        GameObject pfx2 = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Fx/UIAnims/FTUEAnims/OathstoneGodrays");
                        FtueFixture.AddChild(pfx2);
                        pfx2.transform.localScale = Vector3.one;
                        pfx2.transform.localPosition = new Vector3(-7.0f, 0.0f, -1000.0f);
                        var psad = pfx2.AddComponent<ParticleSystemAutoDestruct>();
                        ServiceLocator.SoundManager.PlayClip("PortalStinger");
                        ServiceLocator.CoroutineEngine.SetTimeout(1, () =>
                        {
                            FTUEHeroSelectPopup heroSelector = ServiceLocator.UIManager.OpenPopupImmediate<FTUEHeroSelectPopup>("FtueHeroSelectNewPopup", true, true);
                            heroSelector.StartSequence();
                        });
                        GameObject pfx3 = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Fx/UIAnims/FTUEAnims/OuterExplosion");
                        FtueFixture.AddChild(pfx3);
                        pfx3.transform.localScale = Vector3.one;
                        pfx3.transform.localPosition = new Vector3(0.0f, 0.0f, -1000.0f);
                        var psad2 = pfx3.AddComponent<ParticleSystemAutoDestruct>();
                    }
                    break;
                case "ShowHUDElement":
                    {
                        // Each known ActionKey activates one TownHUD object, with "SettingsButton"
                        // mapping to Submenu; an unknown key changes nothing.
                        if (trigger.ActionKey == "BuildButton")
                        {
                            ServiceLocator.UIManager.TownHUD.BuildButton.gameObject.SetActive(true);
                        }
                        else if (trigger.ActionKey == "ShopButton")
                        {
                            ServiceLocator.UIManager.TownHUD.ShopButton.gameObject.SetActive(true);
                        }
						else if (trigger.ActionKey == "PvpButton")
                        {
                            ServiceLocator.UIManager.TownHUD.PvpButton.gameObject.SetActive(true);
                        }
                        else if (trigger.ActionKey == "QuestButton")
                        {
                            ServiceLocator.UIManager.TownHUD.QuestButton.gameObject.SetActive(true);
                        }
                        else if (trigger.ActionKey == "HeroesButton")
                        {
                            ServiceLocator.UIManager.TownHUD.HeroesButton.gameObject.SetActive(true);
                        }
                        else if (trigger.ActionKey == "FeedbackButton")
                        {
                            ServiceLocator.UIManager.TownHUD.FeedbackButton.gameObject.SetActive(true);
                        }
                        else if (trigger.ActionKey == "PopulationUI")
                        {
                            ServiceLocator.UIManager.TownHUD.PopulationRoot.gameObject.SetActive(true);
                        }
                        else if (trigger.ActionKey == "CoinsUI")
                        {
                            ServiceLocator.UIManager.TownHUD.CoinRootGO.gameObject.SetActive(true);
                        }
                        else if (trigger.ActionKey == "MaterialsUI")
                        {
                            ServiceLocator.UIManager.TownHUD.MaterialRootGO.gameObject.SetActive(true);
                        }
                        else if (trigger.ActionKey == "PremiumUI")
                        {
                            ServiceLocator.UIManager.TownHUD.PremiumRoot.gameObject.SetActive(true);
                        }
                        else if (trigger.ActionKey == "FoodUI")
                        {
                            ServiceLocator.UIManager.TownHUD.FoodRootGO.gameObject.SetActive(true);
                        }
                        else if (trigger.ActionKey == "BuilderUI")
                        {
                            ServiceLocator.UIManager.TownHUD.BuilderRoot.gameObject.SetActive(true);
                        }
                        else if (trigger.ActionKey == "SettingsButton")
                        {
                            ServiceLocator.UIManager.TownHUD.Submenu.gameObject.SetActive(true);
                        }
                    }
                    break;
                case "EnableAllInteractions":
                        map.EnableAllInteractions();
                    break;
                case "StartCombat":
                        ServiceLocator.PvpManager.StartCombat(trigger.ActionKey);
                    break;
                case "CombatControl":
                        ServiceLocator.CombatManager.ProcessCombatControlAction(trigger);
                    break;
                case "RegisterForPvP":
                        ServiceLocator.PvpManager.RegisterForPvp();
                    break;
                case "LoadPVECombat":
                    ServiceLocator.PvpManager.LoadCombat(trigger);
                    break;
                case "TryFixturePlace":
                        // Enters buy-placement for the fixture named by ActionKey, then closes
                        // every popup.
                        if (map != null)
                        {
                            map.EnableBuyPlacementState(trigger.ActionKey);
                            ServiceLocator.UIManager.CloseAllPopups(true);
                        }
                    break;
                default:
                    break;
            }

        }
        // Init is called only on a popup this run created; a popup that was already open got its
        // entries by injection and is not initialised again.
        if (qnp != null && !hadNarration)
        {
            qnp.Init();
        }
        // Resumes combat from script when no trigger passed its requirements, for example when two
        // triggers both fail their checks.
        if(!triggerFired && ServiceLocator.PvpManager.IsCombatRunning == true)
        {
            ServiceLocator.CombatManager.ResumeFromScript();
        }
    }

    /// <summary>
    /// For each decision option on each trigger, queues one PreRollDecisionPointTransaction for the
    /// option's ID if any of its triggers is GrantLoot. Several GrantLoot triggers on one option
    /// still queue a single transaction, because the scan stops at the first.
    /// </summary>
    public void ParseDecisionsForLootRolls(TriggerData[] triggers)
    {
        if (triggers == null || triggers.Length == 0)
        {
            return;
        }

        for (int i = 0; i < triggers.Length; i++)
        {
            if (triggers[i].DecisionOptions != null )
            {

                foreach (DecisionOption option in triggers[i].DecisionOptions)
                {
                    bool isLootRoll = false;
                    // An option built without "Triggers" data leaves it null, and such an option
                    // is treated as having no GrantLoot trigger.
                    for (int j = 0; option.Triggers != null && j < option.Triggers.Length; j++)
                    {
                        if (option.Triggers[j].ActionType == "GrantLoot")
                        {
                            isLootRoll = true;
                            break;
                        }
                    }
                    if (isLootRoll)
                    {
                        PreRollDecisionPointTransaction trans = new PreRollDecisionPointTransaction(option.ID);
                        trans.queue();
                    }
                }

            }

        }


    }

    /// <summary>
    /// Totals quantities by ActionKey over GrantResource and GrantCreature triggers that pass
    /// requirements; for example, two GrantResource triggers for one key with 10 and 5 give 15.
    /// Null triggers give an empty dictionary, and unlike RunTriggerAction no ExtraData multiplier
    /// is applied.
    /// </summary>
    public Dictionary<string,double> GetGrants(TriggerData[] triggers, Dictionary<string, object> ExtraData = null)
    {
        Dictionary<string, double> grants = new Dictionary<string, double>();
        if (triggers != null)
        {
            foreach (TriggerData tr in triggers)
            {
                if (tr != null && tr.ActionType != null)
                {
                    switch(tr.ActionType)
                    {
                        case "GrantResource":
                            if (tr.Requirements != null && tr.Requirements.Requirements != null && !tr.Requirements.CheckAndMeetRequirements(ExtraData))
                            {
                                // continue applies to the foreach, so a trigger that fails its
                                // requirements adds nothing.
                                continue;
                            }

                            // GrantResource and GrantCreature share one dictionary, so a key used
                            // by both types is summed into one entry.
                            if (!grants.ContainsKey(tr.ActionKey))
                            {
                                grants[tr.ActionKey] = tr.ActionQuantity;
                            }
                            else
                            {
                                grants[tr.ActionKey] += tr.ActionQuantity;
                            }
                            break;
                        case "GrantCreature":
                            if (tr.Requirements != null && tr.Requirements.Requirements != null && !tr.Requirements.CheckAndMeetRequirements(ExtraData))
                            {
                                continue;
                            }

                            if (!grants.ContainsKey(tr.ActionKey))
                            {
                                grants[tr.ActionKey] = tr.ActionQuantity;
                            }
                            else
                            {
                                grants[tr.ActionKey] += tr.ActionQuantity;
                            }
                            break;


                    }
                }
            }
               
        }

        return grants;
    }

    public void HandleTrigger(GameObject entity, string key, Dictionary<string, object> ExtraData = null)
    {
        // With no TriggerComponent, or no triggers for key, nothing runs and a running combat is
        // resumed from script, as when no trigger fires in RunTriggerAction. Otherwise the
        // entity's template ID becomes etId for the batch.
        if (!entity.HasComponent<TriggerComponent>() || entity.GetComponent<TriggerComponent>().GetTriggersByKey(key) == null)
        {
            if(ServiceLocator.PvpManager.IsCombatRunning == true)
            {
                ServiceLocator.CombatManager.ResumeFromScript();
            }
            return;
        }
        TriggerAction(entity.GetEntityTemplateId(), entity.GetComponent<TriggerComponent>().GetTriggersByKey(key), ExtraData);
    }
}

/// <summary>
/// One choice at a decision point: its text, default marker, optional requirements and the
/// narrative triggers to run. Create builds it from a parsed dictionary.
/// </summary>
[Serializable]
public class DecisionOption
{
    public string ID;
    public string Text;
    public bool isDefault;
    public RequirementSet Requirements;
    public NarrativeTriggerData[] Triggers;

    public DecisionOption()
    {
    }

    /// <summary>
    /// Missing keys leave fields at their defaults: Text null, isDefault false, Requirements null
    /// and Triggers null.
    /// </summary>
    public static DecisionOption Create(string id, Dictionary<string, object> data)
    {
        DecisionOption opt = new DecisionOption();
        opt.ID = id;
        if (data.ContainsKey("Text"))
        {
            opt.Text = data["Text"].ToString();
        }
        if (data.ContainsKey("IsDefault"))
        {
            opt.isDefault = data.SafeGetBool("IsDefault");
        }
        // If Requirements is present but not a List<object>, the error is logged and an empty
        // array is still stored, so Requirements is non-null with zero entries. Each list item
        // reaches Requirement.Create as a dictionary, or as null if it is not one.
        if (data.ContainsKey("Requirements"))
        {
            RequirementSet requirements = new RequirementSet();
            requirements.RequirementName = "Requirements";
            List<object> requirementsList = data["Requirements"] as List<object>;
            List<Requirement> requirementList = new List<Requirement>();
            if (requirementsList != null)
            {
                for (int i = 0; i < requirementsList.Count; ++i)
                {
                    Requirement entry = Requirement.Create(requirementsList[i] as Dictionary<string, object>);
                    requirementList.Add(entry);
                }
            }
            else
            {
                GameLog.fatal("REQUIREMENTS WAS NULL ");
            }
            requirements.Requirements = requirementList.ToArray();
            opt.Requirements = requirements;
        }

        if (data.ContainsKey("Triggers"))
        {
            // Built with a null first argument and "DecisionPoint" as the second; a value that is
            // not a List<object> reaches populateNarTriggerArray as null.
            opt.Triggers = TriggerComponent.populateNarTriggerArray(null, "DecisionPoint", data["Triggers"] as List<object>);
        }
        return opt;
    }
}
