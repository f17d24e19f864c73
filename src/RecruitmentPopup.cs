/*
 * Runs a two-slot hero picker for recruiting. The player chooses heroes in the HeroSelect sidebar,
 * and each choice fills the first empty slot with a chiclet and label icons. Once both slots are
 * filled, a delayed callback builds the outcome list. It picks a recruitment table from the two
 * heroes' Sex values, shows every possible outcome with check marks for classes the player already
 * owns, and shows one randomly chosen chase portrait. selectedHeroes and selectedSidebarItems are
 * parallel two-entry arrays indexed by slot, and null marks an empty slot. OnOpen must set up
 * HeroSelect before DoAutoAssign, because auto-assignment searches heroEntries.
 */
using System.Collections.Generic;
using UnityEngine;


public class RecruitmentPopup : PopupBehavior, IHeroSelectInterface 
{
	// Labels are attached to a root object which itself has collider.
	// The colliders determine the area in which scroll operation is done.
	// The root also has button event that opens up label description.
	// The root is moved to the right by the width of each label,
	// so that the clickable area is always larger than icons (which have no colliders)
	// and as a result the label icons can still be scrolled while label entries
	// are visible bellow them.
	protected const int LABEL_ROOT_X = -55;

	public UIGrid ScrollPanel;
	
	/// <summary>
	/// Slot anchors indexed 0 and 1; SetHeroChiclet animates the slot's chiclet from the sidebar
	/// item to the anchor at this index.
	/// </summary>
	public GameObject[] HeroChicletSlots;
	public HeroChiclet[] HeroChiclets;

	/// <summary>
	/// Indexed by slot; ResetIcons and setLabelIcons move the root at this index.
	/// </summary>
	public GameObject[] LabelRoots;
	/// <summary>
	/// Icons for slot 0, filled from the end of the array so used icons are right-aligned;
	/// Hero1LabelIcons does the same for slot 1.
	/// </summary>
	public UISprite[] Hero0LabelIcons;
	public UISprite[] Hero1LabelIcons;

	public UIButton SubmitButton;
	
	public InteractionController Controller;
	
	public QuestHeroSelectPopup HeroSelect;
	
	/// <summary>
	/// Hero entity ids per slot. CurrentSelectedHeroes returns this same array reference, so
	/// HeroSelect sees later writes to it.
	/// </summary>
	protected string[] selectedHeroes = new string[2];
	/// <summary>
	/// The sidebar item that filled each slot, kept so ClearSlot can unmark it; must be non-null
	/// whenever the matching selectedHeroes entry is.
	/// </summary>
	protected QuestHeroSelectItem[] selectedSidebarItems = new QuestHeroSelectItem[2];

	public GameObject ScrollRoot;
	
	public UILabel OutcomeLabel;
	public UILabel ChaseLabel;
	
	public UIGrid OutcomePanel;
	public GameObject ChaseContainer;

	public GameObject PortalLevelContainer;
	public UILabel PortalLevelLabel;
			
    /// <summary>
    /// Ids DoAutoAssign tries to pre-fill; each is used only if the player still owns that hero and
    /// it is available.
    /// </summary>
    public string LastHero0;
    public string LastHero1;

    protected Vector3 OutcomeSyncPos;

	/// <summary>
	/// Created by the delayed outcome callback in AssignHero and read by OnIneligiblePortraitClick.
	/// </summary>
	protected HeroPortrait ChasePortrait;
    protected string rushHeroId;

    public UISprite SortButton;
    protected bool IsReverseSorting = false;

    /// <summary>
    /// True only when both slots hold a hero id; gates the submit button and OnStartRecruitClicked.
    /// </summary>
    protected bool canRecruit
    {
        get
        {
            return this.selectedHeroes[0] != null && this.selectedHeroes[1] != null;
        }
    }
    
    /// <summary>
    /// Submit starts disabled, and the outcome label starts with an empty amount. The sidebar is
    /// placed at y = 225 + (800 - SCREEN_HEIGHT) / 2 using integer division; for example,
    /// SCREEN_HEIGHT 768 gives 225 + 16 = 241.
    /// </summary>
    public void Setup(InteractionController controller)
    {
        this.Controller = controller;

        this.SubmitButton.isEnabled = false;
        
        this.OutcomeLabel.text = JB.LocWithParams("recruit_outcome_label", Hash.Create("amount", string.Empty));
        
        HeroSelect.ScrollPanel.transform.localPosition = new Vector3(
            HeroSelect.ScrollPanel.transform.localPosition.x,
            225 + (800 - GameConstants.SCREEN_HEIGHT) / 2,
            HeroSelect.ScrollPanel.transform.localPosition.z);
        
        ServiceLocator.UIManager.OnPopupReady(this);
    }

    /// <summary>
    /// Only the two stored ids are considered. If LastHero0 is unusable, LastHero1 takes the first
    /// assignment; a second assignment happens only when both are usable and different. AssignHero
    /// fills the first empty slot, so the 0 or 1 passed here does not pick the slot.
    /// </summary>
    public void DoAutoAssign() {
        if (!GameState.Player.CanSeeRecruitAgainExperience) return;

        string heroIdToAssign = null;
        string heroIdToAssign2 = null;
        if (!string.IsNullOrEmpty(LastHero0) && GameState.Player.Heroes.ContainsKey(LastHero0) && GameState.Player.IsHeroAvailable(LastHero0)) {
            heroIdToAssign = LastHero0;
        }

        if (!string.IsNullOrEmpty(LastHero1) && GameState.Player.Heroes.ContainsKey(LastHero1) && GameState.Player.IsHeroAvailable(LastHero1)) {
            if (string.IsNullOrEmpty(heroIdToAssign)) {
                heroIdToAssign = LastHero1;
            } else {
                // Equal ids would make the second AssignHero call see the hero already selected
                // and clear its slot, so a duplicate is not assigned twice.
                if (heroIdToAssign != LastHero1) {

                    heroIdToAssign2 = LastHero1;
                }
            }
        }
        
        if (!string.IsNullOrEmpty(heroIdToAssign)) {
            HeroSelect.ToggleHeroSelect(heroIdToAssign);
            
            foreach (QuestHeroSelectItem item in HeroSelect.heroEntries)
            {
                if (item.heroEntityId == heroIdToAssign)
                {
                    AssignHero(heroIdToAssign, 0, item);
                }
            }
        }
        
        if (!string.IsNullOrEmpty(heroIdToAssign2)) {
            HeroSelect.ToggleHeroSelect(heroIdToAssign2);
            
            foreach (QuestHeroSelectItem item in HeroSelect.heroEntries)
            {
                if (item.heroEntityId == heroIdToAssign2)
                {
                    AssignHero(heroIdToAssign2, 1, item);
                }
            }
        }
    }
    
    /// <summary>
    /// Saves both slot ids and leaves selectedHeroes empty while the reversed order is applied and
    /// HeroSelect refreshes, then writes the ids back. Sidebar item references are looked up again
    /// by id in heroEntries after the refresh and re-marked as selected. The sort button sprite is
    /// flipped vertically while reverse sorting is on.
    /// </summary>
    public void OnSortClicked() {
        // This is actually sortButton to change sorting order
        string oldLastHero0 = this.selectedHeroes[0];
        string oldLastHero1 = this.selectedHeroes[1];
        selectedHeroes = new string[2];
        if (this.IsReverseSorting) {
            this.IsReverseSorting = false;
            this.SortButton.flip = UIBasicSprite.Flip.Nothing;
            this.HeroSelect.ReverseSort = false;
        } else {
            this.IsReverseSorting = true;
            this.HeroSelect.ReverseSort = true;
            this.SortButton.flip = UIBasicSprite.Flip.Vertically;    
        }

        this.HeroSelect.Refresh();

        this.selectedSidebarItems = new QuestHeroSelectItem[2];
        foreach (QuestHeroSelectItem item in this.HeroSelect.heroEntries)
        {
            if (item.heroEntityId == oldLastHero0) {
                this.selectedSidebarItems[0] = item;
                item.SetSelected(true, false);
            }
            if (item.heroEntityId == oldLastHero1) {
                this.selectedSidebarItems[1] = item;
                item.SetSelected(true, false);                
            }
        }


        selectedHeroes[0] = oldLastHero0;
        selectedHeroes[1] = oldLastHero1;
    }
    
    /// <summary>
    /// Each slot handler returns early when its slot is empty, so this is safe with zero, one or
    /// two heroes chosen.
    /// </summary>
    public void OnClearClicked() {
        Slot0Clicked();
        Slot1Clicked();
    }

	/// <summary>
	/// HeroSelect must be set up and repositioned first, because DoAutoAssign searches its
	/// heroEntries.
	/// </summary>
	public override void OnOpen() 
	{		
		HeroSelect.Setup(this, 0, null, true);
		HeroSelect.ScrollPanel.Reposition();
		
		DoAutoAssign();
				
		TweenUtil.FadeIn(ScrollRoot, 0.25f, 0);
    }

	/// <summary>
	/// A non-null heroId needs a non-null selectedItem, whose chiclet depth and position are read.
	/// The slot chiclet is drawn one depth above the sidebar chiclet and moves from it to the slot.
	/// Submit is enabled only once both slots are filled, and clearing either slot disables it.
	/// </summary>
	protected void SetHeroChiclet(int index, string heroId, QuestHeroSelectItem selectedItem = null)
	{
		HeroChiclet chiclet = this.HeroChiclets[index];

		if (heroId != null) {
			chiclet.gameObject.SetActive(true);
			chiclet.Init(GameState.Player.Heroes[heroId], true, false, true);
			chiclet.UpdateDepth(selectedItem.HeroChiclet.GetComponent<UISprite>().depth + 1);
			chiclet.MoveAndScale(selectedItem.HeroChiclet.gameObject, HeroChicletSlots[index], Vector3.one);
			if (canRecruit) {
				SubmitButton.isEnabled = true;
			}
		} else {
			chiclet.gameObject.SetActive(false);
			SubmitButton.isEnabled = false;			
		}
	}

    /// <summary>
    /// While the submit button reports a positive spotlight click count, this turns off the
    /// BoxCollider of every sidebar item on each frame, so sidebar items stop taking clicks.
    /// </summary>
    public void Update()
    {
        if (this.SubmitButton.GetSpotlightClicks() > 0)
        {
            List<QuestHeroSelectItem> items = this.HeroSelect.GetHeroSelectItems();
            foreach(QuestHeroSelectItem item in items)
            {
                item.gameObject.GetComponent<BoxCollider>().enabled = false;
            }
        }
    }
	
	public override void OnSync()
	{
		this.HeroSelect.OnSync();
	}
	
	/// <summary>
	/// An empty slot returns early, since ClearSlot would otherwise dereference a null sidebar
	/// item.
	/// </summary>
	public void Slot0Clicked()
	{
        if (selectedHeroes[0] == null) {
            return;
        }

		ClearSlot(0);
	}

	public void Slot1Clicked()
	{
        if (selectedHeroes[1] == null) {
            return;
        }

        ClearSlot(1);
	}

    /// <summary>
    /// Needs selectedSidebarItems[index] to be non-null. Outcome chiclets, the chase portrait, the
    /// portal level hint and the chase text are cleared whichever slot is emptied, because outcomes
    /// need both heroes.
    /// </summary>
    public void ClearSlot(int index)
    {
        selectedHeroes[index] = null;
        selectedSidebarItems[index].SetSelected(false, false);
        selectedSidebarItems[index] = null;

        SetHeroChiclet(index, null, null);
        ResetIcons(index);

        ChaseContainer.DestroyAllChildren();
        HeroChiclet[] chiclets = OutcomePanel.GetComponentsInChildren<HeroChiclet>();
        foreach (HeroChiclet chiclet in chiclets) {
            UnityEngine.Object.DestroyImmediate(chiclet.gameObject);
        }
        
        PortalLevelContainer.SetActive(false);

        OutcomeLabel.text = JB.LocWithParams("recruit_outcome_label", Hash.Create("amount", string.Empty));
        ChaseLabel.text = string.Empty;
    }

    /// <summary>
    /// Index 0 uses Hero0LabelIcons; any other index uses Hero1LabelIcons. The label root goes back
    /// to LABEL_ROOT_X, as for a single label.
    /// </summary>
    public void ResetIcons(int index){
        
        UISprite[] labelIcons;
        if (index == 0) {
            labelIcons = this.Hero0LabelIcons;
        } else {
            labelIcons = this.Hero1LabelIcons;
        }

        for(int i=0;i<labelIcons.Length; i++){
            labelIcons[i].gameObject.SetActive(false);
        }

        this.LabelRoots[index].transform.localPosition = new Vector3(LABEL_ROOT_X, -13, 0);
    }
    
    protected string GetHeroEntityTemplateId(string heroId)
    {
        return GameState.Player.Heroes[heroId].EntityTemplateId;
    }
    
	/// <summary>
	/// With a slot empty, this shows an error flyup and stays open. Otherwise it starts recruiting
	/// with both ids, records a stat with both heroes' template ids, and closes.
	/// </summary>
	public void OnStartRecruitClicked()
	{
        
        if (!this.canRecruit)
        {
		    ServiceLocator.UIManager.ShowFlyupText(JB.Loc("recruitment_send_heroes"), FlyupTextBehavior.ERROR, "FlyupText");
		    return;
        }
	
		ServiceLocator.SoundManager.PlayClip("GM_Portal_Activated_01");
		
		ServiceLocator.RecruitmentManager.StartRecruiting(this.Controller, this.selectedHeroes);
		ServiceLocator.Stats.Count("building", "summon_start", this.Controller.EntityTemplateId, string.Empty,
		    this.GetHeroEntityTemplateId(this.selectedHeroes[0]), this.GetHeroEntityTemplateId(this.selectedHeroes[1]));
		
		this.Close();
	}

    /// <summary>
    /// Returns without showing icons when the hero's template has no StatisticsComponent. Labels
    /// fill the last stats.Labels.Count icons; for example, 4 icons and 2 labels use icons 2 and 3.
    /// This assumes the label count is not larger than the icon array. The root x is LABEL_ROOT_X +
    /// 10 per extra label, so 1 label gives -55 and 2 labels give -45.
    /// </summary>
    protected void setLabelIcons(int index, string entityId)
    {
        StatisticsComponent stats = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.Heroes[entityId].EntityTemplateId).GetComponent<StatisticsComponent>();
        if (stats == null) {
            return;
        }

        UISprite[] labelIcons;
        if (index == 0) {
            labelIcons = this.Hero0LabelIcons;
        } else {
            labelIcons = this.Hero1LabelIcons;
        }

        int i = labelIcons.Length - stats.Labels.Count;
        for(int j=0; j < stats.Labels.Count; j++){
        	labelIcons[i].spriteName = StatisticsComponent.mapLabelToIcon(stats.Labels[j]);
        	labelIcons[i].gameObject.SetActive(true);
            i++;
        }

        int xLocation = RecruitmentPopup.LABEL_ROOT_X + (10 * (stats.Labels.Count - 1));
        this.LabelRoots[index].transform.localPosition = new Vector3(xLocation, -13, 0);
    }

    public string CurrentEntityTemplateId()
    {
        return null;
    }

    public string[] CurrentSelectedHeroes()
    {
        return this.selectedHeroes;
    }

    public HeroSelectIconType GetHeroSelectIconType()
    {
        return HeroSelectIconType.Labels;
    }
    
    /// <summary>
    /// True while at least one slot is empty.
    /// </summary>
    public bool CanAssignMore()
    {
        return this.selectedHeroes[0] == null || this.selectedHeroes[1] == null;
    }

    /// <summary>
    /// Picking a hero that is already in a slot clears that slot instead. With both slots full, it
    /// shows a flyup and changes nothing. Otherwise the hero goes into the first empty slot,
    /// regardless of index. When this fills the second slot, the outcome display is built after
    /// 0.35 seconds, reading selectedHeroes when the timer fires rather than when it is set.
    /// </summary>
    public void AssignHero(string heroID, int index, QuestHeroSelectItem selectedItem)
    {
        if (this.selectedHeroes[0] != null && this.selectedHeroes[0] == heroID)
        {
            ClearSlot(0);
            return;
        }
        if (this.selectedHeroes[1] != null && this.selectedHeroes[1] == heroID)
        {
            ClearSlot(1);
            return;
        }
        if (this.selectedHeroes[0] != null && this.selectedHeroes[1] != null)
        {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("portal_staff_full"), FlyupTextBehavior.DEFAULT, "FlyupText");
            return;
        }

        for (int i = 0; i < 2; ++i)
        {
            if(this.selectedHeroes[i] == null)
            {
                this.selectedHeroes[i] = heroID;
                this.selectedSidebarItems[i] = selectedItem;
                selectedItem.SetSelected(true, false);
                SetHeroChiclet(i, heroID, selectedItem);
                setLabelIcons(i, heroID);
                ServiceLocator.UIHookManager.PumpScriptedUI();
                break;
            }
        }

        if (this.selectedHeroes.Length > 1 && !string.IsNullOrEmpty(this.selectedHeroes[0]) && !string.IsNullOrEmpty(this.selectedHeroes[1])) {
            // Execute this with a delay so the UI is updated when the animation starts.
            ServiceLocator.CoroutineEngine.SetTimeout(0.35f, delegate() {
                GameObject heroEntityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.Heroes[this.selectedHeroes[0]].EntityTemplateId);
                GameObject heroEntityTemplate2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.Heroes[this.selectedHeroes[1]].EntityTemplateId);
                StatisticsComponent statisticsComponent = heroEntityTemplate.GetComponent<StatisticsComponent>();
                StatisticsComponent statisticsComponent2 = heroEntityTemplate2.GetComponent<StatisticsComponent>();

                GameObject entityTemplateByName;
                // Two "Male" heroes use the mm table and two "Female" heroes use the ff table; any
                // other pair, including unrecognised Sex values, uses mf.
                if (statisticsComponent.Sex == "Male" && statisticsComponent2.Sex == "Male")
                {
                    entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_recruitment_mm");
                }
                else if (statisticsComponent.Sex == "Female" && statisticsComponent2.Sex == "Female")
                {
                    entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_recruitment_ff");
                }
                else
                {
                    entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_recruitment_mf");
                }

                // Both lists come from the chosen table for this pair of hero stats; the amount
                // shown is the outcome count formatted with N0.
                List<string> outComes = entityTemplateByName.GetComponent<RecruitmentTableComponent>().GetHeroCombinations(statisticsComponent, statisticsComponent2);
                List<string> practicalMeaninglessInformation = entityTemplateByName.GetComponent<RecruitmentTableComponent>().GetChaseCombinations(statisticsComponent, statisticsComponent2);
                this.OutcomeLabel.text = JB.LocWithParams("recruit_outcome_label", Hash.Create("amount", outComes.Count.ToString("N0")));

                int upgradeLevel = this.Controller.FixtureData.Upgrade.UpgradeLevel;

                // Builds the distinct classes of every hero the player owns, resolving each
                // template id to the one used for lookup, so outcomes with an owned class get a
                // check mark.
                List<string> currentHeroClasses = new List<string>();
                foreach (KeyValuePair<string, EntityPersistentData> hero in GameState.Player.Heroes) {

                    // duplicated code from PortalStaffItem to detect same types of heroes but not significant.
                    string enetityId = hero.Value.EntityTemplateId;
                    enetityId = enetityId.Replace("e_player", "e_hero");
                    if (enetityId == GameConstants.FIRST_DARK_MAGE) {
                        enetityId = GameConstants.DARK_MAGE_MALE;
                    }
                    if (enetityId == GameConstants.FIRST_MAGICIAN) {
                        enetityId = GameConstants.MAGICIAN_MALE;
                    }
                    if (enetityId == GameConstants.FIRST_FIGHTER) {
                        enetityId = GameConstants.FIGHTER_MALE;
                    }
                    if (enetityId == GameConstants.FIRST_ROGUE) {
                        enetityId = GameConstants.ROGUE_FEMALE;
                    }
                    // end of duplicated code                    
                    GameObject heroIdEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(enetityId);
                    StatisticsComponent heroStat = heroIdEntity.GetComponent<StatisticsComponent>();
                    if (!currentHeroClasses.Contains(heroStat.Class)) {
                        currentHeroClasses.Add(heroStat.Class);
                    }                    
                }
                
                // Old outcome and chase children are removed before new ones are added, so
                // re-selecting does not stack entries.
                this.ChaseContainer.DestroyAllChildren();
                HeroChiclet[] chiclets = OutcomePanel.GetComponentsInChildren<HeroChiclet>();
                foreach (HeroChiclet chiclet in chiclets) {
                    UnityEngine.Object.DestroyImmediate(chiclet.gameObject);
                }
                
                // Each outcome becomes a half-scale chiclet in the grid. The added
                // UIDragScrollView lets drags that start on a chiclet scroll the grid's parent
                // UIScrollView.
                foreach (string outcome in outComes)
                {
                    GameObject hero = ServiceLocator.EntityTemplates.getEntityTemplateByName(outcome);
                    StatisticsComponent stats = hero.GetComponent<StatisticsComponent>();
                    GameObject heroChiclet = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
                    heroChiclet.GetComponent<HeroChiclet>().InitWithStatsComp(stats, true);
                    if (currentHeroClasses.Contains(hero.GetComponent<StatisticsComponent>().Class)) {
                        heroChiclet.GetComponent<HeroChiclet>().EnableCheckMark();
                    }                    
                    UIDragScrollView scrollViewHelper = heroChiclet.AddComponent<UIDragScrollView>();
                    scrollViewHelper.scrollView = OutcomePanel.transform.parent.GetComponent<UIScrollView>();
                    OutcomePanel.AddChild(heroChiclet.transform);
                    heroChiclet.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                }

                // The grid is laid out first, then moved to its fixed start and the scroll view
                // reset, so the list shows from its beginning.
                OutcomePanel.Reposition();

                this.OutcomePanel.transform.localPosition = new Vector3(-110f, 25f, 0f);
                OutcomePanel.transform.parent.gameObject.GetComponent<UIScrollView>().ResetPosition();

                // Random.Range with ints excludes the upper bound, so any index from 0 to Count -
                // 1 can be chosen; the chase list must not be empty.
                string practicalMeaninglessInformation2 = practicalMeaninglessInformation[UnityEngine.Random.Range(0, practicalMeaninglessInformation.Count)];
                ChaseLabel.text = JB.Loc(practicalMeaninglessInformation2, "Classes");

                PortalLevelContainer.SetActive(false);

                StatisticsComponent chaseStats = ServiceLocator.EntityTemplates.getEntityTemplateByName(practicalMeaninglessInformation2).GetComponent<StatisticsComponent>();
                GameObject item = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroPortrait");
                this.ChasePortrait = item.GetComponent<HeroPortrait>();
                this.ChasePortrait.Depth = 15;

                this.ChasePortrait.InitWithStatsComp(chaseStats, false);
                // Earlier click handlers are removed so that only the current chase portrait's
                // state decides what a click does.
                ChaseContainer.GetComponent<UIButton>().onClick.Clear();
    				
                // Only the first PortalLevelRequirement in the "Recruit" set is checked against
                // the building's current upgrade level.
                Requirement[] reqs = chaseStats.RecruitRequirements.GetRequirementSetByName("Recruit").Requirements;
                Requirement associatedReq = null;
                foreach (Requirement req in reqs) {
                    if (req.Type == "PortalLevelRequirement") {
                        associatedReq = req;
                        break;
                    }
                }

                // For example, a required value of 3 with upgrade level 2 greys out the portrait,
                // shows level 3 and makes clicks call OnIneligiblePortraitClick by name.
                if (associatedReq != null && associatedReq.Value > GameState.Map.Fixtures[this.Controller.EntityId].Upgrade.UpgradeLevel) {
                    this.ChasePortrait.Grayscale();
                    PortalLevelContainer.SetActive(true);
                    PortalLevelLabel.text = JB.LocWithParams("portal_level_required", Hash.Create("level", associatedReq.Value.ToString()));

                    EventDelegate eventDelegate = new EventDelegate();
                    eventDelegate.target = this;
                    eventDelegate.methodName = "OnIneligiblePortraitClick";
                    ChaseContainer.GetComponent<UIButton>().onClick.Add(eventDelegate);


                }

                ChaseContainer.AddChild(this.ChasePortrait.gameObject);
                this.ChasePortrait.transform.localPosition = Vector3.zero;
                this.ChasePortrait.transform.localScale = Vector3.one;
            });
        }
    }
	
	/// <summary>
	/// Reached only through the delegate added for an ineligible chase portrait. The level in the
	/// message is ChasePortrait.HeroConfig's label count minus one; for example, 3 labels give 2.
	/// </summary>
	public void OnIneligiblePortraitClick()
	{
        StatisticsComponent stat = this.ChasePortrait.HeroConfig;
		ServiceLocator.UIManager.ShowFlyupText(
			JB.LocWithParams("error_recruit_upgrade", Hash.Create("level", (stat.Labels.Count - 1).ToString())),
			FlyupTextBehavior.ERROR,
			"FlyupText");
	}

    public void OnHeroSelectClosed()
    {
    }
}
