/*
 * Lets the player choose which heroes defend the base, split into a leader row and a troop row.
 * Setup copies the player's current defense lists, reads both slot capacities from the building's
 * DefensiveComponent and totals the power and HP of map fixtures; refreshLabels reads all of
 * these, so Setup must run before OnOpen. Picks from the hero selector arrive through AssignHero,
 * and clicks on a row chiclet remove that hero. Each change rebuilds the affected row and
 * recomputes the labels. Close saves the lists as the preferred configuration only after
 * AssignHero has been used, then always syncs the defense.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine; 

/*
	ConfigureDefensePopup

	Specialized popup for configuring defense units for players
*/
public class ConfigureDefensePopup : PopupBehavior, IHeroSelectInterface
{
    /// <summary>
    /// One background object per leader-row slot, in the same order refreshLeaders creates
    /// chiclets, so setLeaderBackground(bool, int) can tint a slot by its index.
    /// </summary>
    public List<GameObject> LeaderBackgrounds = new List<GameObject>(); 
    /// <summary>
    /// The chiclet lists below are replaced with new lists on every row rebuild, so references held
    /// from an earlier rebuild point at destroyed chiclets.
    /// </summary>
    [NonSerialized]
    public List<HeroChiclet> LeaderChiclets = new List<HeroChiclet>();
    [NonSerialized]
    public List<HeroChiclet> TroopChiclets = new List<HeroChiclet>();
    [NonSerialized]
    public List<HeroChiclet> CritterChiclets = new List<HeroChiclet>();
    /// <summary>
    /// Holds whether the town's bottom HUD was visible when Setup hid it, so Close only shows it
    /// again if it had been shown.
    /// </summary>
    protected bool ShouldShowBottomHUD = true;

	#region UI References
	public UILabel TitleLabel;
	public UILabel ArmyCapacityLabel;
	public UILabel WeaponCapacityLabel;
	public UILabel LeaderCapacityLabel;
	public UILabel ArmyPowerLabel;
    public UILabel ArmyHPLabel;
    public UIButton SelectOpponentButton;
    public UIButton SubButton;
    public UISprite SwordIcon; 
	public UILabel SelectOpponentButtonLabel;
	public UILabel WeaponLabel;
	/// <summary>
	/// ScrollContainer starts at alpha 0 in Setup and is faded in by OnOpen.
	/// </summary>
	public UIGrid ScrollPanel;
	public UIPanel ScrollContainer;
	public UIGrid LeaderScrollPanel;
	public UIPanel LeaderScrollContainer;
	public UIGrid TroopScrollPanel;
	public UIPanel TroopScrollContainer;
    public UILabel AutoStaffCTA;
    public UILabel WarningLabel;
    public UILabel CTAWhiteLabel;
    public UILabel CTABlueLabel;
    public UILabel CostLabel;
    public UISprite CostIcon;
    public UILabel FoodCostLabel;
    public UISprite FoodCostIcon;
    public QuestHeroSelectPopup HeroSelector;
    #endregion

    /*
		FIELDS
	*/
	#region Fields
    [NonSerialized]
    public List<string> Leaders;
    /// <summary>
    /// Troops holds hero entity ids for the troop slots, capped by heroCapacity; Leaders, above,
    /// does the same for leader slots, capped by leaderCapacity. Both are built as new lists in
    /// Setup, so edits here never change GameState.Player's lists directly.
    /// </summary>
    [NonSerialized]
    public List<string> Troops;
    /// <summary>
    /// Hero whose quest or recruitment is being rushed, kept so the confirm callbacks, which
    /// RushPopup invokes by name, can look its data up again.
    /// </summary>
    protected string RushHeroId;
    /// <summary>
    /// Sized heroCapacity + leaderCapacity in Setup and handed to the hero selector by
    /// CurrentSelectedHeroes; RemoveHero clears entries to null.
    /// </summary>
    protected string[] selectedHeroes;
    protected List<GameObject> WeaponChiclets;
    /// <summary>
    /// HeroChiclets and HeroChicletSlots are index-aligned: HeroChicletSlots[i] is the position
    /// that HeroChiclets[i] moves to in setHeroChiclet.
    /// </summary>
    protected List<HeroChiclet> HeroChiclets;
    protected List<HeroChiclet> HeroChicletSlots;
	protected List<EntityPersistentData> WarColleges; 
	/// <summary>
	/// Leader and troop slot counts, read from the building template's DefensiveComponent in Setup.
	/// </summary>
	protected int leaderCapacity = 0;
	protected int heroCapacity;
	protected int numHeroesSelected = 0;
	protected int numWeaponsStored = 0;
	protected double weaponPower = 0;
    protected double weaponHP = 0;
    /// <summary>
    /// Power total from the last refreshLabels run, truncated to int.
    /// </summary>
    protected int lastPower;
	protected PvpBattleResult opponentId = null;
	protected string combatId = null;
	protected CombatComponent combatConfig = null;
	protected bool startedRequest = false;
    protected bool AreUnitsFullyStaffed = false;
    protected bool killMusic = false;
    /// <summary>
    /// Set by ShiftMusic half a second after OnOpen.
    /// </summary>
    protected bool didShift = false;
    /// <summary>
    /// Set when an active rented guild hero is shown in the leader row. It adds one to the leader
    /// count label and changes the message shown when the guild slot is clicked.
    /// </summary>
    protected bool hasGuildHero = false;
    protected string RelatedQuestEntityTemplateId = null;
    /// <summary>
    /// Values returned by State. Leader slots are filled before troop slots, so NEED_GENERALS takes
    /// priority over NEED_TROOPS.
    /// </summary>
    protected const int STATE_NEED_GENERALS = 0;
	protected const int STATE_NEED_TROOPS = 1;
	protected const int ALL_FULL = 2;

    /// <summary>
    /// Totals for buildings rather than heroes. CalcDefensePower fills them, and refreshLabels adds
    /// them to the hero sums.
    /// </summary>
    protected int TotalDefensePower = 0;
    protected int TotalDefenseHP = 0;

    /// <summary>
    /// Template ids of leaders that onLeaderClicked refuses to remove when the list is non-empty.
    /// </summary>
    protected List<string> requiredLeaders;

    /// <summary>
    /// Set when AssignHero reaches its add step, even if the squad is full, and cleared by
    /// Optimize. It decides whether Close saves the lists and whether Cleanup shows the saved
    /// flyup.
    /// </summary>
    protected bool savePreferredHeroes = false; 

    #endregion

    /*
		STATE MANAGEMENT
	*/
	#region State Management

    public void Setup(InteractionController controller)
	{
        // Records in session state that the defense configuration has been viewed.
        GameState.Player.SessionState["DidViewDefenseConfig"] = true;

        Leaders = new List<string>();
        foreach(string id in GameState.Player.DefenseLeaders){
            Leaders.Add(id);
        }

        Troops = new List<string>();
        foreach(string id in GameState.Player.DefenseTroops){
            Troops.Add(id);
        }
        
        // Must run before refreshLabels, which adds TotalDefensePower and TotalDefenseHP to the
        // hero sums.
        CalcDefensePower();
        // Starts invisible so the fade in OnOpen has something to reveal.
        ScrollContainer.gameObject.GetComponent<UIRect>().alpha = 0;
        TitleLabel.text = JB.Loc("defense_popup_title");

        RefocusOnBuilding = false;

        // leaderCapacity does not include the guild slot; the leader label shows leaderCapacity +
        // 1 as its maximum to account for it.
        heroCapacity = controller.EntityTemplate.GetComponent<DefensiveComponent>().DefenderCount;
        leaderCapacity = controller.EntityTemplate.GetComponent<DefensiveComponent>().LeaderCount;

        // One entry per troop and leader slot; for example, 5 troops and 3 leaders give a length
        // of 8.
        selectedHeroes = new string[heroCapacity + leaderCapacity];

        // refreshLabels needs the capacities set above. The first refreshLeaders call also creates
        // the leader backgrounds, because Initialized is still false at this point.
        refreshLabels();
        refreshLeaders();
        refreshTroops();

        // Visibility is read before hiding; otherwise Close would always see it as hidden.
        ShouldShowBottomHUD = ServiceLocator.UIManager.TownHUD.BottomHUDVisible;
        ServiceLocator.UIManager.TownHUD.HideBottomHUD();

        ServiceLocator.UIManager.OnPopupReady(this);
    }

    /// <summary>
    /// Sums base MaxHitPoints over every map fixture whose template has a StatisticsComponent;
    /// fixtures without one add nothing. Each value is truncated before it is added, so base values
    /// of 500.7 and 300 give 800. Defense power comes directly from the map.
    /// </summary>
    public void CalcDefensePower(){
        int totalhp = 0;
        foreach(KeyValuePair<string, EntityPersistentData> fixture in GameState.Map.Fixtures){
            GameObject placeable = ServiceLocator.EntityTemplates.getEntityTemplateByName(fixture.Value.EntityTemplateId, false);
            if(placeable.GetComponent<StatisticsComponent>() != null){
                Dictionary<string, Dictionary<string, float>> dict = placeable.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(fixture.Value.Stats);
                totalhp += (int)dict["MaxHitPoints"]["base"];
            }
        }

        TotalDefensePower = GameState.Map.GetTotalDefensePower();
        TotalDefenseHP = totalhp;
    }

    public override void OnOpen()
    {
        // Passes this popup to the selector as its IHeroSelectInterface.
        HeroSelector.Setup(this, 0, null, true);
        TweenUtil.FadeIn(ScrollContainer.gameObject, 0.25f);
        
        // Half a second after opening, ShiftMusic sets didShift.
        this.SetTimeout(0.5f,ShiftMusic);
        // Runs again now that the selector is set up, so its items get their selected state from
        // Leaders and Troops.
        refreshLabels();
        base.OnOpen();
    }

    public void ShiftMusic(){
        didShift = true;
	}

	public override void PlayOpenAnim()
	{
        // Puts the three scroll panels one depth above the popup's own panel so they draw over it.
        ScrollContainer.depth = gameObject.GetComponent<UIPanel>().depth + 1;
		TroopScrollContainer.depth = gameObject.GetComponent<UIPanel>().depth + 1;
        LeaderScrollContainer.depth = gameObject.GetComponent<UIPanel>().depth + 1;

        base.PlayOpenAnim();
	}

    #endregion

	/*
		PUBLIC
		
		General functionality, synching and other 
	*/
	#region Public Methods

    public void setLeaderBackground(bool active, int index){
        GameObject back = LeaderBackgrounds[index];
        foreach(Transform child in back.transform){
            if(child != null && (child.gameObject.name != "Black") && child.gameObject.GetComponent<UISprite>() != null){
                if(active){
                    child.gameObject.GetComponent<UISprite>().color = new Color(0f,186f/255f,223f/255f);
                } else{
                    child.gameObject.GetComponent<UISprite>().color = new Color(160f/255f,19f/255f,14f/255f);
                }
            }
        }
    }

    /// <summary>
    /// Loads a LeaderBackground prefab and parents it beside the leader scroll container rather
    /// than inside the grid, so Reposition does not move it. It is placed at the given world
    /// position with unit scale.
    /// </summary>
    public GameObject setLeaderBackground(Vector3 pos){
        GameObject back = ServiceLocator.ResourceCache.FetchPrefabFromDisk("LeaderBackground");

        LeaderScrollContainer.gameObject.transform.parent.gameObject.AddChild(back);
        back.transform.position = pos;
        back.transform.localScale = Vector3.one;

        return back;
    }

    /// <summary>
    /// Same as the overload above, using the guild background prefab. Its Setup flag is true only
    /// when a rented hero id is given.
    /// </summary>
    public GameObject setGuildLeaderBackground(string targetHero, Vector3 pos){
        GameObject back = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildLeaderBackground");
        if(targetHero != null){
            back.GetComponent<GuildLeaderBackground>().Setup(targetHero, true);
        } else {
            back.GetComponent<GuildLeaderBackground>().Setup(targetHero, false);
        }

        LeaderScrollContainer.gameObject.transform.parent.gameObject.AddChild(back);
        back.transform.position = pos;
        back.transform.localScale = Vector3.one;

        return back;
    }

	/// <summary>
	/// Rebuilds the leader row in this order: one chiclet per id in Leaders, empty placeholders up
	/// to leaderCapacity, then one guild slot if the guildhall level allows it. With leaderCapacity
	/// 3 and one leader, indices are 0 for the hero, 1 and 2 for empties, and the guild slot comes
	/// last. Backgrounds are only created on the first build; later builds retint them by index.
	/// </summary>
	public void refreshLeaders(){
        LeaderChiclets = new List<HeroChiclet>();
        foreach(Transform trans in LeaderScrollPanel.GetChildList()){
            LeaderScrollPanel.RemoveChild(trans);
            // Destroyed at once rather than at end of frame, so the grid's Reposition below lays
            // out only the new chiclets.
            GameObject.DestroyImmediate(trans.gameObject);
        }
        int index = 0;
        foreach(string heroId in Leaders){
            GameObject chicletGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
            HeroChiclet chiclet = chicletGO.GetComponent<HeroChiclet>();
            chiclet.LabelMode = HeroLabelMode.LevelAndBanner;
            chiclet.Init(GameState.Player.Heroes[heroId], true, true, true);
            LeaderChiclets.Add(chiclet);

            chicletGO.GetComponent<UIDragScrollView>().enabled = true;
            chicletGO.GetComponent<UIButton>().enabled = true;
            chicletGO.GetComponent<BoxCollider>().enabled = true;
            chicletGO.GetComponent<UIDragScrollView>().scrollView = LeaderScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
            chicletGO.GetComponent<UIButton>().onClick.Add(GetLeaderClickedDelegate(heroId));
            chicletGO.name = heroId + "_leader";
            LeaderScrollPanel.AddChild(chicletGO.transform);
            chicletGO.transform.localScale = new Vector3(0.75f, 0.75f, 1f);

            // Backgrounds are created only on the first build and positioned at the chiclet's
            // world position as it stands here.
            if(!Initialized){
                LeaderBackgrounds.Add(setLeaderBackground(chicletGO.transform.position));
            }

            // Blue when the hero is available, red when it is busy elsewhere.
            setLeaderBackground(GameState.Player.IsHeroAvailable(heroId), index);
            index++;
        }
        // If Leaders somehow exceeds capacity, this is negative and no placeholders are added.
        int MissingPlaces = this.leaderCapacity - Leaders.Count;
        for(int i = 0; i < MissingPlaces; i++){
            GameObject chicletGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
            HeroChiclet chiclet = chicletGO.GetComponent<HeroChiclet>();
            chiclet.LabelMode = HeroLabelMode.LevelOnly;
            chiclet.EmptySlotGO.SetActive(true);
            LeaderChiclets.Add(chiclet);
            chicletGO.GetComponent<UIDragScrollView>().enabled = true; 
            chicletGO.GetComponent<UIButton>().enabled = true;
            chicletGO.GetComponent<BoxCollider>().enabled = true;
            // Empty slots hide the main sprite and border and show EmptySlotGO instead.
            chicletGO.GetComponent<UISprite>().enabled = false;
            chiclet.Border.gameObject.SetActive(false);
            chicletGO.GetComponent<UIDragScrollView>().scrollView = LeaderScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
            chicletGO.name = i + "_leader_empty";
            LeaderScrollPanel.AddChild(chicletGO.transform);
            chicletGO.transform.localScale = new Vector3(0.75f, 0.75f, 1f);

            if(!Initialized){
                LeaderBackgrounds.Add(setLeaderBackground(chicletGO.transform.position));
            }

            setLeaderBackground(true, index);
            index++;
        }

        // Picks the guild transient hero whose EndTime is latest and still after server time,
        // which is converted from milliseconds to seconds. At 1000 s, heroes ending at 900 and
        // 1500 leave the one ending at 1500.
        string key = null;
        if((GameState.Player.Guild != null) && GameState.Player.TransientHeroes.Count > 0){
            int latestend = 0;
            foreach(var i in GameState.Player.TransientHeroes){
                if(i.Value.Transient.EndTime > (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d) && i.Value.Transient.EndTime > latestend){
                    key = i.Key;
                    latestend = (int)i.Value.Transient.EndTime;
                }
            }
        }

        // The guild slot appears only from the tuned guildhall level upward. It shows the rented
        // hero, or a black empty slot when none is active; clicking either shows a flyup only.
        if(GameState.Player.GuildhallLevel >= MasterTuningComponent.Instance.RentalGuildhallLevel){
            if(!String.IsNullOrEmpty(key)){

                GameObject chicletGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
                HeroChiclet chiclet = chicletGO.GetComponent<HeroChiclet>();
                chiclet.LabelMode = HeroLabelMode.LevelAndBanner;
                chiclet.Init(GameState.Player.TransientHeroes[key], true, true, true);
                LeaderChiclets.Add(chiclet);

                chicletGO.GetComponent<UIDragScrollView>().enabled = true;
                chicletGO.GetComponent<UIButton>().enabled = true;
                chicletGO.GetComponent<UIButton>().onClick.Add(GetGuildLeaderClickedDelegate());
                chicletGO.GetComponent<BoxCollider>().enabled = true;
                chicletGO.GetComponent<UIDragScrollView>().scrollView = LeaderScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
                chicletGO.name = "guild_leader";
                LeaderScrollPanel.AddChild(chicletGO.transform);
                chicletGO.transform.localScale = new Vector3(0.75f, 0.75f, 1f);

                if(!Initialized){
                    LeaderBackgrounds.Add(setGuildLeaderBackground(key, chicletGO.transform.position));
                }

                hasGuildHero = true;
            } else {
                GameObject chicletGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
                HeroChiclet chiclet = chicletGO.GetComponent<HeroChiclet>();
                chiclet.LabelMode = HeroLabelMode.LevelOnly;
                chiclet.EmptySlotGO.SetActive(true);
                LeaderChiclets.Add(chiclet);

                chicletGO.GetComponent<UIDragScrollView>().enabled = true;
                chicletGO.GetComponent<UIButton>().enabled = true;
                chicletGO.GetComponent<UIButton>().onClick.Add(GetGuildLeaderClickedDelegate());
                chicletGO.GetComponent<BoxCollider>().enabled = true;
                // Every button state is set to black so hovering or pressing does not recolor the
                // empty guild slot.
                chicletGO.GetComponent<UISprite>().color = Color.black;
                chicletGO.GetComponent<UIButton>().defaultColor = Color.black;
                chicletGO.GetComponent<UIButton>().pressed = Color.black;
                chicletGO.GetComponent<UIButton>().hover = Color.black;
                chiclet.Border.gameObject.SetActive(false);
                chicletGO.GetComponent<UIDragScrollView>().scrollView = LeaderScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
                chicletGO.name = "guild_leader_empty";
                LeaderScrollPanel.AddChild(chicletGO.transform);
                chicletGO.transform.localScale = new Vector3(0.75f, 0.75f, 1f);

                if(!Initialized){
                    LeaderBackgrounds.Add(setGuildLeaderBackground(null, chicletGO.transform.position));
                }
            }
        }

        // Lays out the grid once, after every chiclet has been added.
        LeaderScrollPanel.Reposition();
    }

    /// <summary>
    /// Ignores ids not in Leaders. A required leader is never removed: an available one gets an
    /// error, a questing or recruiting one is offered a rush, and any other state gets a different
    /// error. All other leaders are removed and the row is rebuilt.
    /// </summary>
    public void onLeaderClicked(string heroId){
        if(Leaders.Contains(heroId)){
            string templateId = GameState.Player.Heroes[heroId].EntityTemplateId;
            if(requiredLeaders != null && requiredLeaders.Count > 0 && requiredLeaders.Contains(templateId)){ // This hero is required
                if(GameState.Player.IsHeroAvailable(heroId)){ // It's avaible, but in the defense 
                    ServiceLocator.UIManager.ShowFlyupText(JB.Loc("attack_popup_leader_is_required"), FlyupTextBehavior.ERROR, "FlyupText");
                } else if(GameState.Player.IsHeroQuesting(heroId)){
                    RushHeroQuest(heroId);
                } else if (GameState.Player.IsHeroRecruiting(heroId)){                                                                                                   
                    RushHeroRecruit(heroId);
                } else {
                    ServiceLocator.UIManager.ShowFlyupText(JB.Loc("attack_popup_required_leader_not_available"), FlyupTextBehavior.ERROR, "FlyupText");
                }
               return; 
            }
            Leaders.Remove(heroId);
            // Rebuilding is delayed to end of frame so the clicked chiclet is not destroyed while
            // its own click handler is still running.
            StartCoroutine(RefreshLeaders());
        }
    }

    protected IEnumerator RefreshLeaders(){
        yield return new WaitForEndOfFrame();
        refreshLeaders();
        refreshLabels();
    }

    /// <summary>
    /// Troop counterpart of onLeaderClicked, with no required-hero check.
    /// </summary>
    public void onTroopClicked(string heroId){
        if(Troops.Contains(heroId)){
            Troops.Remove(heroId);
            StartCoroutine(RefreshTroops());
        }
    }

    protected IEnumerator RefreshTroops(){
        yield return new WaitForEndOfFrame();
        refreshTroops();
        refreshLabels();
    }

    /// <summary>
    /// Each delegate captures its own heroId, so every chiclet reports the hero it was built for.
    /// </summary>
    public EventDelegate GetLeaderClickedDelegate(string heroId){
        return new EventDelegate(() => {
            onLeaderClicked(heroId);
        });
    }

    public EventDelegate GetTroopClickedDelegate(string heroId){
        return new EventDelegate(() => {
            onTroopClicked(heroId);
        });
    }

    /// <summary>
    /// hasGuildHero is read at click time, so the message follows the latest leader rebuild.
    /// </summary>
    public EventDelegate GetGuildLeaderClickedDelegate(){
        return new EventDelegate(() => {
            if(hasGuildHero){
                ServiceLocator.UIManager.ShowFlyupText(JB.Loc("rent_ally_defending"), FlyupTextBehavior.DEFAULT, "FlyupText");
            } else {
                ServiceLocator.UIManager.ShowFlyupText(JB.Loc("rent_attack_staff"), FlyupTextBehavior.DEFAULT, "FlyupText");
            }
        });
    }

    /// <summary>
    /// Same rebuild as refreshLeaders for the troop row, without backgrounds or a guild slot.
    /// </summary>
    public void refreshTroops(){
        TroopChiclets = new List<HeroChiclet>();
        foreach(Transform trans in TroopScrollPanel.GetChildList()){
            TroopScrollPanel.RemoveChild(trans);
            GameObject.DestroyImmediate(trans.gameObject);
        }
        foreach(string heroId in Troops){
            GameObject chicletGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
            HeroChiclet chiclet = chicletGO.GetComponent<HeroChiclet>();
            chiclet.LabelMode = HeroLabelMode.LevelAndBanner;
            chiclet.Init(GameState.Player.Heroes[heroId], true, true, true);
            TroopChiclets.Add(chiclet);
            chicletGO.GetComponent<UIDragScrollView>().enabled = true; 
            chicletGO.GetComponent<UIButton>().enabled = true;
            chicletGO.GetComponent<BoxCollider>().enabled = true;
            chicletGO.GetComponent<UIDragScrollView>().scrollView = TroopScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
            chicletGO.GetComponent<UIButton>().onClick.Add(GetTroopClickedDelegate(heroId));
            chicletGO.name = heroId + "_troop";
            TroopScrollPanel.AddChild(chicletGO.transform);
            chicletGO.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
        }
        int MissingPlaces = this.heroCapacity - Troops.Count;
        for(int i = 0; i < MissingPlaces; i++){
            GameObject chicletGO = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
            HeroChiclet chiclet = chicletGO.GetComponent<HeroChiclet>();
            chiclet.LabelMode = HeroLabelMode.LevelOnly;
            chiclet.EmptySlotGO.SetActive(true);
            TroopChiclets.Add(chiclet);
            chicletGO.GetComponent<UIDragScrollView>().enabled = true; 
            chicletGO.GetComponent<UIButton>().enabled = true;
            chicletGO.GetComponent<BoxCollider>().enabled = true;
            chicletGO.GetComponent<UISprite>().enabled = false;
            chiclet.Border.gameObject.SetActive(false);
            chicletGO.GetComponent<UIDragScrollView>().scrollView = TroopScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
            chicletGO.name = i + "_troop_empty";
            TroopScrollPanel.AddChild(chicletGO.transform);
            chicletGO.transform.localScale = new Vector3(0.75f, 0.75f, 1f);

        }
        TroopScrollPanel.Reposition();
    }

    /// <summary>
    /// For example, leaderCapacity 2 with 2 leaders and heroCapacity 5 with 3 troops gives
    /// STATE_NEED_TROOPS.
    /// </summary>
    public int State
	{
		get
		{
			if(Leaders.Count < this.leaderCapacity) return STATE_NEED_GENERALS;
			if(Troops.Count < this.heroCapacity) return STATE_NEED_TROOPS;
			return ALL_FULL;
		}
	}

    public override void OnSync(){
        refreshLabels();
    }

	/// <summary>
	/// Sums base max HP and power over leaders and troops, truncating each hero's power to int,
	/// then adds the building totals. It sets the warning and call-to-action text, the count and
	/// power labels, and the selector highlights.
	/// </summary>
	protected void refreshLabels()
	{
        double hp = 0;
		double power = 0;
        foreach(string id in Leaders){
            EntityPersistentData hero = GameState.Player.Heroes[id];
            GameObject placeable = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.EntityTemplateId, false);
            Dictionary<string, Dictionary<string, float>> dict = placeable.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(hero.Stats);
            hp += dict["MaxHitPoints"]["base"]; // Units
            power += (int)placeable.GetComponent<StatisticsComponent>().GetPower(hero);
        }
        foreach(string id in Troops){
            EntityPersistentData hero = GameState.Player.Heroes[id];
            GameObject placeable = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.EntityTemplateId, false);
            Dictionary<string, Dictionary<string, float>> dict = placeable.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(hero.Stats);
            hp += dict["MaxHitPoints"]["base"]; // Units
            power += (int)placeable.GetComponent<StatisticsComponent>().GetPower(hero);
        }

        power += TotalDefensePower;
        hp += TotalDefenseHP; 

        CTAWhiteLabel.gameObject.SetActive(false);
        CTABlueLabel.gameObject.SetActive(false);
        WarningLabel.text = string.Empty;
        double optimalPower = ServiceLocator.PvpManager.GetOptimalDefensePower();
        // Warns below 80% of the optimal power: with an optimum of 1000, a power of 750 is under
        // 800 and gets the warning.
        if(power < (optimalPower * 0.8f)){
            WarningLabel.text = JB.Loc("defense_popup_not_optimal");
        }

        // In both need states, the empty-slots warning replaces any not-optimal warning set above.
        switch(State)
        {
            case ConfigureDefensePopup.STATE_NEED_GENERALS:
                CTABlueLabel.gameObject.SetActive(true);
                int general = this.leaderCapacity - Leaders.Count;
                CTABlueLabel.text = JB.LocWithParams("defense_popup_select_generals_cta",Hash.Create("number",general.ToString("N0")));
                WarningLabel.text = JB.Loc("defense_empty_slots_warning");
                break;
            case ConfigureDefensePopup.STATE_NEED_TROOPS:
                CTAWhiteLabel.gameObject.SetActive(true);
                int troop = this.heroCapacity - Troops.Count;
                CTAWhiteLabel.text = JB.LocWithParams("defense_popup_select_troops_cta",Hash.Create("number",troop.ToString("N0")));
                WarningLabel.text = JB.Loc("defense_empty_slots_warning");
                break;
            default:
                CTABlueLabel.gameObject.SetActive(true);
                CTABlueLabel.text = JB.Loc("defense_popup_done_cta");
                break;
        }

        // The maximum counts the guild slot, and a shown guild hero adds one to the number; with
        // capacity 3, two leaders and a guild hero, the label gets 3 and 4.
        if(!hasGuildHero){
            LeaderCapacityLabel.text = JB.LocWithParams("attack_popup_generals_count", Hash.Create("number", Leaders.Count.ToString("N0"), "maximum", (this.leaderCapacity + 1).ToString("N0")));
        } else {
            LeaderCapacityLabel.text = JB.LocWithParams("attack_popup_generals_count", Hash.Create("number", (Leaders.Count + 1).ToString("N0"), "maximum", (this.leaderCapacity + 1).ToString("N0")));
        }

        ArmyCapacityLabel.text =  JB.LocWithParams("attack_popup_troops_count", Hash.Create("number", Troops.Count.ToString("N0"), "maximum", this.heroCapacity.ToString("N0")));

        ArmyPowerLabel.text = JB.LocWithParams("power_label", Hash.Create("power", power.ToString("N0")));
        lastPower = (int)power;
        ArmyHPLabel.text = JB.LocWithParams("attack_popup_hp_label", Hash.Create("number", hp.ToString("N0")));

        // Marks each selector item as selected when its hero is in either list, and unselected
        // otherwise.
        if(HeroSelector != null){
            List<QuestHeroSelectItem> items = HeroSelector.GetHeroSelectItems();
            if(items != null){
                foreach(QuestHeroSelectItem questHeroSelectItem in items){
                    if (Leaders.Contains(questHeroSelectItem.heroEntityId)){
                        questHeroSelectItem.SetSelected(true, false);
                    } else if (Troops.Contains(questHeroSelectItem.heroEntityId)){
                        questHeroSelectItem.SetSelected(true, false);
                    } else {
                        questHeroSelectItem.SetSelected(false, false);
                    }
                }
            }
        }
	}

    public bool EligibleForPVP(EntityPersistentData epd)
    {
        return true;
    }

	/// <summary>
	/// True while either row still has an empty slot.
	/// </summary>
	public bool CanAssignMore()
	{

		return Leaders.Count < leaderCapacity || Troops.Count < heroCapacity;
	}

	/// <summary>
	/// Works as a toggle. A hero already in a list is removed and only that row is rebuilt.
	/// Otherwise it fills leaders first, then troops, then shows a full-squad flyup. The rebuild
	/// runs at once because the call comes from the selector, not from a row chiclet.
	/// </summary>
	public void AssignHero(string heroId, int ParentIndex, QuestHeroSelectItem item)
    {
         if (Leaders.Contains(heroId))
        {
            Leaders.Remove(heroId);
            refreshLabels();
            refreshLeaders();
            return;
        }
        else if (Troops.Contains(heroId))
        {
            Troops.Remove(heroId);
            refreshLabels();
            refreshTroops();
            return;
        }
        savePreferredHeroes = true;
        switch (State)
		{
            case STATE_NEED_GENERALS:
                Leaders.Add(heroId);
                refreshLabels();
                refreshLeaders();
                break;
			case STATE_NEED_TROOPS:
                Troops.Add(heroId);
                refreshLabels();
                refreshTroops();
                break;
			default:
                ServiceLocator.UIManager.ShowFlyupText(JB.Loc("defense_popup_squad_full_flyup"), FlyupTextBehavior.ERROR, "FlyupText");
				break;
		}
	}
    
    /// <summary>
    /// Returns every player hero without filtering, ordered by Util.HeroSort.
    /// </summary>
    public List<EntityPersistentData> GetHeroes()
	{
		List<EntityPersistentData> heroData = new List<EntityPersistentData>();
		
        foreach (KeyValuePair<string, EntityPersistentData> kvp in GameState.Player.Heroes)
		{
			GameObject placeable = ServiceLocator.EntityTemplates.getEntityTemplateByName(kvp.Value.EntityTemplateId, false);
            heroData.Add(kvp.Value);
		}

		heroData.Sort(Util.HeroSort);
		return heroData;
	}

    public void OnHeroChicletClicked(string heroId)
	{
		// An empty id means the chiclet holds no hero, so there is nothing to remove.
		if( heroId == string.Empty) return;
	      
		RemoveHero(heroId);
	}

	public override void Close()
	{
        // Copies are passed so later edits to Leaders and Troops do not change what was saved.
        if (savePreferredHeroes)
        {
            ServiceLocator.PvpManager.SetPreferredDefenseConfiguration(new List<string>(Leaders), new List<string>(Troops), true);
        }

        // Runs on every close, whether or not anything was saved.
        ServiceLocator.PvpManager.SyncDefense();

        if(ShouldShowBottomHUD){
            ServiceLocator.UIManager.TownHUD.ShowBottomHUD();
        }
        base.Close();
	}

    public override void Cleanup()
    {
        if (savePreferredHeroes)
        {
            // Scheduled on the shared coroutine engine rather than this popup, which is being
            // cleaned up.
            ServiceLocator.CoroutineEngine.SetTimeout(0.15f, () =>
            {
                ServiceLocator.UIManager.ShowFlyupText(JB.Loc("defense_popup_saved"), FlyupTextBehavior.DEFAULT, "FlyupText");
            });
        }

        base.Cleanup();
    }

    #endregion
	
	/*
		PROTECTED
		
		Internal functionality 
	*/
	#region Private Methods
	private void setHeroChiclet(int index, EntityPersistentData heroData, QuestHeroSelectItem selectedItem)
	{
		// Shows the chiclet at index for this hero and animates it from the selector item's
		// chiclet to the matching slot at 0.75 scale.
		HeroChiclet chiclet = (HeroChiclet)HeroChiclets[index];
		chiclet.gameObject.SetActive(true);
		chiclet.Init(heroData, true, false, true);
		chiclet.AddButtonCallback(this, "OnHeroChicletClicked");
		chiclet.MoveAndScale(selectedItem.HeroChiclet.gameObject, HeroChicletSlots[index].gameObject, new Vector3( 0.75f, 0.75f, 0.75f));
	}

	/// <summary>
	/// Finds the first chiclet whose hero has this EntityId; its position becomes the index cleared
	/// in selectedHeroes. If no chiclet matches, nothing changes.
	/// </summary>
	public void RemoveHero(string heroID)
	{
		HeroChiclet chiclet = null;
		int index = 0;
		foreach(HeroChiclet c in HeroChiclets)
		{
			if(c != null && c.heroData != null && c.heroData.EntityId == heroID)
			{
				chiclet = c;
				break;
			}
			index++;
		}

		if(chiclet == null) return;
        
		selectedHeroes[index] = null;
		// The chiclet is hidden, not destroyed, so its slot can be reused.
		chiclet.gameObject.SetActive(false);
        
		refreshLabels();

		for(int i = 0; i < heroCapacity; ++i)
		{
			if(selectedHeroes[i] == null)
			{
				index = i;
				break;
			}
		}
	}
    
    /// <summary>
    /// True as soon as one hero is available and in neither list; false when every hero is busy or
    /// already placed.
    /// </summary>
    public bool HasHeroAvailableToStaff
    {
        get
        {
            foreach (var heroKVP in GameState.Player.Heroes)
            {
                string heroId = heroKVP.Key;
                bool isBeingConfiguredAsLeader = Leaders.Contains(heroId);
                bool isBeingConfiguredAsTroop = Troops.Contains(heroId);
                bool isHeroAvailable = GameState.Player.IsHeroAvailable(heroId);

                if(!isBeingConfiguredAsLeader && !isBeingConfiguredAsTroop && isHeroAvailable){
                    return true;
                }
            }

            return false;
        }

    }

    /// <summary>
    /// Opens a RushPopup only while the quest still has time left, naming OnRushQuestConfirmed as
    /// the confirm callback; when time is up it tells the player to collect the hero instead.
    /// </summary>
    public void RushHeroQuest(string heroID)
    {
        RushHeroId = heroID;
        EntityPersistentData eData = ServiceLocator.HeroManager.GetHeroQuestData(RushHeroId);
        GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eData.EntityTemplateId);
        QuestComponent qComponent = entityTemplate.GetComponent<QuestComponent>();
        int timeRemaining = qComponent.GetTimeRemaining(eData);
        if (timeRemaining > 0)
        {
            ServiceLocator.Stats.Count("ui", "rush_prompt", "quest", eData.EntityTemplateId);

            RushPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup");
            popup.Setup(JB.Loc("rush_quest_title"), JB.Loc("rush_quest_body"), "OK", this, "OnRushQuestConfirmed", timeRemaining, qComponent.Requirements);
        }
        else
        {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("collect_hero_quest"), FlyupTextBehavior.DEFAULT, "FlyupText");
        }
    }

    /// <summary>
    /// On failure with missing resources, it computes the "Rush" consume deltas for the remaining
    /// time and opens the out-of-resource prompt, which can retry this same callback. A failure
    /// without missing resources shows nothing.
    /// </summary>
    public void OnRushQuestConfirmed()
    {
        EntityPersistentData eData = ServiceLocator.HeroManager.GetHeroQuestData(RushHeroId);
        bool missingResources;
        if (!ServiceLocator.QuestManager.RushQuest(eData.EntityId, false, false, null, out missingResources))
        {
            if (missingResources)
            {
                GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eData.EntityTemplateId);
                QuestComponent qComponent = entityTemplate.GetComponent<QuestComponent>();
                Dictionary<string, object> localVars = new Dictionary<string, object>();
                localVars.Add("timeRemaining", qComponent.GetTimeRemaining(eData));
                Dictionary<string, int> requirements = qComponent.Requirements.GetConsumeDeltas("Rush", localVars);

                ServiceLocator.UIManager.ShowOutOfResource(requirements, "quest_rush", eData.EntityTemplateId, this, "OnRushQuestConfirmed");
                ServiceLocator.Stats.Count("ui", "rush_fail", "quest", eData.EntityTemplateId);
            }
        }
        else
        {
            ServiceLocator.Stats.Count("ui", "rush_complete", "quest", eData.EntityTemplateId);
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("collect_hero_quest"), FlyupTextBehavior.DEFAULT, "FlyupText");
        }
    }

    /// <summary>
    /// Recruitment counterpart of RushHeroQuest, using the recruitment data and
    /// RecruitRequirements.
    /// </summary>
    public void RushHeroRecruit(string heroID)
    {
        RushHeroId = heroID;
        EntityPersistentData eData = ServiceLocator.HeroManager.GetHeroRecruitmentData(RushHeroId);
        GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eData.EntityTemplateId);
        RecruitmentComponent rComponent = entityTemplate.GetComponent<RecruitmentComponent>();
        int timeRemaining = rComponent.GetTimeRemaining(eData);
        if (timeRemaining > 0)
        {
            RushPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup");
            ServiceLocator.Stats.Count("ui", "rush_prompt", "portal", eData.EntityTemplateId);
            popup.Setup(JB.Loc("rush_recruitment_title"), JB.Loc("rush_recruitment_body"), "OK", this, "OnRushRecruitConfirmed", timeRemaining, rComponent.RecruitRequirements);
        }
        else
        {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("collect_hero_recruit"), FlyupTextBehavior.DEFAULT, "FlyupText");
        }
    }

    /// <summary>
    /// Unlike the quest path, every failed rush here leads to the out-of-resource prompt.
    /// </summary>
    public void OnRushRecruitConfirmed()
    {
        EntityPersistentData eData = ServiceLocator.HeroManager.GetHeroRecruitmentData(RushHeroId);
        if (!ServiceLocator.RecruitmentManager.RushRecruit(eData.EntityId))
        {
            ServiceLocator.Stats.Count("ui", "rush_fail", "portal", eData.EntityTemplateId);
            GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eData.EntityTemplateId);
            RecruitmentComponent rComponent = entityTemplate.GetComponent<RecruitmentComponent>();
            Dictionary<string, object> localVars = new Dictionary<string, object>();
            localVars.Add("timeRemaining", rComponent.GetTimeRemaining(eData));
            Dictionary<string, int> requirements = rComponent.RecruitRequirements.GetConsumeDeltas("Rush", localVars);

            ServiceLocator.UIManager.ShowOutOfResource(requirements, "portal_rush", eData.EntityTemplateId, this, "OnRushRecruitConfirmed");
        }
        else
        {
            ServiceLocator.Stats.Count("ui", "rush_complete", "portal", eData.EntityTemplateId);
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("collect_hero_recruit"), FlyupTextBehavior.DEFAULT, "FlyupText");
        }
    }
	#endregion

    /// <summary>
    /// Clears the saved preference with empty lists and syncs the defense. It then reloads both
    /// lists from GameState.Player and rebuilds. savePreferredHeroes is cleared so Close will not
    /// save these lists unless the player edits again.
    /// </summary>
    public void Optimize()
    {
        savePreferredHeroes = false;
        ServiceLocator.PvpManager.SetPreferredDefenseConfiguration(new List<string>(), new List<string>(), true);
        ServiceLocator.PvpManager.SyncDefense();
        
        Leaders = new List<string>(GameState.Player.DefenseLeaders);
        Troops = new List<string>(GameState.Player.DefenseTroops);

        refreshLabels();
        refreshLeaders();
        refreshTroops();
        
        ServiceLocator.UIManager.ShowFlyupText(JB.Loc("defense_popup_optimized"), FlyupTextBehavior.DEFAULT, "FlyupText");
    }

    #region IHeroSelectInterface Methods
    /// <summary>
    /// No template id is supplied to the selector.
    /// </summary>
    public string CurrentEntityTemplateId()
    {
        return null;
    }

    /// <summary>
    /// Gives the selector the same array RemoveHero clears, not a copy.
    /// </summary>
    public string[] CurrentSelectedHeroes()
    {
        return selectedHeroes;
    }

    public HeroSelectIconType GetHeroSelectIconType()
    {
        return HeroSelectIconType.Attribute;
    }

    public void OnHeroSelectClosed()
    {
    }
    #endregion
}
