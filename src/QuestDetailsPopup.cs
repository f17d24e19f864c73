/*
 * Builds and drives a quest details popup that shows either one quest or the current battle of a
 * campaign mission. DisplayQuest fills the header, narrator, up to three task rows through
 * SetupRequirement, and the hero slots and timer state through SetupWithPersistentData. It then
 * waits until the end of the frame to draw the map node, the dotted path and the mission progress
 * circles. DisplayCampaign instead walks a mission's quests to pick the current one and joins
 * their map nodes. Both modes share entityTemplateId, questConfig, reqs, heroes and
 * questNotStarted, and reqs must be filled before row clicks, start checks or map task labels read
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements IHeroSelectInterface. HandleReqClick passes this popup to QuestHeroSelectPopup.Setup,
/// and the interface members below expose the quest id and hero slots and take a chosen hero back
/// through AssignHero.
/// </summary>
public class QuestDetailsPopup : PopupBehavior, IHeroSelectInterface
{
	/// <summary>
	/// Set by Init to the most recently initialised popup and never cleared in this class.
	/// </summary>
	public static QuestDetailsPopup Instance;

	public UILabel TitleLabel;

	public UILabel DescLabel;

	public UILabel NarratorLabel;

	public UILabel StartLabel;

	public GameObject BottomBar;

	public GameObject Header;

	public GameObject DescriptionRoot;

	public GameObject TaskSlotRoot;

	public GameObject MissionRoot;

	public GameObject ObjectiveHeaderRoot;

	public GameObject HeaderDividerRoot;

	public GameObject DescChicletContainer;

	/// <summary>
	/// MissionCircleRoots, MissionFilledCircles, MissionActiveCircles and MissionLabels are
	/// parallel arrays that setupMission indexes from 0 to 3, so each needs at least four entries.
	/// </summary>
	public GameObject[] MissionCircleRoots;

	public GameObject[] MissionFilledCircles;

    public GameObject[] MissionActiveCircles;

    public UILabel[] MissionLabels;

    public GameObject MissionReward;

    public UILabel MissionQuantity;

    /// <summary>
    /// The task row arrays from here down to XSprites are parallel, one entry per row.
    /// SetupRequirement and the OnTask and OnPassive handlers index them from 0 to 2, so each needs
    /// at least three entries.
    /// </summary>
    public GameObject[] TaskRoots;

    public GameObject[] TaskContainers;

    public GameObject[] PassiveContainers;

    public GameObject[] TaskDecos;

    public UILabel[] SpendLabels;

    public UILabel[] TaskLabels;

    public UILabel[] PassiveLabels;

    public UILabel[] DeepLinkLabels;

    public UISprite[] TaskBGSprites;

    public UISprite[] TaskRowBGSprites;

    public UISprite[] PlusSprites;

    public UISprite[] CheckSprites;

    public UISprite[] XSprites;

    public UIButton CompleteButton;

    public UIButton StartButton;

    public UIButton RushButton;

	/// <summary>
	/// Init records the starting local position of every button in this list, and PulseButtons
	/// snaps each one back to that position before it animates.
	/// </summary>
	public List<UIButton> Buttons;

    public UISprite CompleteButtonSprite;

    public UILabel CompleteButtonLabel;

	public UIProgressBar Success;

    public UILabel SuccessPercent;

    public UILabel InfluenceQty;

    public GameObject TimerRoot;

	public GameObject RushCostRoot;

	public UILabel TimeLabel;

	public UIProgressBar TimeBar;

	public UILabel TimeProgressLabel;

	public UILabel RushLabel;

	public UILabel FinishLabel;

    /// <summary>
    /// Set by DrawCampaignPaths to the mission id and cleared by DisplayQuest. OnStartQuest copies
    /// it into GameState.LastCampaignEngaged when a campaign battle starts.
    /// </summary>
    protected string LastMissionViewed;

	public QuestSidebar Sidebar;

	public GameObject MapRoot;

	public GameObject HomeCircle;

    public GameObject HomeSubTravel;

    public GameObject HomeSubHome;

    public GameObject DestinationCircle;

    public GameObject ProgressionRoot;

    public GameObject CampaignCostRootGO;

    public GameObject CampaignCostIconGO;

    public UILabel CampaignCostLabel;

    public GameObject EventDetailsRootGO;

    public GameObject RewardRootGO;

    public UILabel EventTitleLabel;

    public UILabel EventDescriptionLabel;

    public GameObject MissionHeroTooltip;

    public UILabel MissionHeroName;

    public UILabel MissionHeroClass;

    public UISprite MissionHeroBanner;

    public HeroChiclet MissionHeroChiclet;

    public HeroChiclet TooltipHeroChiclet;

    public HeroPortrait DescriptionPortrait;

	/// <summary>
	/// Sized by DisplayQuest to the quest's requirement count, while SetupRequirement fills only
	/// indexes 0 to 2. With more than three requirements the extra entries stay null, and
	/// canStartQuest counts null entries as filled.
	/// </summary>
	protected Requirement[] reqs;

	/// <summary>
	/// Id of the quest on screen. DisplayQuest skips a redraw when it is asked for this same id
	/// without force. DisplayCampaign sets it to null, and it stays empty when no campaign quest
	/// passes the lock check.
	/// </summary>
	protected string entityTemplateId;

	/// <summary>
	/// Held until OnOpen hands it to Sidebar.Init.
	/// </summary>
	protected string showQuestOnStart;

	/// <summary>
	/// Completion time in server seconds, the same unit as projectedServerTimeInMilliseconds /
	/// 1000. Update compares the two to count down and to switch to the complete layout.
	/// </summary>
	protected int questCompleteTimestamp;

	/// <summary>
	/// Full quest length in seconds. Update divides the remaining time by it to fill TimeBar.
	/// </summary>
	protected int questDuration;

	protected QuestComponent questConfig;

    /// <summary>
    /// Every dot made by drawPathForFlags. CleanUpDots destroys them and replaces the list, and it
    /// must run before any path is drawn or the Add call has no list.
    /// </summary>
    protected List<GameObject> PathDots;

	/// <summary>
	/// The single map node made by setupMap for a plain quest. CleanupMapNodes destroys it.
	/// </summary>
	protected GameObject DestinationNode;

	/// <summary>
	/// Nodes added in mission order by DrawCampaignPaths and joined pairwise into paths.
	/// CleanupMapNodes sets it to null, so callers create a fresh list before adding.
	/// </summary>
	protected List<GameObject> CampaignNodes;

    protected Dictionary<UIButton, Vector3> ButtonPositions;

    /// <summary>
    /// The hero selection popup opened by HandleReqClick. AssignHero closes it and clears the field
    /// once a hero is placed.
    /// </summary>
    protected QuestHeroSelectPopup HeroSelect;

    public GameObject StartRoot;

    /// <summary>
    /// Guards OnHeroMissionRewardClick so the tooltip fade cannot be restarted until EndHeroTween
    /// has run.
    /// </summary>
    private bool heroTweenPlaying;

    /// <summary>
    /// Slot of the hero most recently assigned. ShowTraitFlyup parents the flyup under that row,
    /// and PumpItemFindTraits reads the hero in that slot.
    /// </summary>
    protected int currentPumpHeroIndex;

    protected GameObject TraitsFlyup;

	/// <summary>
	/// Three slots of hero ids lined up with the task rows. DisplayQuest replaces the array with
	/// the saved QuestHeroes, which may have another length, or with three empty slots.
	/// </summary>
	protected string[] heroes = new string[3];

	/// <summary>
	/// True while the task rows may still be edited. HandleReqClick returns at once when it is
	/// false, SetupWithPersistentData disables row buttons when it is false, and
	/// updateSuccessDisplay syncs the bar only when it is false.
	/// </summary>
	protected bool questNotStarted = true;

    public bool IsCampaign {get; protected set;}

	/// <summary>
	/// Must run before the popup opens. The panel alpha of .005 keeps the popup nearly invisible
	/// until DelayedOpen raises it a frame after opening, and the map stays hidden until
	/// PlayOpenAnim.
	/// </summary>
	public void Init(string entityTemplateId = null)
	{
        RefocusOnBuilding = false;
        Instance = this;
		this.showQuestOnStart = entityTemplateId;
		ButtonPositions = new Dictionary<UIButton, Vector3>();
		// Dictionary.Add throws on a duplicate key, so the same button listed twice in Buttons
		// makes Init fail here.
		foreach (UIButton btn in Buttons)
		{
			ButtonPositions.Add(btn, btn.gameObject.transform.localPosition);
		}
		UIPanel panel = gameObject.GetComponent<UIPanel>();
		panel.alpha = .005f;
		MapRoot.SetActive(false);
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public override void PlayOpenAnim()
	{
		// Reports the open animation as finished straight away, then shows the map and leaves the
		// panel alpha change to the coroutine.
		OnOpenAnimComplete();
        MapRoot.SetActive(true);
        StartCoroutine(DelayedOpen());
	}

    protected IEnumerator DelayedOpen()
    {
        // Yielding 0 waits a single frame before the panel becomes fully opaque.
        yield return 0;
        UIPanel panel = gameObject.GetComponent<UIPanel>();
        panel.alpha = 1f;
    }

	public override void OnOpen()
	{
	    // Passes the id given to Init on to the sidebar.
	    Sidebar.Init(this, this.showQuestOnStart);
	}

	public override void PlayCloseAnim()
	{
		// Closing plays no animation here and goes straight to DelayedCleanup.
		DelayedCleanup();
	}

	public override void OnSync()
	{
        // Forces a rebuild of the stored id even though it has not changed. DisplayQuest also
        // switches the popup to quest mode, so after a sync a campaign's current quest is shown as
        // a plain quest.
        DisplayQuest(entityTemplateId, true);
	}

	protected void CleanUpDots()
	{
		// Destroys any dots from the last drawing and always leaves PathDots as a new empty list,
		// so drawPathForFlags can add to it even on the first call.
		if (this.PathDots != null) {
			for (int i = 0; i < PathDots.Count; i++) {
				Destroy(PathDots[i]);
			}
			this.PathDots.Clear();
		}
		this.PathDots = new List<GameObject>();
	}

    /// <summary>
    /// Resets the popup to the campaign layout, which keeps only the title, narrator and start
    /// button, then draws the map at the end of the frame. Clearing entityTemplateId lets
    /// DrawCampaignPaths tell when no quest in the mission is open.
    /// </summary>
    public void DisplayCampaign(string entityTemplateId)
    {
        IsCampaign = true;
        this.entityTemplateId = null;

        Header.SetActive(true);
        BottomBar.SetActive(true);

		ProgressionRoot.SetActive(false);
		CleanUpDots();

        CleanupMapNodes();
        // CleanupMapNodes leaves CampaignNodes null, and DrawCampaignPaths adds to it without
        // checking, so the list must be created here first.
        CampaignNodes = new List<GameObject>();

        HomeCircle.SetActive(false);

        ObjectiveHeaderRoot.SetActive(false);

        TimerRoot.SetActive(false);
        TimeBar.gameObject.SetActive(false);
        Success.gameObject.SetActive(false);
        CompleteButton.gameObject.SetActive(false);
        RushButton.gameObject.SetActive(false);
        HeaderDividerRoot.SetActive(false);

        StartButton.gameObject.SetActive(true);
        // The start button reads as a battle button in campaign mode, and OnStartQuest takes the
        // IsCampaign branch for it.
        this.StartLabel.text = JB.Loc("battle_button");

        StartButton.isEnabled = true;

        // Narrow narrator layout: x 106 and width 252. The full width layout (x 174, width 500) is
        // used when the campaign is complete or the quest hides everything.
        NarratorLabel.gameObject.transform.localPosition = new Vector3(106, NarratorLabel.gameObject.transform.localPosition.y, NarratorLabel.gameObject.transform.localPosition.z);
        NarratorLabel.SetWidth(252);

        Sidebar.RefreshChildren();
        // Puts the sidebar's scroll panel one depth above the popup's own panel.
        Sidebar.ScrollView.GetComponent<UIPanel>().depth = GetComponent<UIPanel>().depth + 1;

        StartCoroutine(WaitAndDrawCampaignPaths(entityTemplateId));
    }

    protected IEnumerator WaitAndDrawCampaignPaths(string entityTemplateId)
    {
        // Runs the drawing after the current frame has finished rendering.
        yield return new WaitForEndOfFrame();
        DrawCampaignPaths(entityTemplateId);
    }

	/// <summary>
	/// Walks the mission's quests in order. Each quest that passes the "Locked" check overwrites
	/// entityTemplateId, questConfig and the header text, so the last passing quest in the array is
	/// the one left on screen. Every quest also gets a map node unless its battle entity is
	/// missing, and consecutive nodes are then joined by dotted paths.
	/// </summary>
	protected void DrawCampaignPaths(string entityTemplateId)
    {
        var mission = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId).GetComponent<MissionComponent>();
        LastMissionViewed = entityTemplateId;
        GameObject lastNode = null;
        for (int i = 0; i < mission.Quests.Length; ++i)
        {
            GameObject currentQuest = ServiceLocator.EntityTemplates.getEntityTemplateByName(mission.Quests[i]);
            QuestComponent questComponent = currentQuest.GetComponent<QuestComponent>();
            if (questComponent.Requirements.Check("Locked").Success)
            {
                // All quests that are not locked can be started
                // we stop at the first unlocked quest to set it as the current quest
                this.entityTemplateId = mission.Quests[i];
                // questConfig is read later by OnStartQuest, which takes the battle from the first
                // task requirement of this quest.
                this.questConfig = currentQuest.GetComponent<QuestComponent>();
                if (!String.IsNullOrEmpty(questComponent.QuestTitle))
                {
                    // The title uses JB.Loc of QuestTitle when one is set, else JB.Loc of the
                    // quest id plus "_title". The narrator text below falls back the same way with
                    // "_desc".
                    TitleLabel.text = JB.Loc(questComponent.QuestTitle, "Quests");
                }
                else
                {
                    TitleLabel.text = JB.Loc(mission.Quests[i] + "_title", "Quests");
                }
                if (!String.IsNullOrEmpty(questComponent.QuestDescription))
                {
                    NarratorLabel.text = JB.Loc(questComponent.QuestDescription, "Quests");
                }
                else
                {
                    NarratorLabel.text = JB.Loc(mission.Quests[i] + "_desc", "Quests");
                }
                // An "event" mission hides the reward block and shows its entry cost, taken from
                // the CombatComponent of the first task's battle entity.
                if (mission.SpecialFlag == "event")
                {
                    RewardRootGO.SetActive(false);
                    EventDetailsRootGO.SetActive(true);
                    int cost = 0;
                    string costResource = String.Empty;
                    // it's an event, show the tickets information
                    if (questConfig.QuestTasks.Requirements[0].Type == "CombatRequirement")
                    {
                        // Cost stays 0, and the cost block stays hidden, when the first task is
                        // not a CombatRequirement or the battle entity or its CombatComponent is
                        // missing.
                        var counterReq = questConfig.QuestTasks.Requirements[0];
                        var counter = ServiceLocator.EntityTemplates.getEntityTemplateByName(counterReq.CounterName);
                        if (counter != null)
                        {
                            var combat = counter.GetComponent<CombatComponent>();
                            if (combat != null)
                            {
                                costResource = combat.GetRequiredResource();
                                cost = combat.GetRequiredResourceAmount();
                            }
                        }
                    }
                    if (cost > 0)
                    {
                        CampaignCostRootGO.SetActive(true);
                        // Food shows only the cost, while any other resource shows held over
                        // needed. For example, holding 3 of a resource that costs 5 shows "3/5".
                        if (costResource == "e_resource_food")
                        {
                            CampaignCostLabel.text = cost.ToString("N0");
                        }
                        else
                        {
                            CampaignCostLabel.text = GameState.Player.GetResourceValue(costResource).ToString("N0") + "/" + cost.ToString("N0");
                        }
                        // The label turns orange-red whenever the player holds less than the cost,
                        // whether or not the cost is food.
                        if (GameState.Player.GetResourceValue(costResource) < cost)
                        {
                            CampaignCostLabel.color = new Color(253f / 255f, 104f / 255f, 48f / 255f);
                        }
                        else
                        {
                            CampaignCostLabel.color = Color.white;
                        }
                        // Old icon children are removed before a new icon is loaded so icons do
                        // not stack on repeated draws.
                        CampaignCostIconGO.DestroyAllChildren();
                        CampaignCostIconGO.LoadResourceIcon(costResource, 25);
                    }
                    else
                    {
                        CampaignCostRootGO.SetActive(false);
                    }

                    EventTitleLabel.text = JB.Loc("event_battle");
                    // Any quest id containing "boss" swaps in the boss battle title.
                    if (mission.Quests[i].Contains("boss"))
                    {
                        EventTitleLabel.text = JB.Loc("event_boss_battle");
                    }
                }
                else
                {
                    RewardRootGO.SetActive(true);
                    EventDetailsRootGO.SetActive(false);
                    CampaignCostRootGO.SetActive(false);
                }

                // Speakers
                var asset = currentQuest.GetComponent<AssetComponent>();
                // ShowNarrator also hides TaskSlotRoot and shows DescriptionRoot, which is the
                // campaign layout.
                this.ShowNarrator(asset);

                // parse the reqs / rewards
                // for campaigns, fight is the main objective / reward

                var req = questConfig.QuestTasks.Requirements[0];
                // The battle is named by the first task's CounterName. When that entity is
                // missing, continue skips the XP label and this quest's map node and path link.
                GameObject counterEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(req.CounterName);
                if (counterEntity == null)
                {
                    continue;
                }
                TriggerComponent qt = currentQuest.GetComponent<TriggerComponent>();

                // Only the OnSuccess grants are read. Without an "e_resource_accountxp" entry
                // InfluenceQty keeps whatever text it held before.
                Dictionary<string, double> grants = ServiceLocator.TriggerManager.GetGrants(qt.GetTriggersByKey("OnSuccess"), null);
                if(grants.ContainsKey("e_resource_accountxp")){
                    InfluenceQty.text = grants["e_resource_accountxp"].ToString("N0");
                }
            }
            // A missing destination falls back to dest_1. A destination of "NONE" (any case) that
            // is not a map child gets no node, and nothing is added to the list.
            string dest = string.IsNullOrEmpty(questComponent.Destination) ? "dest_1" : questComponent.Destination;
            GameObject node = null;
            // Destinations are looked up by child name directly under MapRoot.
            Transform targetit = MapRoot.transform.Find(dest);
            if (targetit != null)
            {
                node = AddMapNode(mission.Quests[i], targetit.localPosition);
            }
            else if (dest.ToUpper() != "NONE")
            {
                // An unknown destination, unless it is "NONE", falls back to the position of the
                // "dest_1" child, which must exist.
                node = AddMapNode(mission.Quests[i], MapRoot.transform.Find("dest_1").localPosition);
            }
            if (node != null)
            {
                CampaignNodes.Add(node);
            }

            lastNode = node;

        }

        // No quest passed the lock check, so the mission is shown as finished with the wide
        // narrator layout and the "e_quest_campaign_end" speaker, and the start button root is
        // hidden.
        if (String.IsNullOrEmpty(this.entityTemplateId))
        {
            NarratorLabel.SetWidth(500);
            TitleLabel.text = JB.Loc("campaign_complete_title", "Quests");
            NarratorLabel.gameObject.transform.localPosition = new Vector3(174, NarratorLabel.gameObject.transform.localPosition.y, NarratorLabel.gameObject.transform.localPosition.z);
            NarratorLabel.text = JB.Loc("campaign_complete_body", "Quests");
            string speakerId = "e_quest_campaign_end";
            GameObject speaker = ServiceLocator.EntityTemplates.getEntityTemplateByName(speakerId);
            this.ShowNarrator(speaker.GetComponent<AssetComponent>());
            StartRoot.SetActive(false);
        }
        else
        {
            StartRoot.SetActive(true);
        }

        // Joins node i to node i + 1, so 4 nodes give 3 paths. Skipped quests leave no gap,
        // because only created nodes are in the list.
        var nodesToJoin = CampaignNodes.ToArray();
        // Joins each node to the next.
        for (int i = 0; i + 1 < nodesToJoin.Length; i++){
            drawPathForFlags(nodesToJoin[i], nodesToJoin[i + 1], MapRoot, false);
        }
    }

	/// <summary>
	/// Rebuilds the popup for one quest. It resets the layout, fires view triggers, fills the title
	/// and description, sets up each task row and the saved state, picks the button set, and leaves
	/// the map and mission circles to the end of the frame. Without force, asking for the id
	/// already shown does nothing.
	/// </summary>
	public void DisplayQuest(string entityTemplateId, bool force = false)
	{
        if (this.entityTemplateId == entityTemplateId && !force)
        {
            return;
        }

        StartRoot.SetActive(true);
        Header.SetActive(true);
        BottomBar.SetActive(true);
        NarratorLabel.gameObject.transform.localPosition = new Vector3(106, NarratorLabel.gameObject.transform.localPosition.y, NarratorLabel.gameObject.transform.localPosition.z);
        NarratorLabel.SetWidth(252);

        // Leaving campaign mode clears LastMissionViewed, so a later campaign start cannot pick up
        // an old mission.
        IsCampaign = false;
        LastMissionViewed = null;
        this.entityTemplateId = entityTemplateId;
		CleanUpDots();
		CleanupMapNodes();

        CampaignCostRootGO.SetActive(false);
        EventDetailsRootGO.SetActive(false);
        RewardRootGO.SetActive(true);

        StartLabel.text = JB.Loc("quest_start_label");
        ObjectiveHeaderRoot.SetActive(true);
        HeaderDividerRoot.SetActive(false);

        var questEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
        // "OnView" fires on every display, while "OnViewOnce" fires only when Util.DoOnce allows
        // the key made from the id plus "_view_once".
        ServiceLocator.TriggerManager.HandleTrigger(questEntity, "OnView");

        if (Util.DoOnce(entityTemplateId+"_view_once")){
            ServiceLocator.TriggerManager.HandleTrigger(questEntity, "OnViewOnce");
        }

		this.questConfig = questEntity.GetComponent<QuestComponent>();
        if (!String.IsNullOrEmpty(questConfig.QuestTitle))
        {
            TitleLabel.text = JB.Loc(questConfig.QuestTitle, "Quests");
        }
        else
        {
            TitleLabel.text = JB.Loc(entityTemplateId + "_title", "Quests");
        }

        if (!String.IsNullOrEmpty(questConfig.QuestDescription))
        {
            DescLabel.text = JB.Loc(questConfig.QuestDescription, "Quests");
        }
        else
        {
            DescLabel.text = JB.Loc(entityTemplateId + "_desc", "Quests");
        }

        var asset = questEntity.GetComponent<AssetComponent>();

        // HideEverything quests skip task rows, timers and the map, and show only a narrator page.
        if (!questConfig.HideEverything)
        {
            TaskSlotRoot.SetActive(true);
            DescriptionRoot.SetActive(false);

            Dictionary<string, double> grants = ServiceLocator.TriggerManager.GetGrants(questEntity.GetComponent<TriggerComponent>().GetTriggersByKey("OnSuccess"), null);
            // The account XP label is only set when the quest grants account XP.
            if (grants.ContainsKey("e_resource_accountxp"))
            {
                InfluenceQty.text = grants["e_resource_accountxp"].ToString("N0");
            }
            // Existing Quests / Notifications
            EntityPersistentData currentQuestData = GameState.Player.GetQuestByEntityTemplateId(entityTemplateId);

            // The success bar is reset to zero with "0%" text. updateSuccessDisplay recomputes it
            // once heroes are assigned.
            Success.value = 0f;
            Success.SyncDisplayValue();
            SuccessPercent.text = "SUCCESS (OR BETTER): " + "0%";

            // The planned duration is shown before the quest starts. Update later replaces the
            // countdown with live values.
            TimeLabel.text = Util.FormatTime(questConfig.QuestDuration, true, false);

            // clean up Tasks
            foreach (var task in this.TaskContainers)
            {
                task.DestroyAllChildren();
            }

            // Mission Reward object
            MissionReward.DestroyAllChildren();

            // A fresh array sized to the requirement count, filled by the SetupRequirement calls
            // below. setupMapNodeTasks, canStartQuest and the click handlers all read it.
            reqs = new Requirement[questConfig.QuestTasks.Requirements.Length];

            // set default styles for all of the task rows
            foreach (var sp in this.PlusSprites)
            {
                // Every row is first reset to its default look: plus shown, check and X hidden,
                // and buttons enabled. SetupRequirement then changes what each requirement needs.
                sp.gameObject.SetActive(true);
            }
            foreach (var sp in this.CheckSprites)
            {
                sp.gameObject.SetActive(false);
            }
            foreach (var sp in this.XSprites)
            {
                sp.gameObject.SetActive(false);
            }
            foreach (UISprite bg in this.TaskBGSprites)
            {
                bg.gameObject.GetComponent<UIButton>().enabled = true;
                bg.gameObject.GetComponent<UIButtonScale>().enabled = true;
            }
            questNotStarted = true;
            // Always three rows. SetupRequirement hides any row past the requirement count.
            for (int i = 0; i < 3; i++)
            {
                SetupRequirement(i);
            }

            // finally we need to setup our persistent data
            if (currentQuestData != null)
            {
                // Saved heroes replace the slots before SetupWithPersistentData reassigns them,
                // and the saved data decides the button set and which rows show as done.
                heroes = currentQuestData.Quest.QuestHeroes.ToArray();
                SetupWithPersistentData(currentQuestData);
            }
            else
            {
                // Slots are cleared before UpdateStartButton so the start check counts no leftover
                // heroes from an earlier quest.
                heroes = new string[3];
                // Normal Quest
                if (questConfig.QuestDuration != 0)
                {
                    // A timed quest waits for Start, and its button stays disabled until
                    // canStartQuest passes.
                    UpdateStartButton();
                    TimerRoot.SetActive(true);
                    TimeBar.gameObject.SetActive(false);
                    CompleteButton.gameObject.SetActive(false);
                    RushButton.gameObject.SetActive(false);
                    StartButton.gameObject.SetActive(true);
                    Success.gameObject.SetActive(true);
                }
                // Instant Quests.  Skip the timers and task rows and only show a complete button
                else
                {
                    TimerRoot.SetActive(false);
                    TimeBar.gameObject.SetActive(false);
                    Success.gameObject.SetActive(false);
                    CompleteButton.gameObject.SetActive(true);
                    RushButton.gameObject.SetActive(false);
                    StartButton.gameObject.SetActive(false);
                }
            }

            // The complete button is enabled only when the quest manager reports the quest
            // complete, whatever button set was chosen above.
            UpdateCompleteButton();

            // Map drawing is deferred to the end of the frame, and setupMapNodeTasks there reads
            // the check sprites set above.
            StartCoroutine(WaitAndDrawQuestPaths());
        }
        else
        {
            ProgressionRoot.SetActive(false);
            // A new empty list replaces the one CleanupMapNodes set to null, so no node from an
            // earlier display is kept.
            CampaignNodes = new List<GameObject>();
            HomeCircle.SetActive(false);
            ObjectiveHeaderRoot.SetActive(false);
            TimerRoot.SetActive(false);
            TimeBar.gameObject.SetActive(false);
            Success.gameObject.SetActive(false);
            CompleteButton.gameObject.SetActive(false);
            RushButton.gameObject.SetActive(false);
            HeaderDividerRoot.SetActive(false);

            this.ShowNarrator(asset);
            // The narrator page always uses the id plus "_title" and "_body", ignoring QuestTitle,
            // and replaces the title set above.
            TitleLabel.text = JB.Loc(entityTemplateId + "_title", "Quests");
            NarratorLabel.SetWidth(500);
            NarratorLabel.gameObject.transform.localPosition = new Vector3(174, NarratorLabel.gameObject.transform.localPosition.y, NarratorLabel.gameObject.transform.localPosition.z);
            NarratorLabel.text = JB.Loc(entityTemplateId + "_body", "Quests");
            StartRoot.SetActive(false);
        }

        Sidebar.RefreshChildren();
        Sidebar.ScrollView.GetComponent<UIPanel>().depth = GetComponent<UIPanel>().depth + 1;
	}

	protected IEnumerator WaitAndDrawQuestPaths()
	{
		yield return new WaitForEndOfFrame();
		DrawQuestPaths();
	}

	/// <summary>
	/// setupMap must run before setupMission, since both read questConfig and setupMap places the
	/// node that may need task labels.
	/// </summary>
	protected void DrawQuestPaths()
	{
		setupMap();
		setupMission();
	}

    public bool CanAssignMore()
    {
        // There is no limit on assignments here: this always returns true.
        return true;
    }

    /// <summary>
    /// Fills the narrator portrait from the asset's Speaker and switches to the description layout.
    /// The speaker is first looked up as an entity template; when none exists it is parsed as a
    /// player hero with ParseHero. If neither yields data the portrait is left empty. questAsset
    /// must not be null.
    /// </summary>
    protected void ShowNarrator(AssetComponent questAsset)
    {
        // Check that description portrait exists
        if (this.DescriptionPortrait == null)
        {
            // The portrait is created only once and kept. Its own UIPanel is destroyed after it is
            // attached under DescChicletContainer.
            GameObject descriptionHero = ServiceLocator.ResourceCache.FetchPrefabFromDisk("QuestNarrationHeroPortrait");
            DescChicletContainer.AddChild(descriptionHero);
            DescChicletContainer.SetActive(true);
            descriptionHero.transform.localPosition = new Vector3(-75, -85);
            descriptionHero.transform.localScale = Vector3.one;
            Destroy(descriptionHero.GetComponent<UIPanel>());
            this.DescriptionPortrait = descriptionHero.GetComponent<HeroPortrait>();
        }

        // Removes whatever the last speaker left before drawing the new one.
        this.DescriptionPortrait.gameObject.DestroyAllChildren();


        GameObject hero = ServiceLocator.EntityTemplates.getEntityTemplateByName(questAsset.Speaker);
        EntityPersistentData persHero = null;
        StatisticsComponent statsComp = null;
        if (hero != null)
        {
            statsComp = hero.GetComponent<StatisticsComponent>();
        }
        else
        {
            persHero = GameState.Player.ParseHero(questAsset.Speaker);
        }
        // force the Z-axis of the portrait to be above the UIPanel
        this.DescriptionPortrait.OnLoadedCallback = new TimeoutHandler(() => 
            {
                // Assigned before Init so it is set whenever the portrait reports it has loaded.
                // It then puts Base at depth 7 and Hair at depth 8.
                if (this.DescriptionPortrait != null && this.DescriptionPortrait.Base != null)
                {
                    this.DescriptionPortrait.Base.GetComponent<UIWidget>().depth = 7;
                    if (this.DescriptionPortrait.Hair != null)
                    {
                        this.DescriptionPortrait.Hair.GetComponent<UIWidget>().depth = 8;
                    }
                }
            }
        );
        if (persHero != null)
        {
            this.DescriptionPortrait.Init(persHero, false);
        }
        else if (statsComp != null)
        {
            this.DescriptionPortrait.InitWithStatsComp(statsComp, false);
        }

        this.TaskSlotRoot.SetActive(false);
        this.DescriptionRoot.SetActive(true);
    }

	/// <summary>
	/// Draws up to four numbered circles for the quest's place in its mission, with paths linking
	/// the circles up to the current one, and shows the mission reward, which is a hero if one is
	/// set or else the first resource or loot grant in the mission's OnComplete triggers. A quest
	/// with no mission shows a single circle marked 1 and no reward.
	/// </summary>
	protected void setupMission()
	{
        ProgressionRoot.SetActive(true);
        // turn off all the progression rings
        for (int i = 0; i < 4; i++)
        {
            this.MissionCircleRoots[i].SetActive(false);
            this.MissionFilledCircles[i].SetActive(false);
            this.MissionActiveCircles[i].SetActive(false);
        }

        // With no mission only circle 0 is shown, marked "1", and both reward blocks and the
        // divider stay hidden.
        if (string.IsNullOrEmpty(this.questConfig.Mission))
        {
            this.MissionCircleRoots[0].SetActive(true);
            this.MissionLabels[0].text = (1).ToString();
            this.MissionQuantity.transform.parent.gameObject.SetActive(false);
            this.MissionRoot.SetActive(false);
            MissionHeroChiclet.gameObject.SetActive(false);
            return;
        }
        HeaderDividerRoot.SetActive(true);
		MissionComponent mission = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.questConfig.Mission).GetComponent<MissionComponent>();
		TriggerComponent qt = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.questConfig.Mission).GetComponent<TriggerComponent>();
		int questIndex = -1;
		// Finds the quest's position within the mission. When the quest is missing from the list a
		// warning is logged and every circle stays hidden.
		for (int i = 0; i < mission.Quests.Length; i++) {
			if (mission.Quests[i] == this.entityTemplateId) {
				questIndex = i;
				break;
			}
		}

		if (questIndex < 0) {
			GameLog.warn("Mission/quest mismatch");
			return;
		}

        MissionRoot.SetActive(true);
        this.MissionHeroChiclet.gameObject.SetActive(false);
        TooltipHeroChiclet.gameObject.SetActive(false);
        this.MissionQuantity.transform.parent.gameObject.SetActive(false);
        int startIndex = 0;
        // More than four quests slide a window of four. For example, with 7 quests and the current
        // quest at index 5, startIndex is min(3, 5) = 3, so the circles read 4, 5, 6, 7, circles 4
        // and 5 are filled, 6 is active and 7 is plain.
        if(mission.Quests.Length > 4){
            startIndex = Math.Min(mission.Quests.Length - 4, questIndex);
        }
        for (int i = 0, end = Math.Min(mission.Quests.Length, 4); i < end; ++i)
        {
            this.MissionLabels[i].text = (startIndex + i + 1).ToString();
            this.MissionCircleRoots[i].SetActive(true);
            if(startIndex + i < questIndex){
                this.MissionFilledCircles[i].SetActive(true);
            }
            if(startIndex + i == questIndex){
                this.MissionActiveCircles[i].SetActive(true);
            }
            // A path joins circle i - 1 to circle i only while circle i is at or before the
            // current quest. In the example above the links into 5 and 6 are drawn and the link
            // into 7 is not.
            if (i > 0 && startIndex + i <= questIndex)
            {
                drawPathForFlags(MissionCircleRoots[i - 1], MissionCircleRoots[i], MissionRoot, false);
            }
        }

		// if we have a mission win reward, it will be in the OnComplete() trigger for the mission
		TriggerData[] triggers = null;
		// The mission reward is read from the mission's own "OnComplete" triggers.
		if (qt != null) {
			triggers = qt.GetTriggersByKey("OnComplete");
		}

		bool reward = false;
		// are we unlocking new heroes based on mission completion?
		if (!String.IsNullOrEmpty(mission.HeroReward))
		{
			// A hero reward takes precedence, and the trigger grants are not checked in that case.
			reward = true;
			GameObject rewardHero = ServiceLocator.EntityTemplates.getEntityTemplateByName(mission.HeroReward);
			this.MissionHeroChiclet.InitWithStatsComp(rewardHero.GetComponent<StatisticsComponent>(), true);
			this.MissionHeroChiclet.gameObject.SetActive(true);
            MissionHeroClass.text = JB.Loc(mission.HeroReward, "Classes").ToUpper();
            MissionHeroName.text = JB.Loc(mission.HeroReward + "_name", "Classes");
            MissionHeroBanner.spriteName = "Icon" + (rewardHero.GetComponent<StatisticsComponent>().Class) + "@sprite";
		}
		else if (qt != null && triggers != null && triggers.Length > 0)
		{
			// Only the first trigger whose ActionType is "GrantResource" or "GrantLoot" is shown,
			// and break stops the search there.
			foreach (var trigger in triggers)
			{
				if (trigger.ActionType == "GrantResource" || trigger.ActionType == "GrantLoot")
				{
					reward = true;
					// This is probably a resource
                    GameObject rewardResource = ServiceLocator.EntityTemplates.getEntityTemplateByName(trigger.ActionKey);
                    this.MissionQuantity.transform.parent.gameObject.SetActive(true);
                    this.MissionQuantity.text = trigger.ActionQuantity.ToString("N0");
					AssetComponent asset = rewardResource.GetComponent<AssetComponent>();
					if (asset != null)
					{
                        // The framed icon is built through the resource cache and sized to half
                        // scale at depth 3. A null result adds nothing.
                        ServiceLocator.ResourceCache.Create(asset.FramedIcon, this.MissionReward, delegate(GameObject go) {
                            if (go != null) {
    							this.MissionReward.AddChild(go);
    							go.transform.localPosition = Vector3.zero;
    							go.transform.localScale = Vector3.one / 2f;
    							go.GetComponent<UIWidget>().depth = 3;
                            }
                        });
					}
					break;
				}
			}
		}
		// Without either kind of reward the whole mission reward area is hidden.
		if (!reward)
		{
			this.MissionRoot.SetActive(false);
            this.MissionQuantity.transform.parent.gameObject.SetActive(false);
        }
	}

    public void PlayStab()
    {
    }

	/// <summary>
	/// Fades the hero reward tooltip in by toggling every TweenAlpha under it, then schedules
	/// ReverseHeroTween 2 seconds later. The flag ignores clicks until EndHeroTween clears it.
	/// </summary>
	public void OnHeroMissionRewardClick()
	{
		if (heroTweenPlaying)
		{
			return;
		}
		ServiceLocator.SoundManager.ButtonClick();
		this.heroTweenPlaying = true;
		foreach (var tween in MissionHeroTooltip.GetComponentsInChildren<TweenAlpha>()) {
			tween.Toggle();
		}
		ServiceLocator.CoroutineEngine.SetTimeout(2f, new TimeoutHandler(ReverseHeroTween));
	}

	/// <summary>
	/// Toggles every tween back but subscribes EndHeroTween to the first tween only, so the finish
	/// callback runs once.
	/// </summary>
	protected void ReverseHeroTween()
	{
		bool subscribed = false;
		foreach (var tween in MissionHeroTooltip.GetComponentsInChildren<TweenAlpha>()) {
			if (!subscribed)
			{
				subscribed = true;
				tween.AddOnFinished(this.EndHeroTween);
			}
			tween.Toggle();
		}
	}

	/// <summary>
	/// Replaces each tween's onFinished list with an empty one, so the subscription from
	/// ReverseHeroTween does not fire on later toggles.
	/// </summary>
	protected void EndHeroTween()
	{
		this.heroTweenPlaying = false;
		foreach (var tween in MissionHeroTooltip.GetComponentsInChildren<TweenAlpha>()) {
			tween.onFinished = new List<EventDelegate>();
		}
	}

    /// <summary>
    /// Creates a "QuestMapNode" prefab for the quest, initialised with this popup, as a child of
    /// MapRoot at the given local position and unit scale.
    /// </summary>
    protected GameObject AddMapNode(string questId, Vector3 nodePos)
    {
        GameObject dest = ServiceLocator.ResourceCache.FetchPrefabFromDisk("QuestMapNode");
        var dqmn = dest.GetComponent<QuestMapNode>();
        dqmn.Init(questId, this);
        this.MapRoot.AddChild(dest);
        dest.transform.localPosition = nodePos;
        dest.transform.localScale = Vector3.one;
        return dest;
    }

    protected void CleanupMapNodes()
    {
        if (DestinationNode != null)
        {
            // The destination node goes through Destroy, which waits until the end of the frame,
            // while campaign nodes go through DestroyImmediate below.
            Destroy(DestinationNode);
        }
        DestinationNode = null;
        if (CampaignNodes != null)
        {
            foreach (GameObject node in CampaignNodes)
            {
                DestroyImmediate(node);
            }
        }
        // Both references end null, so DisplayCampaign and DisplayQuest create a new CampaignNodes
        // list before they add to it.
        CampaignNodes = null;
    }

	/// <summary>
	/// Places the quest's node on the map. No destination puts the node inside HomeCircle in home
	/// mode with its task list. A destination that names a child of MapRoot puts it at that child
	/// in travel mode with a path from HomeCircle. Any other destination shows HomeCircle with no
	/// node and no path.
	/// </summary>
	protected void setupMap()
	{
        string dest = string.IsNullOrEmpty(questConfig.Destination) ? string.Empty : questConfig.Destination;

        HomeCircle.SetActive(true);


        if (dest == string.Empty)
		{
            this.HomeSubTravel.SetActive(false);
            this.HomeSubHome.SetActive(true);
            // The node is first added under MapRoot, then moved under HomeCircle and centred
            // there.
            DestinationNode = AddMapNode(entityTemplateId, Vector3.zero);
            this.HomeCircle.AddChild(DestinationNode);
            this.DestinationNode.transform.localPosition = new Vector3(0f, 0f);
            this.setupMapNodeTasks();
		}
		else if (MapRoot.transform.Find(dest) != null)
		{
            this.HomeSubTravel.SetActive(true);
            this.HomeSubHome.SetActive(false);
            DestinationNode = AddMapNode(entityTemplateId, MapRoot.transform.Find(dest).localPosition);
			this.drawPathForFlags(HomeCircle, DestinationNode, MapRoot, false);
		}
	}

	protected void setupMapNodeTasks()
	{
        // The node's own quest root is hidden, and each row appears instead as a task on the node.
        QuestMapNode dqmn = this.DestinationNode.GetComponent<QuestMapNode>();
        dqmn.QuestRoot.SetActive(false);
        // Only building, roster and creature requirements get a task line. The done flag comes
        // from whether that row's check sprite is active, so this has to run after the rows are
        // set up.
        for (var i = 0; i < this.reqs.Length; i++)
        {
            var req = this.reqs[i];
            if (req.Type == "PlaceBuildingRequirement" ||
                req.Type == "UpgradeBuildingRequirement" ||
                req.Type == "BuildingsOwnedRequirement")
            {
                dqmn.SetupTask(i, JB.Loc(req.CounterName+"_title", "Buildings"), this.CheckSprites[i].gameObject.activeSelf);
            }
            else if (req.Type == "RosterRequirement")
            {
                dqmn.SetupTask(i, JB.Loc(this.entityTemplateId+"_"+i.ToString()+"_subheader", "Quests"), this.CheckSprites[i].gameObject.activeSelf);
            }
            else if (req.Type == "CreatureOwnedRequirement")
            {
                dqmn.SetupTask(i, JB.Loc(req.CounterName, "Resources"), this.CheckSprites[i].gameObject.activeSelf);
            }
        }
	}

	/// <summary>
	/// Lays a dotted line of "Line" prefabs from startFlag to endFlag in pathRoot's local space,
	/// and adds each dot to PathDots. Dots are evenly spaced and the endpoints are left bare. For
	/// example, flags at (0,0) and (90,0) give dist 90, numDotsf 5 at spacing 18, and dots at x 18,
	/// 36, 54 and 72.
	/// </summary>
	protected void drawPathForFlags(GameObject startFlag, GameObject endFlag, GameObject pathRoot, bool animate)
	{

        var sX = startFlag.transform.localPosition.x;
        var sY = startFlag.transform.localPosition.y;
		var eX = endFlag.transform.localPosition.x;
		var eY = endFlag.transform.localPosition.y;
		var dX = eX - sX;
		var dY = eY - sY;

        // dY is negated here and negated back in rY below, so the rotation and the dot offsets
        // agree on direction.
        var angle = Mathf.Atan2(-dY, dX);
        var dist = Mathf.Sqrt(Mathf.Pow(dY, 2) + Mathf.Pow(dX, 2));

		// Animated paths use denser dots, 4 apart, each sliding in after a staggered delay. Every
		// caller in this file passes false, which gives dots 18 apart placed at once.
		var spacing = animate ? 4f : 18f;
        var numDotsf = Mathf.Floor(dist / spacing);
		var animTime = 0.75f;
		// dotDelay spreads the starts over 0.75 seconds. When dist is below the spacing numDotsf
		// is 0 and no dots are made.
		var dotDelay = animate ? animTime / numDotsf : .1f;

		for (int i = 1; i < numDotsf; i++) {
            var rm = ((float)i / numDotsf) * dist;
            var rX = Mathf.Cos(angle) * rm;
            var rY = -1 * Mathf.Sin(angle) * rm;
			string lineType = "Line";
            var line = ServiceLocator.ResourceCache.FetchPrefabFromDisk(lineType);
            line.layer = pathRoot.layer;
			// Turns each dot to lie along the line, with the angle converted to degrees and
			// subtracted from 360.
			line.transform.Rotate(new Vector3(0, 0, 360 - angle * 180f / Mathf.PI));
			PathDots.Add(line);
			line.transform.parent = pathRoot.transform;
			line.transform.localScale = Vector3.one;
			line.GetComponent<UIWidget>().depth = 3;
			if (animate)
			{
                // Animated dots start at z 10 and the iTween below moves them to the resting z of
                // -3, the same z that static dots get straight away.
                line.transform.localPosition = new Vector3((rX) + sX, (rY + sY), 10f);
			}
			else
			{
                line.transform.localPosition = new Vector3((rX) + sX, (rY + sY), -3f);
			}
			if (animate) {
				iTween.MoveTo(line, iTween.Hash("delay", i * dotDelay, "isLocal", true, "position", new Vector3(line.transform.localPosition.x, line.transform.localPosition.y, -3f), "time", 2f));
			}
		}
	}

    /// <summary>
    /// Fills one task row from requirement index of the quest, or hides the row when the quest has
    /// fewer requirements. It chooses between the hero row style and the passive row style, sets
    /// the labels and deep link text, and then marks the row done (check), blocked (X) or pending
    /// by requirement type. Done checks read live state or saved progress, and for
    /// ResourceRequirement they may register progress on the spot.
    /// </summary>
    protected void SetupRequirement(int index)
    {
        if (this.questConfig.QuestTasks.Requirements.Length > index)
        {
            this.TaskBGSprites[index].gameObject.GetComponent<UIButtonScale>().enabled = true;
            this.PlusSprites[index].gameObject.SetActive(true);
            this.TaskLabels[index].gameObject.SetActive(true);
            this.TaskBGSprites[index].gameObject.SetActive(true);
            this.TaskDecos[index].SetActive(true);
            
            this.TaskRoots[index].SetActive(true);
            Requirement req = this.questConfig.QuestTasks.Requirements[index];
            // Filling reqs here is what later handlers rely on. An index past the requirement
            // count leaves its entry null.
            reqs[index] = req;
            Dictionary<string, object> args = null;
            if (req.Type == "RosterRequirement")
            {
                args = new Dictionary<string, object>();
                // Roster labels get a HeroEtID argument built as "e_hero_" plus StringValue plus
                // "_female", all lower case.
                string hero = ("e_hero_" + req.StringValue + "_female").ToLower();
                args.Add("HeroEtID", hero);
            }

            //show macro values in label
            this.TaskLabels[index].text = StringExtensions2.ApplyMacros(reqs[index].GetLocalizedString(args));

            // The passive label carries the same text as the task label, and only one of the two
            // is shown below.
            this.PassiveLabels[index].text = StringExtensions2.ApplyMacros(reqs[index].GetLocalizedString(args));

            this.DeepLinkLabels[index].text = GetDeepLinkLoc(reqs[index]);

            this.SpendLabels[index].text = string.Empty;

            // Only HeroRequirement rows use the clickable task style for hero slots. Every other
            // type shows the passive container with its deep link button.
            if (reqs[index].Type == "HeroRequirement")
            {
                this.PassiveContainers[index].SetActive(false);
                this.TaskLabels[index].gameObject.SetActive(true);
                this.TaskBGSprites[index].gameObject.SetActive(true);
                this.TaskDecos[index].SetActive(true);
            }
            else
            {
                this.PassiveContainers[index].SetActive(true);
                this.TaskLabels[index].gameObject.SetActive(false);
                this.TaskBGSprites[index].gameObject.SetActive(false);
                this.TaskDecos[index].SetActive(false);
            }

            bool simple = false;
            // A CounterRequirement with fewer than two ExtraArguments has nothing to link to. Its
            // buttons and the sprites under the row background are hidden, which matches
            // HandlePassiveClick closing at once and GetDeepLinkLoc keeping the default text.
            if (reqs[index].Type == "CounterRequirement")
            {
                if (reqs[index].ExtraArguments == null || reqs[index].ExtraArguments.Length < 2)
                {
                    simple = true;
                }
            }
            foreach (Transform child in this.PassiveContainers[index].transform)
            {
                if (child.gameObject.GetComponent<UIButton>() != null)
                {
                    child.gameObject.SetActive(!simple);
                }
            }
            foreach (Transform child in this.TaskRowBGSprites[index].transform)
            {
                if (child.gameObject.GetComponent<UISprite>() != null)
                {
                    child.gameObject.SetActive(!simple);
                }
            }

            if (reqs[index].Type == "ConsumeResourceRequirement" || reqs[index].Type == "ResourceRequirement" || reqs[index].Type == "DeltaResourceRequirement")
            {
                // ResourceRequirement counts as done when progress is already recorded or
                // RegisterProgress succeeds now, so simply viewing the quest can record it.
                // DeltaResourceRequirement counts only recorded progress.
                // ConsumeResourceRequirement never counts as done here and always shows its
                // resource icon.
                var checkPass =
                        (reqs[index].Type == "ResourceRequirement" && 
                         (ServiceLocator.QuestManager.CheckProgress(entityTemplateId, index, reqs[index]) || 
                          ServiceLocator.QuestManager.RegisterProgress(entityTemplateId, index, reqs[index])))
                        ||
                        (reqs[index].Type == "DeltaResourceRequirement" && 
                         ServiceLocator.QuestManager.CheckProgress(entityTemplateId, index, reqs[index]));

                if (checkPass)
                {
                    this.SpendLabels[index].text = string.Empty;
                    this.PlusSprites[index].gameObject.SetActive(false);
                    this.XSprites[index].gameObject.SetActive(false);
                    this.CheckSprites[index].gameObject.SetActive(true);
                    this.TaskDecos[index].SetActive(true);
                    this.TaskBGSprites[index].gameObject.SetActive(true);
                    this.PassiveContainers[index].SetActive(false);
                    this.TaskLabels[index].gameObject.SetActive(true);
                }
                else
                {
                    this.XSprites[index].gameObject.SetActive(false);
                    this.PlusSprites[index].gameObject.SetActive(false);
                    this.TaskContainers[index].SetActive(true);
                    GameObject resource = ServiceLocator.EntityTemplates.getEntityTemplateByName(reqs[index].CounterName);
                    AssetComponent rAsset = resource.GetComponent<AssetComponent>();
                    // The icon of the CounterName resource is loaded into the row container at
                    // depth 25. index is the method argument, so the callback fills the right row.
                    ServiceLocator.ResourceCache.Create(rAsset.Icon, this.TaskContainers[index], delegate(GameObject go) {
                        this.TaskContainers[index].AddChild(go);
                        go.GetComponent<UIWidget>().depth = 25;
                        go.transform.localPosition = Vector3.zero;
                        go.transform.localScale = Vector3.one;
                    });
                }
            }
            else if (reqs[index].Type == "PlaceBuildingRequirement" || reqs[index].Type == "UpgradeBuildingRequirement" || reqs[index].Type == "BuildingsOwnedRequirement")
            {
                // Building rows always show the X and have their button and scale effect disabled.
                // Their done state is set later by SetupWithPersistentData.
                this.XSprites[index].gameObject.SetActive(true);
                this.PlusSprites[index].gameObject.SetActive(false);
                this.TaskBGSprites[index].gameObject.GetComponent<UIButton>().enabled = false;
                this.TaskBGSprites[index].gameObject.GetComponent<UIButtonScale>().enabled = false;
            }
            else if (reqs[index].Type == "RosterRequirement" ||
                     reqs[index].Type == "RosterPromoteRequirement" ||
                     reqs[index].Type == "CounterRequirement" ||
                     reqs[index].Type == "CreatureOwnedRequirement" ||
                     reqs[index].Type == "CombatRequirement")
            {
                this.PlusSprites[index].gameObject.SetActive(false);
                // These types are checked with no arguments, so they reflect current game state,
                // not saved quest progress.
                if (reqs[index].Check() == true)
                {
                    this.XSprites[index].gameObject.SetActive(false);
                    this.CheckSprites[index].gameObject.SetActive(true);
                    this.TaskBGSprites[index].gameObject.SetActive(true);
                    this.TaskDecos[index].SetActive(true);
                    this.PassiveContainers[index].SetActive(false);
                    this.TaskLabels[index].gameObject.SetActive(true);
                }
                else
                {
                    this.XSprites[index].gameObject.SetActive(true);
                    this.CheckSprites[index].gameObject.SetActive(false);
                }
            }
            else if (reqs[index].Type == "SendRecruiterRequirement" ||
                     reqs[index].Type == "RecruitHeroRequirement" ||
                     reqs[index].Type == "HeroAttackRequirement" ||
                     reqs[index].Type == "HeroDefendRequirement")
            {
                // Recruit, attack and defend rows show the summon text, and their check gets the
                // saved progress for this row (key is the row index as text), converted to double.
                this.SpendLabels[index].text = JB.Loc("action_text_summon");
                EntityPersistentData currentQuestData = GameState.Player.GetQuestByEntityTemplateId(entityTemplateId);
                var dargs = new Dictionary<string, object>();
                if (currentQuestData != null && currentQuestData.Quest.QuestProgress != null && currentQuestData.Quest.QuestProgress.ContainsKey(index.ToString()))
                {
                    dargs["Progress"] = Convert.ToDouble(currentQuestData.Quest.QuestProgress[index.ToString()]);
                }
                if (reqs[index].Check(dargs))
                {
                    this.PlusSprites[index].gameObject.SetActive(false);
                    this.CheckSprites[index].gameObject.SetActive(true);
                    this.TaskBGSprites[index].gameObject.SetActive(true);
                    this.TaskDecos[index].SetActive(true);
                    this.XSprites[index].gameObject.SetActive(false);
                    this.PassiveContainers[index].SetActive(false);
                    this.TaskLabels[index].gameObject.SetActive(true);
                }
                else
                {
                    this.XSprites[index].gameObject.SetActive(true);
                    this.CheckSprites[index].gameObject.SetActive(false);
                    this.PlusSprites[index].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // Not needed, hide it
            this.TaskRoots[index].SetActive(false);
            this.SpendLabels[index].gameObject.SetActive(false);
            this.PlusSprites[index].gameObject.SetActive(false);
            this.CheckSprites[index].gameObject.SetActive(false);
            this.TaskLabels[index].gameObject.SetActive(false);
            this.PassiveContainers[index].gameObject.SetActive(false);
            this.TaskBGSprites[index].gameObject.SetActive(false);
            this.TaskDecos[index].SetActive(false);
        }
    }

	private void UpdateStartButton()
	{
        // Enables Start only when canStartQuest passes, which it checks without its error flyup.
        bool can = canStartQuest();
        if (!can){
            StartButton.isEnabled = false;
        } else {
            StartButton.isEnabled = true;
        }
	}


	/// <summary>
	/// Every frame: passes the rush button's spotlight clicks on to the complete button, and while
	/// a quest is running (rush button visible) updates the countdown, the time bar and the rush
	/// price, switching to the complete layout once time runs out.
	/// </summary>
	private void Update()
    {
        // The arrow is attached only while the complete button has no spotlight clicks of its own.
        if (RushButton.GetSpotlightClicks() > 0 && CompleteButton.GetSpotlightClicks() == 0)
        {
            CompleteButton.AttachSpotlightArrow(RushButton.GetSpotlightClicks(), true);
        }

        if (this.RushButton.gameObject.activeSelf)
        {
            // Remaining time at or below zero ends the countdown. The complete layout is shown,
            // its enabled state refreshed and the sidebar rebuilt.
            if (this.questCompleteTimestamp - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000 <= 0)
            {
                this.Success.gameObject.SetActive(false);
                this.StartButton.gameObject.SetActive(false);
                this.CompleteButton.gameObject.SetActive(true);
                this.TimerRoot.SetActive(false);
                this.RushButton.gameObject.SetActive(false);
                this.TimeBar.gameObject.SetActive(false);
                UpdateCompleteButton();
                Sidebar.RefreshChildren();
            }
            else
            {
                // The bar fills with elapsed share. With a 3600 second quest and 900 seconds left
                // it reads 1 - 900 / 3600 = 0.75.
                this.TimeBar.value = 1f - ((float)(this.questCompleteTimestamp - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000) / this.questDuration);
                this.TimeBar.SyncDisplayValue();

                //time bar
                this.TimeProgressLabel.text = Util.FormatTime(this.questCompleteTimestamp - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000, updateEvery1s: true);

                var costArgs = new Dictionary<string, object>();
                costArgs["timeRemaining"] = (int)(this.questCompleteTimestamp - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000);
                // The rush price depends on the time remaining. A missing "e_resource_premium"
                // entry leaves the 9999 placeholder shown.
                var rushAmounts = this.questConfig.Requirements.GetConsumeAmounts("Rush", costArgs);
                var rushAmount = 9999;
                if (rushAmounts.ContainsKey("e_resource_premium"))
                {
                    rushAmount = rushAmounts["e_resource_premium"];
                }

                // A price of zero or less shows the free rush label, centred, and hides the cost
                // line.
                if (rushAmount <= 0)
                {

                    this.FinishLabel.text = JB.Loc("rush_quest_free");
                    this.FinishLabel.alignment = NGUIText.Alignment.Center;
                    this.RushCostRoot.SetActive(false);
                }
                else
                {
                    this.RushCostRoot.SetActive(true);
                    this.FinishLabel.text = JB.Loc("rush_quest_finish");
                    this.FinishLabel.alignment = NGUIText.Alignment.Left;
                    this.RushLabel.text = JB.LocWithParams("rush_label", Hash.Create("quantity", rushAmount.ToString()));
                }
            }
        }
    }

    //Set up the Quest Details Popup with a quest that has already been started and which has data stored on the server
    //This will correctly initialize the popup with information about a quest on the roster that info about a quest that appears in any way to have already begun
	public void SetupWithPersistentData(EntityPersistentData questData)
	{
		// Three cases in order: a timed quest with StartTime 0 has not begun and waits for Start;
		// an end time not yet passed is running and feeds the countdown in Update; anything else
		// is ready to complete. An instant quest stays editable until saved progress for keys "0",
		// "1" and "2" is all present and nonzero.
		int completionTime = this.questConfig.GetEndTime(questData);
        double now = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000;
        if (questData.Quest.StartTime == 0 && questConfig.QuestDuration > 0)
        {
            //This quest hasnt started and needs to wait for the user to press start, so show the start button, which is blue and says "Start"
            StartButton.gameObject.SetActive(true);
            CompleteButton.gameObject.SetActive(false);
            this.RushButton.gameObject.SetActive(false);
            this.Success.gameObject.SetActive(true);
            UpdateStartButton();
            TimerRoot.SetActive(true);
            TimeBar.gameObject.SetActive(false);
            questNotStarted = true;
        }
        else if (completionTime >= now)
        {
            questNotStarted = false;
            StartButton.gameObject.SetActive(false);
            this.CompleteButton.gameObject.SetActive(false);
            this.RushButton.gameObject.SetActive(true);
            TimerRoot.SetActive(false);
            TimeBar.gameObject.SetActive(true);
            this.questCompleteTimestamp = completionTime;
            this.questDuration = questConfig.QuestDuration;
        }
        else if (completionTime < now || questConfig.QuestDuration == 0)
        {
            questNotStarted = false;
            //if this is an instant quest, then task with "Finish" if all tasks are complete
            if (questConfig.QuestDuration == 0)
            {
                // All three keys must be nonzero even when the quest has fewer tasks. For example,
                // an instant quest with two tasks and no "2" entry keeps questNotStarted true.
                if ((!questData.Quest.QuestProgress.ContainsKey("0") || questData.Quest.QuestProgress["0"] == 0) ||
                    (!questData.Quest.QuestProgress.ContainsKey("1") || questData.Quest.QuestProgress["1"] == 0) ||
                    (!questData.Quest.QuestProgress.ContainsKey("2") || questData.Quest.QuestProgress["2"] == 0))
                {
                    questNotStarted = true;
                }
            }
            this.Success.gameObject.SetActive(false);
            this.StartButton.gameObject.SetActive(false);
            this.CompleteButton.gameObject.SetActive(true);
            this.RushButton.gameObject.SetActive(false);
            this.TimerRoot.SetActive(false);
            this.TimeBar.gameObject.SetActive(false);
        }
		// Saved heroes are placed with no selection item, so their chiclets appear in place
		// instead of flying in. AssignHero skips any slot at or past reqs.Length.
		for (int i = 0; i < questData.Quest.QuestHeroes.Count; i++)
		{
			if (!String.IsNullOrEmpty(questData.Quest.QuestHeroes[i])){
                AssignHero(questData.Quest.QuestHeroes[i], i, null);
			}
		}

		for (int i = 0; i < this.reqs.Length; i++)
		{
            // already completed
			if (reqs[i] != null)
			{
                // A saved progress equal to the requirement's Value marks the row done and removes
                // its cost icon. Hero, roster, promote and upgrade rows are left out of this test.
                if (reqs[i].Type != "HeroRequirement" && reqs[i].Type != "RosterRequirement" && reqs[i].Type != "RosterPromoteRequirement" && reqs[i].Type != "UpgradeBuildingRequirement" && questData.Quest.QuestProgress.ContainsKey(i.ToString()) && questData.Quest.QuestProgress[i.ToString()] == reqs[i].Value)
				{
                    
					//if asset cost, remove so user doesn't need to pay (already did)
					this.SpendLabels[i].text = string.Empty;
					this.PlusSprites[i].gameObject.SetActive(false);
					this.XSprites[i].gameObject.SetActive(false);
					this.CheckSprites[i].gameObject.SetActive(true);
					this.TaskBGSprites[i].gameObject.SetActive(true);
                    this.TaskDecos[i].SetActive(true);
					this.PassiveContainers[i].SetActive(false);
					this.TaskLabels[i].gameObject.SetActive(true);

					this.TaskContainers[i].DestroyAllChildren();
				}

                // Upgrade and owned building rows are checked with saved Progress, defaulting to
                // 0, and marked done when the check passes.
                if (reqs[i].Type == "UpgradeBuildingRequirement" || reqs[i].Type == "BuildingsOwnedRequirement")
                {
                    Dictionary<string, object> progressArgs = new Dictionary<string, object>();
                    if (questData.Quest.QuestProgress.ContainsKey(i.ToString())){
                        progressArgs["Progress"] = questData.Quest.QuestProgress[i.ToString()];

                    } else {
                        progressArgs["Progress"] = 0;
                    }
                    if (reqs[i].Check(progressArgs))
                    {
                        //if asset cost, remove so user doesn't need to pay (already did)
                        this.SpendLabels[i].text = string.Empty;
                        this.PlusSprites[i].gameObject.SetActive(false);
                        this.XSprites[i].gameObject.SetActive(false);
                        this.CheckSprites[i].gameObject.SetActive(true);
                        this.TaskBGSprites[i].gameObject.SetActive(true);
                        this.TaskDecos[i].SetActive(true);
                        this.PassiveContainers[i].SetActive(false);
                        this.TaskLabels[i].gameObject.SetActive(true);
                    }
                }
			}

			// Once the quest has begun every row button is disabled. Before that, only
			// HeroRequirement rows get their buttons re-enabled here.
			if (!questNotStarted)
			{
				this.TaskBGSprites[i].gameObject.GetComponent<UIButtonScale>().enabled = false;
				this.TaskBGSprites[i].gameObject.GetComponent<UIButton>().enabled = false;
			}
			else if (reqs[i].Type == "HeroRequirement")
			{
				this.TaskBGSprites[i].gameObject.GetComponent<UIButtonScale>().enabled = true;
				this.TaskBGSprites[i].gameObject.GetComponent<UIButton>().enabled = true;
			}
		}
        //You need to call this because the popup might be closed while the encounter plays out on the main map which means the Instant Complete button will be available
        this.Success.SyncDisplayValue();
	}

    public string CurrentQuestEntityTemplateID
    {
        get
        {
            return entityTemplateId;
        }
    }

    /// <summary>
    /// Returns the live array, not a copy, so a caller's writes change the slots.
    /// </summary>
    public string[] CurrentSelectedHeroes()
    {
        return this.heroes;
    }

    public HeroSelectIconType GetHeroSelectIconType()
    {
        return HeroSelectIconType.Attribute;
    }

    public string CurrentEntityTemplateId()
    {
        return this.entityTemplateId;
    }

    /// <summary>
    /// Puts a hero into one slot. The same hero in any other slot is removed first and that row is
    /// reset to its plain text and plus sign. For example, a hero in slot 0 chosen for slot 2
    /// empties slot 0. HeroRequirement rows also show the hero's name, level and chiclet.
    /// Afterwards success, start state and the open selection popup are updated.
    /// </summary>
    public void AssignHero(string heroID, int index, QuestHeroSelectItem selectedItem)
    {
        // Saved data can name more heroes than there are requirements. Those extra slots are
        // skipped with a warning.
        if (index >= reqs.Length)
        {
            GameLog.warn("Requirement/Persistent data conflict in quests");
            return;
        }
        // if the hero is already selected for a different slot, clear that slot
        for (int i = 0; i < heroes.Length; i++)
        {
            if (index != i && heroID == heroes[i])
            {
                // clear this one out
                heroes[i] = null;
                // The cleared row's text is rebuilt without arguments, unlike SetupRequirement,
                // which passes HeroEtID for roster rows.
                TaskLabels[i].text = reqs[i].GetLocalizedString();
                SpendLabels[i].text = string.Empty;
                TaskContainers[i].DestroyAllChildren();
                PlusSprites[i].gameObject.SetActive(true);
            }
        }
        heroes[index] = heroID;
        EntityPersistentData currentHero = GameState.Player.Heroes[heroID];
        StatisticsComponent heroStats = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentHero.EntityTemplateId).GetComponent<StatisticsComponent>();
        if (reqs[index].Type == "HeroRequirement")
        {
            TaskLabels[index].text = currentHero.GetNameLabel() + "\n" + currentHero.GetLevelLabel();

            SpendLabels[index].text = string.Empty;

            this.PlusSprites[index].gameObject.SetActive(false);
            // Passes selectedItem so the new chiclet can move in from the selection popup's
            // chiclet.
            SetHeroChiclet(TaskBGSprites[index], TaskContainers[index], currentHero, selectedItem);
            
        }

        // Remembered for the trait flyup and for PumpItemFindTraits, which read this slot.
        this.currentPumpHeroIndex = index;
        PumpStatTraits();
        UpdateStartButton();

        if(HeroSelect != null){
            HeroSelect.Close();
            HeroSelect = null;
        }
    }

	/// <summary>
	/// Creates a "TraitsFlyup" under the task row of currentPumpHeroIndex, labelled with JB.Loc of
	/// traitETId in "Traits". When callbackMethod is given, the method of that name on this
	/// component runs when the flyup's TweenPosition finishes.
	/// </summary>
	protected void ShowTraitFlyup(string traitETId, string callbackMethod)
	{
		TraitsFlyup = ServiceLocator.ResourceCache.FetchPrefabFromDisk("TraitsFlyup");
		if (!String.IsNullOrEmpty(callbackMethod))
		{
			EventDelegate evtDelegate = new EventDelegate();
			evtDelegate.target = this;
			evtDelegate.methodName = callbackMethod;
			TraitsFlyup.GetComponent<TweenPosition>().AddOnFinished(evtDelegate);
		}
		TaskBGSprites[this.currentPumpHeroIndex].gameObject.AddChild(TraitsFlyup);
		TraitsFlyup.transform.localScale = Vector3.one;
		TraitsFlyup.GetComponentInChildren<UILabel>().text = JB.Loc(traitETId, "Traits");
    }

	/// <summary>
	/// Estimates the chance of success or better from the assigned heroes' base stat matching the
	/// QuestType, and writes it to the Success bar and percent label. With no heroes every term is
	/// zero, total falls back to 1 and the label reads 0%.
	/// </summary>
	protected void updateSuccessDisplay()
	{
		float questPower = 0;
		// Empty slots are skipped, and each filled slot must be a key in GameState.Player.Heroes.
		foreach (string hero in this.heroes)
		{
			if (String.IsNullOrEmpty(hero))
			{
				continue;
			}
			EntityPersistentData heroData = GameState.Player.Heroes[hero];
			StatisticsComponent stats = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroData.EntityTemplateId).GetComponent<StatisticsComponent>();
			Dictionary<string, Dictionary<string, float>> tips = stats.GetAllStatsForDisplay(heroData.Stats);
			// Add up just the power that matches what the quest expects.
			if (questConfig.QuestType == "Strength")
			{
				questPower += tips["Strength"]["base"];
			}
			if (questConfig.QuestType == "Intellect")
			{
				questPower += tips["Intellect"]["base"];
			}
			if (questConfig.QuestType == "Agility")
			{
				questPower += tips["Agility"]["base"];
			}
		}
		// calculate some success percentages
        float conservativeSuccessChance = (float)ServiceLocator.QuestManager.GetSuccessRateForLevel(questConfig.QuestLevel, questConfig.Difficulty) * questConfig.PartySize;
		// The thresholds all derive from C = level success rate times PartySize: modified is 0.75
		// C and reckless is 0.5 C, or 1 when the quest cannot fail.
		float modifiedSuccessChance = conservativeSuccessChance * .75f;
		float recklessSuccessChance = conservativeSuccessChance * .5f;

        //using floats for all other values
        if (!questConfig.CanFail)
        {
            recklessSuccessChance = 1;
        }
		// Worked case: C 100 and power 30 give fail 40, simple 19.46, conservative 9.70 and great
		// 2.73, so total 71.89 and success 31.89 / 71.89, shown as 44%.
		float hardestPossibleSuccessChance = Math.Min(questPower, conservativeSuccessChance);
		float failPercent = (Math.Max(0f, 1f - hardestPossibleSuccessChance / recklessSuccessChance) - Math.Max(0f, 1f - hardestPossibleSuccessChance / 1f)) * conservativeSuccessChance;
		float simpleSucPercent = (Math.Max(0f, 1f - hardestPossibleSuccessChance / (modifiedSuccessChance - 1f)) - Math.Max(0f, 1f - hardestPossibleSuccessChance / recklessSuccessChance)) * conservativeSuccessChance;
		float conservativePercent = (Math.Max(0f, 1f - hardestPossibleSuccessChance / (conservativeSuccessChance - 1f)) - Math.Max(0f, 1f - hardestPossibleSuccessChance / modifiedSuccessChance)) * conservativeSuccessChance;
		float greatSuccessPercent = (Math.Max(0f, 1f - hardestPossibleSuccessChance / (conservativeSuccessChance + conservativeSuccessChance * .1f)) - Math.Max(0f, 1f - hardestPossibleSuccessChance / conservativeSuccessChance)) * conservativeSuccessChance;
		float total = failPercent + simpleSucPercent + conservativePercent + greatSuccessPercent;
		// Stops a division by zero when every band comes out as zero.
		if (total == 0)
		{
			total = 1;
		}
		float realSuccessChance = conservativePercent + simpleSucPercent + greatSuccessPercent;
		Success.value = realSuccessChance / total;
        this.SuccessPercent.text = "SUCCESS (OR BETTER): " + ((int)Math.Round((realSuccessChance/total) * 100)).ToString() + "%";
        // The displayed bar value is synced only once the quest has begun. Before that only
        // Success.value and the label are set.
        if (!this.questNotStarted)
        {
            Success.SyncDisplayValue();
        }
	}

    /// <summary>
    /// Public entry point for recomputing the success display. AssignHero calls it after each
    /// placement.
    /// </summary>
    public void PumpStatTraits()
    {
        updateSuccessDisplay();
    }

    /// <summary>
    /// Destroys the current flyup. Both branches end in PumpInjuryTraits, which passes on to
    /// PumpEssenceTraits and then PumpTimeTraits, each destroying TraitsFlyup again. The slot at
    /// currentPumpHeroIndex must hold a hero id that is a key in Heroes.
    /// </summary>
    public void PumpItemFindTraits()
    {
        Destroy(TraitsFlyup);
        // have a fixture, show find traits
        var heroTarget = GameState.Player.Heroes[heroes[currentPumpHeroIndex]];

        if (!ServiceLocator.QuestManager.IsQuestInProgress(CurrentQuestEntityTemplateID) && 
            !ServiceLocator.QuestManager.IsQuestComplete(CurrentQuestEntityTemplateID))
        {
            bool found = false;
            // check all the hero traits to see if we need to add an item find trait flyup
            foreach (var pair in heroTarget.Stats.Traits)
            {
                if (pair.Value > 0)
                {
                    // grab the template for that trait
                    GameObject trait = ServiceLocator.EntityTemplates.getEntityTemplateByName(pair.Key);
                }
            }
            if (!found)
            {
                this.PumpInjuryTraits();
            }
        }
        else
        {
            this.PumpInjuryTraits();
        }
    }

    public void PumpInjuryTraits()
    {
        Destroy(TraitsFlyup);
        this.PumpEssenceTraits();
    }

    public void PumpEssenceTraits()
    {
        Destroy(TraitsFlyup);
        this.PumpTimeTraits();
    }

    public void PumpTimeTraits()
    {
        Destroy(TraitsFlyup);
    }

    /// <summary>
    /// Replaces the container's content with a new hero chiclet. It strips the chiclet's UIButton
    /// and BoxCollider so the chiclet is not clickable, adds a defending banner when needed, and
    /// draws it one depth above parent. Without a selection item it sits at the centre at 0.75
    /// scale.
    /// </summary>
    private void SetHeroChiclet(UISprite parent, GameObject container, EntityPersistentData heroData, QuestHeroSelectItem selectedItem)
    {
        GameObject chiclet = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
		container.DestroyAllChildren();
		container.AddChild(chiclet);
        chiclet.GetComponent<HeroChiclet>().Init(heroData, true, false, true);
        
        if (GameState.Player.IsHeroDefending(heroData.EntityId))
        {
            chiclet.GetComponent<HeroChiclet>().SetBanner(JB.Loc("status_defending"), false, false);
        }


        Destroy(chiclet.GetComponent<UIButton>());
        Destroy(chiclet.GetComponent<BoxCollider>());

        UpdateChildDepth(parent);
        chiclet.GetComponent<HeroChiclet>().UpdateDepth(parent.depth + 1);

        if (selectedItem != null)
        {
            // Animates from the selection popup's chiclet to the row, ending at 0.75 scale.
            chiclet.GetComponent<HeroChiclet>().MoveAndScale(selectedItem.HeroChiclet.gameObject, parent.gameObject, new Vector3(.75f, .75f, .75f));
        }
        else
        {
            chiclet.transform.localPosition = Vector3.zero;
            chiclet.transform.localScale = new Vector3(.75f, .75f, .75f);

        }
    }

    /// <summary>
    /// Sets only the first child of parent to one depth above parent, testing HeroChiclet, then
    /// UIWidget, then UISprite in that order.
    /// </summary>
    private void UpdateChildDepth(UISprite parent)
    {
        var t = parent.gameObject.transform;
        if (t.childCount > 0)
        {
            var child = t.GetChild(0).gameObject;
            if (child.HasComponent<HeroChiclet>())
            {
                child.GetComponent<HeroChiclet>().UpdateDepth(parent.depth + 1);
            }
            else if (child.HasComponent<UIWidget>())
            {
                child.GetComponent<UIWidget>().depth = parent.depth + 1;
            }
            else if (child.HasComponent<UISprite>())
            {
                child.GetComponent<UISprite>().depth = parent.depth + 1;
            }
        }
    }

    /// <summary>
    /// Returns the row widgets to their base depths after hero selection, from 23 for the row
    /// backgrounds up to 27 for checks, undoing the raised depths set by HandleReqClick. It also
    /// reshows the icon containers hidden there.
    /// </summary>
    public void OnHeroSelectClosed()
    {
        foreach (UISprite spr in this.CheckSprites)
        {
            spr.depth = 27;
        }
        foreach (UISprite spr in this.PlusSprites)
        {
            spr.depth = 25;
        }
        foreach (UISprite spr in this.TaskBGSprites)
        {
            spr.depth = 24;
            UpdateChildDepth(spr);
        }
        foreach (UISprite spr in this.TaskRowBGSprites)
        {
            spr.depth = 23;
        }
        foreach (UILabel lbl in this.TaskLabels)
        {
            lbl.depth = 24;
        }
        foreach (UILabel lbl in this.PassiveLabels)
        {
            lbl.depth = 24;
        }
        foreach (UILabel lbl in this.DeepLinkLabels)
        {
            lbl.depth = 25;
            lbl.transform.parent.gameObject.GetComponent<UISprite>().depth = 24;
        }
        foreach (GameObject go in this.TaskContainers)
        {
            go.SetActive(true);
        }
    }

    /// <summary>
    /// Each passive button forwards its fixed row. These names are also passed as callbacks to
    /// ShowOutOfResource so the click can run again after a purchase.
    /// </summary>
    public void OnPassive1Click()
    {
        HandlePassiveClick(reqs[0], 0);
    }

    public void OnPassive2Click()
    {
        HandlePassiveClick(reqs[1], 1);
    }

    public void OnPassive3Click()
    {
        HandlePassiveClick(reqs[2], 2);
    }

    /// <summary>
    /// Acts on a passive row's deep link according to the requirement type. It may pay a resource
    /// cost, focus and highlight a building on the active MapScene, or open a build, training,
    /// hero, recruit or army popup. Most paths close this popup; a few stay open, such as a failed
    /// hero check, an error flyup or a combat loaded straight from its arguments.
    /// </summary>
    protected void HandlePassiveClick(Requirement req, int index)
    {
        BuildPopup buildPopup = null;
        var activeScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
        switch (req.Type)
        {
            case "ConsumeResourceRequirement":
            {
                // This is a resource requirement, we should be able to pay for it first.  If we can, assume we did.
                EntityPersistentData currentQuestData = GameState.Player.GetQuestByEntityTemplateId(entityTemplateId);
                // A consume row whose saved progress already equals Value has been paid, and
                // nothing happens.
                if (currentQuestData != null && req != null)
                {
                    if (req.Type == "ConsumeResourceRequirement" || req.Type == "ResourceRequirement")
                    {
                        if (currentQuestData.Quest.QuestProgress.ContainsKey(index.ToString()) && currentQuestData.Quest.QuestProgress[index.ToString()] == req.Value)
                        {
                                // Quest is already done. Dont do anything
                                return;
                        }
                    }
                }
                // Paying succeeded: the row shows as done, its cost icon is removed, and the
                // complete and start buttons are rechecked.
                if (ServiceLocator.QuestManager.RegisterProgress(this.entityTemplateId, index, req))
                {
                    this.SpendLabels[index].text = string.Empty;
                    this.PlusSprites[index].gameObject.SetActive(false);
                    this.XSprites[index].gameObject.SetActive(false);
                    this.CheckSprites[index].gameObject.SetActive(true);
                    this.PassiveContainers[index].SetActive(false);
                    this.TaskLabels[index].gameObject.SetActive(true);
                    this.TaskBGSprites[index].gameObject.SetActive(true);
                    this.TaskDecos[index].SetActive(true);
                    this.TaskContainers[index].DestroyAllChildren();

                    //update the global quest check
                    UpdateCompleteButton();
                    UpdateStartButton();

                }
                else
                {
                    // The callback name matches the row: index 0 gives "OnPassive1Click", 1 gives
                    // "OnPassive2Click" and 2 gives "OnPassive3Click". The shortfall passed on
                    // comes from req.Delta and is converted to int.
                    string callback = "OnPassive1Click";
                    if (index == 1)
                    {
                        callback = "OnPassive2Click";
                    }
                    if (index == 2)
                    {
                        callback = "OnPassive3Click";
                    }
                    var amount = req.Delta(null);
                    var quantities = new Dictionary<string, int>();
                    quantities[req.CounterName] = Convert.ToInt32(amount);
                    ServiceLocator.UIManager.ShowOutOfResource(quantities, "quest_task", entityTemplateId, this, callback);
                }
            }
                break;

            case "ResourceRequirement":
            case "DeltaResourceRequirement":
            {
                // This is a deeplink requirement
                if (activeScene != null) {
                    // Focuses the first fixture that can harvest now and whose HarvestResource
                    // equals the requirement's CounterName. If none matches an error flyup names
                    // the resource. Without an active MapScene nothing happens.
                    bool found = false;
                    foreach (var fixture in activeScene.FixtureControllers) {
                        if (fixture != null && fixture.gameObject.HasComponent<HarvestInteraction>() &&
                            fixture.gameObject.GetComponent<HarvestInteraction>().CanHarvest(true))
                        {
                            GameObject fixtureEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(fixture.EntityTemplateId);
                            if (fixtureEt.GetComponent<HarvestComponent>().HarvestResource == req.CounterName)
                            {
                                found = true;
                                this.Close();
                                activeScene.DeselectActiveFixture(true);
                                activeScene.HighlightFixture(fixture.EntityId, true, true);
                                activeScene.FocusOnFixture(fixture.EntityId);
                                break;
                            }
                        }
                    }
                    if (!found) {
                        ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("harvest_unavailable", Hash.Create("resource", JB.Loc(req.CounterName, "Resources"))), FlyupTextBehavior.ERROR, "FlyupText");
                    }
                }
            }
            break;

            case "RosterRequirement":
            case "RosterPromoteRequirement":
            {
                //first, see if this hero exists in the roster - if not, return "recruit"
                GameObject hero = ServiceLocator.EntityTemplates.getEntityTemplateByName(req.StringValue);
                // A named hero template with statistics, or the word "any", goes through the
                // roster search below. Anything else opens the heroes popup.
                StatisticsComponent heroStats = null;
                if (hero != null)
                {
                    heroStats = hero.GetComponent<StatisticsComponent>();
                }
                if (heroStats != null || req.StringValue == "any")
                {
                    //next, check to see if we have the hero in the roster already and send them to the quests
                    bool assigned = false;
                    foreach (var pair in GameState.Player.Heroes)
                    {
                        // For "any", every hero matches once the roster holds at least NumChecks
                        // heroes. Heroes already at or above Value, in equipment level for promote
                        // or in level from XP for roster, are skipped.
                        if (pair.Value.EntityTemplateId == req.StringValue || (req.StringValue == "any"&& GameState.Player.Heroes.Count >= req.NumChecks))
                        {
                            if (req.Type == "RosterPromoteRequirement")
                            {
                                if (pair.Value.Stats.EquipmentLevel >= req.Value)
                                {
                                    continue;
                                }
                            }
                            if (req.Type == "RosterRequirement")
                            {
                                int heroXp = (int)pair.Value.Stats.XP;
                                int heroLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(heroXp);
                                if (heroLevel >= req.Value)
                                {
                                    continue;
                                }
                            }
                            this.Close();
                            if (req.Type == "RosterPromoteRequirement")
                            {
                                HeroDetailsPopup heroPopup = ServiceLocator.UIManager.OpenPopupImmediate<HeroDetailsPopup>("HeroDetailsPopup", true, false);
                                heroPopup.Init(pair.Value.EntityId, new List<string> {pair.Value.EntityId}, false);

                                assigned = true;
                                break;
                            }
                            else
                            {
                                // The first matching hero below target opens training at that
                                // hero's train point, and TrainingPopup.Instance is set to the new
                                // popup.
                                assigned = true;
                                EntityPersistentData buildingData = GameState.Map.GetTrainPointForHero(pair.Value.EntityId);
                                TrainingPopup trainingPopup = ServiceLocator.UIManager.OpenPopupImmediate<TrainingPopup>("TrainingPopup", true, true);
                                TrainingPopup.Instance = trainingPopup;
                                trainingPopup.ShowBuilding(buildingData.EntityTemplateId, pair.Value.EntityId, -1);
                            }


                            break;
                        }
                    }
                    // break here leaves the switch, so the Close at the end of the case is not
                    // reached again.
                    if (assigned)
                    {
                        break;
                    }
                    // if we have a secondary hero check, then send them to the roster
                    if (req.Type == "RosterPromoteRequirement")
                    {
                        // show the top-level hero promote popup
                        HeroDetailsPopup heroPopup = ServiceLocator.UIManager.QueuePopup<HeroDetailsPopup>("HeroDetailsPopup", true, false, 0);
                        // When no hero needs promoting, the hero popup opens for the player's
                        // InitialHero.
                        heroPopup.Init(GameState.Player.InitialHero, new List<string> {GameState.Player.InitialHero}, false);
                        break;
                    }

                    // if we have a factory/workshop, see if they are currently processing
                    if (activeScene != null)
                    {
                        // Only the first fixture with a ProcessingInteraction is inspected: the
                        // inner break runs whether or not its first resident matches.
                        foreach (var fixture in activeScene.FixtureControllers) {
                            if (fixture != null && fixture.gameObject.HasComponent<ProcessingInteraction>()) {
                                var proData = GameState.Map.Fixtures[fixture.EntityId].Processing;
                                if (proData.Residents != null && proData.Residents.Count > 0)
                                {
                                    if (proData.Residents[0].EntityTemplateId == req.StringValue || (req.StringValue == "any"))
                                    {
                                        this.Close();
                                        activeScene.DeselectActiveFixture(true);
                                        activeScene.HighlightFixture(fixture.EntityId, true, true);
                                        activeScene.FocusOnFixture(fixture.EntityId);
                                        fixture.QueueDockHighlight("Processing");
                                        assigned = true;
                                    }
                                }
                                break;
                            }
                        }
                        if (assigned)
                        {
                            break;
                        }
                        // check buildings for recruitment centers with this dude in line
                        foreach (var fixture in activeScene.FixtureControllers) {
                            // Likewise only the first recruitment fixture is inspected. It is
                            // focused only when its HeroResult matches the requirement or the
                            // requirement is "any".
                            if (fixture != null && fixture.gameObject.HasComponent<RecruitmentInteraction>()) {
                                EntityPersistentData buildData = GameState.Map.Fixtures[fixture.EntityId];
                                var recData = buildData.Recruitment;
                                if (recData.HeroResult != null)
                                {
                                    if (recData.HeroResult.EntityTemplateId == req.StringValue || (req.StringValue == "any"))
                                    {
                                        this.Close();
                                        activeScene.DeselectActiveFixture(true);
                                        activeScene.HighlightFixture(fixture.EntityId, true, true);
                                        activeScene.FocusOnFixture(fixture.EntityId);
                                        fixture.QueueDockHighlight("Recruitment");
                                        assigned = true;
                                    }
                                }
                                break;
                            }
                        }
                    }

                }
                else
                {
                    // this means there is no hero of this type on the roster yet - send them to the Recruitment Center to start this hero
                    YourHeroesPopup yourHeroesPopup = ServiceLocator.UIManager.QueuePopup<YourHeroesPopup>("YourHeroesPopup", true, true, 0);
                    // Reached only when the requirement names no known hero template and is not
                    // "any".
                    yourHeroesPopup.Init();
                }
                // Runs for every roster outcome that did not already leave the switch through a
                // break.
                this.Close();
            }
            break;
            case "HeroAttackRequirement":
            {
                // Attack rows need PVP registration, and without it only a flyup is shown.
                if (!GameState.Player.HasRegisteredForPVP)
                {
					ServiceLocator.UIManager.ShowFlyupText(JB.Loc("unlock_pvp_flyup"), FlyupTextBehavior.DEFAULT, "FlyupText"); 
                }
                else
                {
                    AttackPopup chooseArmyPopup = ServiceLocator.UIManager.QueuePopup<AttackPopup>("PVPChooseArmyPopupNew", true, true, 0);
                    List<string> roster = new List<string>();
                    // The army popup is restricted to the named hero unless the value is empty or
                    // "ANY" in any case.
                    if (!String.IsNullOrEmpty(req.StringValue) && req.StringValue.ToUpper() != "ANY")
                    {
                        roster.Add(req.StringValue);
                    }
                    chooseArmyPopup.Setup(null, null, null, roster);
                    this.Close();
                }
                
            }
            break;
       case "CounterRequirement":
       case "DeltaCounterRequirement":
       {
                // Without a second ExtraArguments entry there is no hook to run, so the popup just
                // closes.
                if (req.ExtraArguments == null || req.ExtraArguments.Length < 2)
                {
                    this.Close();
                    return;
                }
                // The second extra argument is queued as a UI hook. The popup stays open only for
                // the one hook id named below.
                var callback = req.ExtraArguments[1];
                ServiceLocator.UIHookManager.QueueHooks(callback, true);

                if (callback != "e_quest_005_sq01_01_deeplink")
                {
                    this.Close();
			    }
            }
            break;
            case "CombatRequirement":
            {
                // Any extra arguments mean the combat is loaded directly from the requirement, and
                // this popup stays open.
                if (req.ExtraArguments != null && req.ExtraArguments.Length > 0)
                {
                    ServiceLocator.PvpManager.LoadCombatFromRequirement(req);
                    return;
                }

                Dictionary<string, object> parms = req.Params;
                // A roster restricted battle gathers up to three leaders from "Leader1" to
                // "Leader3". Each one must already be owned, or an error flyup appears and nothing
                // opens.
                if (parms.ContainsKey("RosterRestricted") && System.Convert.ToBoolean(parms["RosterRestricted"]))
                {
                    List<string> rostertids = new List<string>();
                    if (parms.ContainsKey("Leader1"))
                    {
                        rostertids.Add(Util.ParseTarget(parms ["Leader1"] as string));
                    }
                    if (parms.ContainsKey("Leader2"))
                    {
                        rostertids.Add(Util.ParseTarget(parms ["Leader2"] as string));
                    }
                    if (parms.ContainsKey("Leader3"))
                    {
                        rostertids.Add(Util.ParseTarget(parms ["Leader3"] as string));
                    }
                    // make sure we have a hero of the template specified on the roster
                    foreach (var rostertid in rostertids)
                    {
                        if (!GameState.Player.HasHeroByEntityTemplateId(rostertid))
                        {
                            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("combat_required_hero_failed"), FlyupTextBehavior.ERROR, "FlyupText");
                            return;
                        }
                    }

                    AttackPopup prep = ServiceLocator.UIManager.QueuePopup<AttackPopup>("PVPChooseArmyPopupNew", true, true, 0);
                    prep.Setup(null, req.CounterName, this.entityTemplateId, rostertids);
                }
                else
                {
                    AttackPopup prep = ServiceLocator.UIManager.QueuePopup<AttackPopup>("PVPChooseArmyPopupNew", true, true, 0);
                    prep.Setup(null, req.CounterName, this.entityTemplateId, null);
                }
                this.Close();
            }
            break;
    	    case "BuildingsOwnedRequirement":
            {
                // A non-empty upgrade target is a fixture id that is focused with an "Upgrade"
                // highlight. An empty one opens the build popup for CounterName, tagged with the
                // quest id.
                string target = BuildingsOwnedRequirement.UpgradeTarget(req);
                if (!String.IsNullOrEmpty(target))
                {
                    this.Close();
                    activeScene.DeselectActiveFixture(true);
                    activeScene.HighlightFixture(target, true, true);
                    activeScene.FocusOnFixture(target);
                    EntityPersistentData building = GameState.Map.Fixtures[target];
                    if (building == null)
                    {
                        break;
                    }
                    GameObject fixture = activeScene.GetFixtureByPosition(building.Fixture.XPos, building.Fixture.YPos);
                    fixture.GetComponent<InteractionController>().QueueDockHighlight("Upgrade");
                }
                else
                {
                    buildPopup = ServiceLocator.UIManager.QueuePopup<BuildPopup>("BuildPopup", true, false, 0);
                    buildPopup.Setup(ServiceLocator.UIManager.TownHUD, req.CounterName, "Buildings", new object[] { "quest", entityTemplateId });
                    this.Close();
                }
            }
            break;
            case "SendRecruiterRequirement":
            case "RecruitHeroRequirement":
            {
                // A RecruitmentLevel above zero focuses the first recruitment fixture, and adds
                // the dock highlight only when it is not already recruiting. Otherwise the build
                // popup opens for the recruitment building.
                if (GameState.Player.GetCounterValue("RecruitmentLevel") > 0)
                {
                    if (activeScene != null)
                    {
                        foreach (var fixture in activeScene.FixtureControllers) {
                            if (fixture != null && fixture.gameObject.HasComponent<RecruitmentInteraction>()) {
                                RecruitmentInteraction rec = fixture.gameObject.GetComponent<RecruitmentInteraction>();
                                this.Close();
                                activeScene.DeselectActiveFixture(true);
                                activeScene.HighlightFixture(fixture.EntityId, true, true);
                                activeScene.FocusOnFixture(fixture.EntityId);
                                if (!fixture.IsRecruiting()){
                                    fixture.QueueDockHighlight("Recruitment");
                                }
                                break;
                            }
                        }
                    }
                }
                else
                {
                    buildPopup = ServiceLocator.UIManager.QueuePopup<BuildPopup>("BuildPopup", true, false, 0);
                    buildPopup.Setup(ServiceLocator.UIManager.TownHUD, "e_building_recruitment_00", "Buildings", new object[] { "quest", entityTemplateId });
                    this.Close();
                }
            }
            break;
            case "CreatureOwnedRequirement":
            {
                if (activeScene != null)
                {
                    bool found = false;
                    // The first PvP crafting fixture is focused. Without one the build popup opens
                    // for the war college building.
                    foreach (var fixture in activeScene.FixtureControllers) {
                        if (fixture != null && fixture.gameObject.HasComponent<PvpCraftingInteraction>()) {
                            this.Close();
                            activeScene.DeselectActiveFixture(true);
                            activeScene.HighlightFixture(fixture.EntityId, true, true);
                            activeScene.FocusOnFixture(fixture.EntityId);
                            fixture.QueueDockHighlight("PvpCrafting");
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        buildPopup = ServiceLocator.UIManager.QueuePopup<BuildPopup>("BuildPopup", true, false, 0);
                        buildPopup.Setup(ServiceLocator.UIManager.TownHUD, "e_building_warcollege_00", "Buildings", new object[] { "quest", entityTemplateId });
                        this.Close();
                    }
                }
                break;
            }

            
            case "HeroDefendRequirement":
            {
                // show the defenses popup
                if (activeScene != null)
                {
                    // A master defensive fixture opens its popup and ends the search. A gatehouse
                    // fixture is focused and highlighted, but the loop keeps going.
                    foreach (var fixture in activeScene.FixtureControllers) {
                        GameObject fixtureEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(fixture.EntityTemplateId);
                        if (fixture != null && fixture.gameObject.HasComponent<DefensiveInteraction>() && fixtureEt.GetComponent<DefensiveComponent>().MasterDefense) {
                            fixture.gameObject.GetComponent<DefensiveInteraction>().ShowPopup();
                            this.Close();
                            break;
                        }
                        if (fixture != null && fixture.EntityTemplateId == "e_building_gatehouse_00") {
                            this.Close();
                            activeScene.DeselectActiveFixture(true);
                            activeScene.HighlightFixture(fixture.EntityId, true, true);
                            activeScene.FocusOnFixture(fixture.EntityId);
                            fixture.QueueDockHighlight("Upgrade");
                        }
                    }
                }
                break;
            }

            case "UpgradeBuildingRequirement":
            {
                if (activeScene != null)
                {
                    bool found = false;
                    // The first fixture whose template equals CounterName is focused with an
                    // "Upgrade" highlight. With none, the build popup opens for that building.
                    foreach (KeyValuePair<string, EntityPersistentData> buildingPair in GameState.Map.Fixtures)
                    {
                        EntityPersistentData building = buildingPair.Value;

                        if (building.EntityTemplateId == req.CounterName)
                        {
                            this.Close();
                            activeScene.DeselectActiveFixture(true);
                            activeScene.HighlightFixture(buildingPair.Key, true, true);
                            activeScene.FocusOnFixture(buildingPair.Key);
                            EntityPersistentData bld = GameState.Map.Fixtures[buildingPair.Key];
                            if (bld == null)
                            {
                                break;
                            }
                            GameObject fixture = activeScene.GetFixtureByPosition(bld.Fixture.XPos, bld.Fixture.YPos);
                            fixture.GetComponent<InteractionController>().QueueDockHighlight("Upgrade");
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        object[] queueArgs = {"quest", entityTemplateId};
                        buildPopup = ServiceLocator.UIManager.QueuePopup<BuildPopup>("BuildPopup", true, false, 0);
                        buildPopup.Setup(ServiceLocator.UIManager.TownHUD, req.CounterName, "Buildings", queueArgs);
                        this.Close();
                    }
                }
                break;
            }
	    }
    }

    /// <summary>
    /// Picks the deep link button text for a requirement. It starts from "action_text_go", which is
    /// kept for any type not listed. For roster types it asks whether the player owns, is
    /// processing, or still needs the hero.
    /// </summary>
    protected string GetDeepLinkLoc(Requirement req)
    {
        string rtn = JB.Loc("action_text_go");
        var activeScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
        switch (req.Type)
        {
            case "ConsumeResourceRequirement":
                    rtn = JB.Loc("spend_label");
                break;

            case "DeltaCounterRequirement":
            case "CounterRequirement":
                // Counter rows take their text from the first extra argument, but only when a
                // second one exists, the same rule HandlePassiveClick uses.
                if (req.ExtraArguments != null && req.ExtraArguments.Length >= 2)
                {
                    rtn = JB.Loc(req.ExtraArguments[0]);
                }
                break;

            case "ResourceRequirement":
            case "DeltaResourceRequirement":
                // Harvest Resource
                rtn = JB.Loc("context_menu_harvest");
                break;

            case "RosterRequirement":
            case "RosterPromoteRequirement":
                //first, see if this hero exists in the roster - if not, return "recruit"
                GameObject hero = ServiceLocator.EntityTemplates.getEntityTemplateByName(req.StringValue);
                StatisticsComponent heroStats = null;
                if (hero != null)
                {
                    heroStats = hero.GetComponent<StatisticsComponent>();
                }

                // "ANY" in any case reads as train once the roster has NumChecks heroes, and as
                // summon before that.
                if (req.StringValue.ToUpper() == "ANY"){
                    if (GameState.Player.Heroes.Keys.Count >= req.NumChecks){
                        // Train button
                        return JB.Loc("button_label_train");
                    } else {
                        // Summon button
                        return JB.Loc("action_text_summon");
                    }
                }

                foreach (var pair in GameState.Player.Heroes)
                {
                    var stats = pair.Value.EntityTemplate.GetComponent<StatisticsComponent>();
                    // A hero matches by template id or by class, ignoring case, and any match
                    // gives the train text.
                    if (pair.Value.EntityTemplateId.ToUpper() == req.StringValue.ToUpper() || stats.Class.ToUpper() == req.StringValue.ToUpper()) {
                        // Train button
                        return JB.Loc("button_label_train");
                    }
                }

                // Go there and process something with the hero
                foreach (var fixture in activeScene.FixtureControllers) {
                    // A processing fixture that has this hero type reads as rush while it is
                    // processing, else as place.
                    if (fixture != null && fixture.gameObject.HasComponent<ProcessingInteraction>()) {
                        GameObject fixtureEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(fixture.EntityTemplateId);
                        ProcessingComponent pc = fixtureEt.GetComponent<ProcessingComponent>();
                        if (pc.HasHeroType(GameState.Map.Fixtures[fixture.EntityId], req.StringValue)){
                            if (fixture.gameObject.GetComponent<ProcessingInteraction>().isProcessing()){
                                return JB.Loc("button_label_rush");
                            } else {
                                // Place Button
                                return JB.Loc("button_label_place");
                            }
                        }
                    }
                }

                // no hero and nothing processing the hero available, send them to the recruitment center
                rtn = JB.Loc("action_text_summon");
                break;
            case "HeroAttackRequirement":
                rtn = JB.Loc("button_label_attack");
                break;
            case "CombatRequirement":
                rtn = JB.Loc("button_label_fight");
                break;
            case "BuildingsOwnedRequirement":
            {
                // Owned building rows read as build without an upgrade target, and as rush or
                // upgrade depending on whether the target fixture is upgrading.
                string target = BuildingsOwnedRequirement.UpgradeTarget(req);
                if (String.IsNullOrEmpty(target))
                {
                    rtn = JB.Loc("action_text_build");
                }
                else
                {
                    EntityPersistentData building = GameState.Map.Fixtures[target];
                    GameObject fixture = activeScene.GetFixtureByPosition(building.Fixture.XPos, building.Fixture.YPos);
                    if (fixture.GetComponent<InteractionController>().IsUpgrading())
                    {
                        rtn = JB.Loc("context_menu_rush");
                    }
                    else
                    {
                        rtn = JB.Loc("context_menu_upgrade");
                    }
                }
            }
                break;
            case "SendRecruiterRequirement":
            case "RecruitHeroRequirement":
                rtn = JB.Loc("action_text_summon");
                break;
            case "CreatureOwnedRequirement":
                rtn = JB.Loc("button_label_train");
                break;
            case "HeroDefendRequirement":
                rtn = JB.Loc("action_text_defend");
                break;
            case "UpgradeBuildingRequirement":
                rtn = JB.Loc("action_text_build");
                break;
        }
        return rtn;
    }

	/// <summary>
	/// Each task button forwards its fixed row. These names are also passed as callbacks to
	/// ShowOutOfResource for retries.
	/// </summary>
	public void OnTask1Click()
    {
        HandleReqClick(reqs[0], 0);
    }

	public void OnTask2Click()
    {
        HandleReqClick(reqs[1], 1);
    }

	public void OnTask3Click()
    {
        HandleReqClick(reqs[2], 2);
    }

    /// <summary>
    /// Handles a click on a task row while the quest has not begun. Hero rows open hero selection
    /// with the row's depths raised. Consume and resource rows try to pay and, when that fails,
    /// offer a purchase that runs the click again. The complete button is rechecked on every path
    /// except the early returns.
    /// </summary>
    protected void HandleReqClick(Requirement req, int index)
    {
        if (!questNotStarted)
        {
            return;
        }
        // This is a resource requirement, we should be able to pay for it first.  If we can, assume we did.
        EntityPersistentData currentQuestData = GameState.Player.GetQuestByEntityTemplateId(entityTemplateId);
        // Consume and resource rows whose saved progress already equals Value are done, and
        // nothing happens.
        if (currentQuestData != null && req != null)
        {
            if (req.Type == "ConsumeResourceRequirement" || req.Type == "ResourceRequirement")
            {
                if (currentQuestData.Quest.QuestProgress.ContainsKey(index.ToString()) && currentQuestData.Quest.QuestProgress[index.ToString()] == req.Value)
                {
                        // Quest is already done. Dont do anything
                        return;
                }
            }
        }
        if (req.Type == "HeroRequirement")
        {
            // The row is raised to depths 79 to 82 while selection is open. OnHeroSelectClosed
            // puts the base depths back and reshows the container hidden here.
            HeroSelect =  ServiceLocator.UIManager.OpenPopupImmediate<QuestHeroSelectPopup>("QuestHeroSelectPopup", true, false);
            HeroSelect.Setup(this, index, req, false);
            TaskRowBGSprites[index].depth = 79;
            TaskLabels[index].depth = 82;
            TaskBGSprites[index].depth = 80;
            CheckSprites[index].depth = 82;
            PlusSprites[index].depth = 82;
            UpdateChildDepth(TaskBGSprites[index]);
			TaskContainers[index].SetActive(false);
        }
        else if (req.Type == "ConsumeResourceRequirement" || req.Type == "ResourceRequirement")
        {
            // Unlike HandlePassiveClick, success here does not recheck the start button and does
            // not restore the row's background and decoration.
            if (ServiceLocator.QuestManager.RegisterProgress(this.entityTemplateId, index, req))
            {
                this.SpendLabels[index].text = string.Empty;
                this.PlusSprites[index].gameObject.SetActive(false);
                this.XSprites[index].gameObject.SetActive(false);
                this.CheckSprites[index].gameObject.SetActive(true);
                this.PassiveContainers[index].SetActive(false);
                this.TaskLabels[index].gameObject.SetActive(true);
                this.TaskContainers[index].DestroyAllChildren();
            }
            else
            {
                // Row 0 retries through "OnTask1Click", row 1 through "OnTask2Click" and row 2
                // through "OnTask3Click".
                string callback = "OnTask1Click";
                if (index == 1)
                {
                    callback = "OnTask2Click";
                }
                if (index == 2)
                {
                    callback = "OnTask3Click";
                }
                var amount = req.Delta(null);
                var quantities = new Dictionary<string, int>();
                quantities[req.CounterName] = Convert.ToInt32(amount);
                ServiceLocator.UIManager.ShowOutOfResource(quantities, "quest_task", entityTemplateId, this, callback);
            }
        }
        UpdateCompleteButton();
    }

    public void UpdateCompleteButton()
    {
        if (ServiceLocator.QuestManager.IsQuestComplete(this.entityTemplateId))
        {
            // complete
            this.CompleteButton.isEnabled = true;
        }
        else
        {
            // need more
            this.CompleteButton.isEnabled = false;
        }
    }

    /// <summary>
    /// Counts rows still open, starting from reqs.Length. A null row or any satisfied non-hero row
    /// takes one off, and any failing non-hero row returns false at once with no flyup. Every
    /// filled hero slot then takes one off, whichever row it is in. The result is true only when
    /// the count lands exactly on zero.
    /// </summary>
    bool canStartQuest(bool withErrorMessage = false){
        EntityPersistentData currentQuestData = GameState.Player.GetQuestByEntityTemplateId(entityTemplateId);
        int unfilled = this.reqs.Length;
        for (var i = 0; i < this.reqs.Length; i++)
        {
            if (reqs[i] == null)
            {
                unfilled--;
                continue;
            }
            // Hero slots are counted against the assigned heroes below
            if (reqs[i].Type == "HeroRequirement")
            {
                // Hero rows are never checked here and are counted only through the heroes loop
                // below.
                continue;
            }

            //resources and rosters more predictable in start, make sure we have them
            if (reqs[i].Type == "ResourceRequirement" ||
                reqs[i].Type == "RosterRequirement" || 
                reqs[i].Type == "RosterPromoteRequirement" 
                )
            {
                // Resource and roster rows are judged on live state, so they need no saved quest
                // data.
                if (!reqs[i].Check())
                {
                    return false;
                }
            }
            else
            {
                // Every other type needs saved quest data, and without it the quest cannot start.
                if (currentQuestData == null)
                {
                    return false;
                }
                var dargs = new Dictionary<string, object>();
                if (currentQuestData.Quest.QuestProgress != null && currentQuestData.Quest.QuestProgress.ContainsKey(i.ToString()))
                {
                    dargs["Progress"] = Convert.ToDouble(currentQuestData.Quest.QuestProgress[i.ToString()]);
                }
                // A consume row whose saved progress is below Value fails before the generic
                // check.
                if (reqs[i].Type == "ConsumeResourceRequirement" && currentQuestData.Quest.QuestProgress.ContainsKey(i.ToString()) && reqs[i].Value > currentQuestData.Quest.QuestProgress[i.ToString()])
                {
                    return false;
                }

                if (!reqs[i].Check(dargs))
                {
                    return false;
                }
            }
            unfilled--;
        }
        foreach (string hero in this.heroes)
        {
            if (!String.IsNullOrEmpty(hero))
            {
                unfilled--;
            }
        }
        // For example, two hero rows and one paid consume row with only one hero placed leave the
        // count at 1, so Start fails and, when asked, the "error_quest_not_staffed" flyup appears.
        if (withErrorMessage && unfilled != 0)
        {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_quest_not_staffed"), FlyupTextBehavior.ERROR, "FlyupText");
        }
        return unfilled == 0;
    }

	/// <summary>
	/// Start button handler. In campaign mode it opens the army popup for the current quest's first
	/// battle, unless an event battle lacks its non-food entry resource. Otherwise it starts the
	/// quest with the chosen heroes once canStartQuest passes, which shows its own error flyup.
	/// </summary>
	public void OnStartQuest()
	{
        if (IsCampaign)
        {
            GameState.LastCampaignEngaged = LastMissionViewed;
            var quest = questConfig.QuestTasks.Requirements[0];
            GameObject combatEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(quest.CounterName);
            int cost = 0;
            string costResource = String.Empty;
            CombatComponent combat = combatEntity.GetComponent<CombatComponent>();
            if (combat != null)
            {
                costResource = combat.GetRequiredResource();
                cost = combat.GetRequiredResourceAmount();
                // this is an event, check if we have the tickets necessary
                if (costResource != "e_resource_food" &&
                    GameState.Player.GetResourceValue(costResource) < cost &&
                    combat.IsEventCombat)
                {
                    ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_event_tickets_needed"), FlyupTextBehavior.ERROR, "FlyupText");
                    return;
                }
            }
            AttackPopup doit = ServiceLocator.UIManager.OpenPopupImmediate<AttackPopup>("PVPChooseArmyPopupNew", true, true);
            doit.Setup(null, quest.CounterName, null, null);
        }
        else if (canStartQuest(true))
		{
            ServiceLocator.UIManager.HideHUD();
			// The end time is now in server seconds plus the quest duration, the same unit that
			// Update compares against.
			this.questCompleteTimestamp = (int)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000) + this.questConfig.QuestDuration;
			this.questDuration = this.questConfig.QuestDuration;
			ServiceLocator.QuestManager.StartQuest(this.entityTemplateId, this.heroes);
            ServiceLocator.QuestManager.RecalculateNumberOfAvailableQuests();
			this.Close();
		}
	}

	/// <summary>
	/// Rush button handler. A speed rush skips the prompt and rushes straight away. Otherwise a
	/// confirmation popup shows the premium price for the time remaining and calls RushQuest by
	/// name on confirm.
	/// </summary>
	public void OnRush()
	{
        int durationRemaining = (int)(this.questCompleteTimestamp - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000);
		// Speed rushes dont cost premium - lets just call it free.  If they are rich, they can pay
		if (this.questConfig.Requirements.IsSpeedRush(durationRemaining)) {
			this.RushQuest();
			return;
		}
        var costArgs = new Dictionary<string, object>();
		costArgs["timeRemaining"] = durationRemaining;
		var amounts = this.questConfig.Requirements.GetConsumeAmounts("Rush", costArgs);
        // 9999 is shown when the rush price holds no "e_resource_premium" entry.
        int goldCost = 9999;
        if (amounts.ContainsKey("e_resource_premium"))
        {
            goldCost = amounts["e_resource_premium"];
        }
        ServiceLocator.Stats.Count("ui", "rush_prompt", "quest", this.entityTemplateId);

		RushPopup rush = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup", true, false);
        string promptMsg = JB.LocWithParams("rush_quest_confirm_body", Hash.Create("amount", goldCost.ToString()));
        rush.Setup(JB.Loc("rush_quest_confirm_title"), promptMsg, "OKAY", this, "RushQuest", durationRemaining, null, goldCost, false, string.Empty, string.Empty);
    }

	/// <summary>
	/// Asks the quest manager to rush the saved quest. A failure that reports creditBonus offers
	/// the missing amounts with RushQuest as the retry callback; a failure without it does nothing.
	/// Success hides the HUD, counts the stat and closes. The quest must have saved data.
	/// </summary>
	public void RushQuest()
	{
        EntityPersistentData currentQuestData = GameState.Player.GetQuestByEntityTemplateId(entityTemplateId);
        bool creditBonus = false;
        if (!ServiceLocator.QuestManager.RushQuest(currentQuestData.EntityId, true, false, this, out creditBonus))
        {
            if (creditBonus)
            {
                ServiceLocator.Stats.Count("ui", "rush_fail", "quest", entityTemplateId);
                var costArgs = new Dictionary<string, object>();
                costArgs["timeRemaining"] = questConfig.GetTimeRemaining(currentQuestData);
                var bonusOnly = questConfig.Requirements.GetConsumeDeltas("Rush", costArgs);
                ServiceLocator.UIManager.ShowOutOfResource(bonusOnly, "quest_rush", entityTemplateId, this, "RushQuest");
            }
        }
        else
        {
            ServiceLocator.UIManager.HideHUD();
            ServiceLocator.Stats.Count("ui", "rush_complete", "quest", entityTemplateId);
            this.Close();
        }
    }

    public override void Close()
    {
        // Every close, from any path in this class, also plays the button click sound.
        base.Close();
		ServiceLocator.SoundManager.ButtonClick();
    }

	/// <summary>
	/// Complete button handler. It acts only when the quest manager reports the quest complete, and
	/// closes only when CompleteQuest succeeds.
	/// </summary>
	public void OnComplete()
	{
        if (ServiceLocator.QuestManager.IsQuestComplete(entityTemplateId)){
            EntityPersistentData currentQuestData = GameState.Player.GetQuestByEntityTemplateId(entityTemplateId);
            // successful close
            if (ServiceLocator.QuestManager.CompleteQuest(currentQuestData.EntityId, true, false, this))
            {
                
                ServiceLocator.UIManager.HideHUD();
                ServiceLocator.UIHookManager.TryTimerCompleteSkip("FinishButton");
    		    this.Close();
            }
        }
	}

    /// <summary>
    /// The same closing sequence as a successful completion, without calling CompleteQuest.
    /// </summary>
    public void CloseAfterRecruitSuccess()
    {
        ServiceLocator.UIManager.HideHUD();
        ServiceLocator.UIHookManager.TryTimerCompleteSkip("FinishButton");
        this.Close();
    }

    public void OnClickGuideClick()
    {
        // The pulse is delayed by 0.1 seconds through SetTimeout.
        this.SetTimeout(0.1f, PulseButtons);
    }
    /// <summary>
    /// Bounces the buttons that still need action: active, enabled, not showing a check mark and
    /// not holding an active hero chiclet. Task and passive buttons take priority, and Start,
    /// Complete and Rush bounce only when nothing else qualifies.
    /// </summary>
    public void PulseButtons()
    {
        if (this.gameObject != null)
        {
            // Stopping the earlier pulse and snapping every button back to its recorded position
            // keeps repeated pulses from drifting.
            iTween.StopByName("PulseButtons");
            var upperButtons = new List<UIButton>();
            var lowerButtons = new List<UIButton>();
            foreach (var btn in Buttons)
            {
                btn.gameObject.transform.localPosition = ButtonPositions[btn];
                if (btn.gameObject.activeInHierarchy && btn.enabled && btn.isEnabled)
                {
                    var check = btn.gameObject.transform.Find("CheckMark");
                    if (check != null && check.gameObject.activeSelf)
                    {
                        continue;
                    }
                    var hero = btn.gameObject.transform.Find("IconContainer/HeroChiclet(Clone)");
                    if (hero != null && hero.gameObject.activeSelf)
                    {
                        continue;
                    }
                    // These buttons only get pulsed when nothing else can be
                    if (btn == CompleteButton || btn == RushButton || btn == StartButton)
                    {
                        lowerButtons.Add(btn);
                    }
                    // These buttons are highest priority
                    else
                    {
                        upperButtons.Add(btn);
                    }
                }
            }
            var pulseGroup = upperButtons.Count > 0 ? upperButtons : lowerButtons;
            foreach (var btn in pulseGroup)
            {
                var time = 0.15f;
                var distance = 15;
                // Each pulse rises 15 units over 0.15 seconds, then a second tween delayed by the
                // same 0.15 seconds returns it to the recorded height.
                iTween.MoveTo(btn.gameObject, iTween.Hash("name", "PulseButtons", "time", time, 
                    "y", ButtonPositions[btn].y + distance, "islocal", true, 
                    "easetype", iTween.EaseType.easeInCirc));
                iTween.MoveTo(btn.gameObject, iTween.Hash("name", "PulseButtons", "delay", time, "time", time, 
                    "y", ButtonPositions[btn].y, "islocal", true, 
                    "easetype", iTween.EaseType.easeOutCirc));
            }
        }
    }
}
