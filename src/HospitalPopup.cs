/*
 * Runs the hospital screen: a row of up to six bed slots and a scrollable sidebar of injured
 * heroes who are not in a bed. Init builds the slots from the bed count, fills them from the
 * hospital's saved beds and then fills the sidebar. A hero moves into a bed when a sidebar item is
 * clicked (stored as the selection) and then a slot is clicked. patientIds, healSlotItems, Items
 * and the two hero counters are kept in step by hand in every method that moves heroes. Rush and
 * out-of-resource popups call back into this class by method name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
public class HospitalPopup : PopupBehavior
{
	
	public UIGrid ScrollPanel;
	public UILabel TitleLabel;
	public UILabel TotalHealLabel;
	public UILabel InjuredLabel;
	public UILabel HealingLabel;
    public UILabel RushCostLabel;
    public GameObject InjuredSidebarRoot;
    public GameObject HeaderRoot;
    public GameObject AllHealthyLabel;
	public GameObject[] HealSlots;
	public GameObject[] SlotHightlights;
	public UILabel[] ReadyLabels;
	public UISprite[] SlotLocks;
	public UILabel[] LockLabels;
	public GameObject RushAllContainer;
	public GameObject HealGem1;
	public GameObject HealGem2;

	/// <summary>
	/// Key into GameState.Map.Fixtures; methods use it to look up the hospital's saved bed data
	/// again rather than relying on the cached copy.
	/// </summary>
	protected string hospitalEntityId;
    /// <summary>
    /// One entry per slot, with null meaning the slot is empty; index matches HealSlots,
    /// ReadyLabels and patientIds.
    /// </summary>
    protected HospitalHealSlotItem[] healSlotItems;
	protected string selectedHeroEntityId;
	protected string rushHeroEntityId;
	protected HospitalSidebarItem selectedSidebarItem;
    protected List<HospitalSidebarItem> Items = new List<HospitalSidebarItem>();
	/// <summary>
	/// Hero id per unlocked bed, with string.Empty meaning the bed is free; it only has entries for
	/// beds below bedCount.
	/// </summary>
	protected List<string> patientIds;
	protected int bedCount;
    protected int injuredHeroCount = 0;
    protected int healingHeroCount = 0;
	private EntityPersistentData hospitalData;
	private GameObject hospitalET;
	
	public void Init(string hospitalEntityId)
	{
        this.hospitalEntityId = hospitalEntityId;
        TotalHealLabel.text = "0s";

		hospitalData = GameState.Map.Fixtures[hospitalEntityId];
		hospitalET = ServiceLocator.EntityTemplates.getEntityTemplateByName(hospitalData.EntityTemplateId, false);
		HospitalComponent hospCom = hospitalET.GetComponent<HospitalComponent>();
		
		//Setup slots
		bedCount = (int)(hospCom.TotalBeds);
		patientIds = new List<string>();
		for (int i = 0; i < 6; i++)
		{
			if (i < bedCount)
			{
				LockLabels[i].gameObject.SetActive(false);
				SlotLocks[i].gameObject.SetActive(false);
				SlotHightlights[i].gameObject.SetActive(true);
				patientIds.Add(string.Empty);
			}
			else
			{
				SlotHightlights[i].gameObject.SetActive(false);
				ReadyLabels[i].gameObject.SetActive(false);
				LockLabels[i].text = JB.Loc("hospital_slot"+(i+1)+"_unlock");
			}
		}


		// add heroes currently in beds (if any)
		healSlotItems = new HospitalHealSlotItem[6] { null, null, null, null, null, null};
		// PlaceHeroIntoSlot increments healingHeroCount, so each saved bed fills the next slot in
		// the order the dictionary is enumerated. Once bedCount heroes are placed, the remaining
		// entries are skipped.
		foreach(KeyValuePair<string, int> kvp in hospitalData.Hospital.HospitalBeds)
		{
			if (!String.IsNullOrEmpty(kvp.Key) && healingHeroCount < bedCount)
			{
				patientIds[healingHeroCount] = kvp.Key;
				PlaceHeroIntoSlot(healingHeroCount, kvp.Key);
			}
		}
		// The sidebar must be built after the beds are filled, because it skips any hero already
		// in patientIds.
		SetupScrollView();
		updateCountLabels();
		// Called directly so the rush-all container and cost are correct before the first frame.
		Update();
        ServiceLocator.UIManager.OnPopupReady(this);

	}
		
	
	/// <summary>
	/// Sort order for the sidebar grid. Heroes with higher InjuryPriority come first. Ties go to
	/// the earlier InjuryTime, then to the longer InjuryDuration, then to the name label compared
	/// with string.Compare.
	/// </summary>
	public static int ScrollViewComparison(Transform t1, Transform t2)
	{ 
		HospitalSidebarItem hospitalSidebarItem1 = t1.gameObject.GetComponent<HospitalSidebarItem>();
		HospitalSidebarItem hospitalSidebarItem2 = t2.gameObject.GetComponent<HospitalSidebarItem>();
        EntityPersistentData hero1 = GameState.Player.Heroes[hospitalSidebarItem1.HeroEntityId];
        EntityPersistentData hero2 = GameState.Player.Heroes[hospitalSidebarItem2.HeroEntityId];

        if (hero1.Stats.InjuryPriority > hero2.Stats.InjuryPriority)
		{
			return -1;
		}
        else if (hero1.Stats.InjuryPriority < hero2.Stats.InjuryPriority)
        {
            return 1;
        }
        else
        {
            // if priority is equal, order by injury time
            if (hero1.Stats.InjuryTime < hero2.Stats.InjuryTime)
            {
                return -1;
            }
            else if (hero1.Stats.InjuryTime > hero2.Stats.InjuryTime)
            {
                return 1;
            }
            else
            {
                // if time is equal, order by duration remaining
                if (hero1.Stats.InjuryDuration > hero2.Stats.InjuryDuration)
                {
                    return -1;
                }
                else if (hero1.Stats.InjuryDuration < hero2.Stats.InjuryDuration)
                {
                    return 1;
                }
                else
                {
                    return string.Compare(hero1.GetNameLabel(), hero2.GetNameLabel());
                }
            }
        }
	}
	
	/// <summary>
	/// Unity calls this every frame, so the rush-all cost and counts are refreshed continuously
	/// while any rush-all time remains. With zero time left, the container is only hidden and the
	/// labels are not touched.
	/// </summary>
	public void Update()
	{
		double rushAllTime = ServiceLocator.HospitalManager.GetRushAllTime();
		
		if (rushAllTime <= 0)
		{
			RushAllContainer.SetActive(false);
		}
		else
		{
			RushAllContainer.SetActive(true);
			updateCountLabels();
			RushCostLabel.text = GetRushAllCost().ToString("N0");
		}
	}
	
    protected void SetupScrollView()
    {
		// Assigning the comparer before items are added means each Reposition call orders the grid
		// with ScrollViewComparison.
		ScrollPanel.onCustomSort = ScrollViewComparison;

		foreach (KeyValuePair<string, EntityPersistentData> kvp in GameState.Player.Heroes)
		{
			string heroId = kvp.Key;
			// Heroes with no injury time left, and heroes already in a bed, get no sidebar item.
			if (GameState.Player.Heroes[heroId].Stats.InjuryDuration <= 0 || patientIds.Contains(heroId) )
				continue;

	        injuredHeroCount++;	        
			GameObject o = ServiceLocator.ResourceCache.FetchPrefabFromDisk("InjuredSidebarItem");
			
			// Linking each item to the parent scroll view lets a drag that starts on the item
			// scroll the list.
			o.GetComponent<UIDragScrollView>().scrollView = ScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
			o.GetComponent<HospitalSidebarItem>().Init(heroId, false, this);
			ScrollPanel.gameObject.AddChild(o);
			o.transform.localScale = Vector3.one;
			Items.Add(o.GetComponent<HospitalSidebarItem>());
		}
		
		UpdateSidebarVisual();
		ScrollPanel.Reposition();
	}

    /// <summary>
    /// Only records the selection; OnSlotClick reads it to decide which hero to admit.
    /// </summary>
    public void OnSidebarItemClicked(string heroEntityId, HospitalSidebarItem sidebarItem)
	{
		selectedHeroEntityId = heroEntityId;
		selectedSidebarItem = sidebarItem;
	}
		
	protected void updateCountLabels()
	{
		InjuredLabel.text = injuredHeroCount.ToString();
		HealingLabel.text = healingHeroCount.ToString();
		// The third label shows the healthy heroes: all heroes minus injured minus healing. For
		// example, 10 heroes with 3 injured and 2 healing shows 5.
		TotalHealLabel.text = (GameState.Player.Heroes.Count - injuredHeroCount - healingHeroCount).ToString();
        HeaderRoot.SetActive((injuredHeroCount > 0 || healingHeroCount > 0));
        AllHealthyLabel.SetActive((injuredHeroCount == 0 && healingHeroCount == 0));
	}
	
	/// <summary>
	/// Empties the slot that holds the discharged hero. It then refills that slot with the first
	/// saved bed whose hero has no slot yet, taking that hero out of the sidebar.
	/// </summary>
	public void OnForceDischargeHero(string heroEntityId)
	{
        for (int i = 0; i < healSlotItems.Length; i++)
        {
            if (healSlotItems[i] != null && healSlotItems[i].HeroEntityId == heroEntityId)
            {
                // DestroyImmediate removes the object at once, so the slot is really empty before
                // the refill below.
                DestroyImmediate(healSlotItems[i].gameObject);
                int recoveringHeroIndex = patientIds.IndexOf(heroEntityId);
                patientIds[recoveringHeroIndex] = string.Empty;
                healingHeroCount--;
                healSlotItems[i] = null;

                EntityPersistentData hospitalData = GameState.Map.Fixtures[hospitalEntityId];
                foreach (KeyValuePair<string, int> kvp in hospitalData.Hospital.HospitalBeds)
                {
                    if (!patientIds.Contains(kvp.Key))
                    {
                        HospitalSidebarItem sidebarItem = null;
                        foreach (HospitalSidebarItem item in Items)
                        {
                            if (item.HeroEntityId == kvp.Key)
                            {
                                sidebarItem = item;
                                break;
                            }
                        }
                        Items.Remove(sidebarItem);
                        DestroyImmediate(sidebarItem.gameObject);
                        ScrollPanel.Reposition();
                        injuredHeroCount--;
                        PlaceHeroIntoSlot(i, kvp.Key);
                        // Only one waiting hero is moved into the freed slot.
                        break;
                    }
                }
                break;
            }
        }
        updateCountLabels();
        // HealGem1 covers slots 0 to 3 and HealGem2 covers slots 2 to 5, matching the ranges in
        // PlaceHeroIntoSlot. Each gem is hidden only when all of its slots are empty.
        if (healSlotItems[0] == null && healSlotItems[1] == null && healSlotItems[2] == null && healSlotItems[3] == null)
        {
            HealGem1.SetActive(false);
        }
        if (healSlotItems[2] == null && healSlotItems[3] == null && healSlotItems[4] == null && healSlotItems[5] == null)
        {
            HealGem2.SetActive(false);
        }
        UpdateSidebarVisual();
	}
	
	
	/// <summary>
	/// Adds up a separate gem cost for each sidebar hero and each bed hero, using each one's
	/// remaining seconds, rather than pricing the total time in one call.
	/// </summary>
	public int GetRushAllCost()
	{
		int cost = 0;
		foreach (HospitalSidebarItem item in Items)
		{
			if (item == null) continue;
			cost += ServiceLocator.PremiumCurrencyManager.GetGemCostForResource("e_resource_time_seconds", (int)item.TimeLeft, false);
		}
		
		foreach (HospitalHealSlotItem item in healSlotItems)
		{
			if (item == null) continue;
			cost += ServiceLocator.PremiumCurrencyManager.GetGemCostForResource("e_resource_time_seconds", (int)item.TimeLeft, false);
		}
		
		return cost;
	}
	
	
	public void OnRushAllHeroes()
	{
		
		// When the player cannot afford it, the out-of-resource dialog gets the gem price of the
		// full rush-all time. It also gets this object and the string "OnRushAllHeroes" as its
		// callback, so renaming this method breaks that link.
		if (!ServiceLocator.HospitalManager.CanRushAllPatients())
		{
			double gemTime = ServiceLocator.HospitalManager.GetRushAllTime();
			Dictionary<string, int> costsDict = new Dictionary<string, int>();
			costsDict["e_resource_premium"] = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource("e_resource_time_seconds", (int)gemTime, false);
			ServiceLocator.UIManager.ShowOutOfResource(costsDict, "hospital", "rush_all", this, "OnRushAllHeroes", null, false);
		}
		else
		{
			RushPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup", true, false);
			int timeToRush = (int)ServiceLocator.HospitalManager.GetRushAllTime();
			int gemCost = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource("e_resource_time_seconds", timeToRush, false);					
			// The popup calls ConfirmRushAllHeroes by name when the player confirms.
			popup.Setup(JB.Loc("hospital_heal_all_title"), JB.Loc("hospital_heal_all_body"), "OKAY", this, "ConfirmRushAllHeroes", timeToRush, null, gemCost, false, string.Empty, string.Empty);
		}

	}	
	
	/// <summary>
	/// Runs after the manager has rushed every patient. It then clears all slot and sidebar
	/// objects, zeroes both counters and hides both gems to match.
	/// </summary>
	public void ConfirmRushAllHeroes()
	{
		
		ServiceLocator.HospitalManager.RushAllPatients();
		
		for (int i = 0; i < healSlotItems.Length; i++)
		{
			if (healSlotItems[i] != null)
			{
				DestroyImmediate(healSlotItems[i].gameObject);
				healSlotItems[i] = null;
			}
			
			foreach (HospitalSidebarItem item in Items)
			{
				DestroyImmediate(item.gameObject);
			}
			Items = new List<HospitalSidebarItem>();
			
		}
		
		healingHeroCount = 0;
		injuredHeroCount = 0;
		updateCountLabels();
		HealGem1.SetActive(false);
		HealGem2.SetActive(false);
	}
	
	
	/// <summary>
	/// Stores the hero in rushHeroEntityId so the RushHealHero callback knows whom to rush. The
	/// time shown is the bed time remaining if this hospital holds the hero, otherwise the hero's
	/// full injury duration.
	/// </summary>
	public void OnRushHero(string heroId)
	{
		rushHeroEntityId = heroId;
		EntityPersistentData hospitalData = GameState.Map.Fixtures[hospitalEntityId];
		GameObject hospitalET = ServiceLocator.EntityTemplates.getEntityTemplateByName(hospitalData.EntityTemplateId, false);
		HospitalComponent hospitalComponent = hospitalET.GetComponent<HospitalComponent>();
		EntityPersistentData selectedHeroData = GameState.Player.Heroes[rushHeroEntityId];
		
		RushPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup", true, false);
		string body = JB.Loc("heal_confirm_body");
		int time = hospitalComponent.HasHero(hospitalData, rushHeroEntityId) ? hospitalComponent.GetTimeRemaining(hospitalData, selectedHeroData) : (int) selectedHeroData.Stats.InjuryDuration;
		int gemCost = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource("e_resource_time_seconds", time, false);					
		popup.Setup(JB.Loc("heal_confirm_title"), body, "OKAY", this, "RushHealHero", time, null, gemCost, false, string.Empty, string.Empty);
	}
	
	
	public void RushHealHero()
	{		
		EntityPersistentData hospitalData = GameState.Map.Fixtures[hospitalEntityId];
		GameObject hospitalET = ServiceLocator.EntityTemplates.getEntityTemplateByName(hospitalData.EntityTemplateId, false);
		HospitalComponent hospitalComponent = hospitalET.GetComponent<HospitalComponent>();
		// Bed heroes and sidebar heroes use different RushPatient overloads, so the bed check is
		// made again when the callback runs.
		bool hasHero = hospitalComponent.HasHero(hospitalData, rushHeroEntityId);
		bool success = hasHero ? ServiceLocator.HospitalManager.RushPatient(rushHeroEntityId, hospitalEntityId) : ServiceLocator.HospitalManager.RushPatient(rushHeroEntityId);

        if (!success)
        {
            int timeToRush = 0;
            EntityPersistentData selectedHeroData = GameState.Player.Heroes[rushHeroEntityId];
            if (hasHero)
            {
                timeToRush = hospitalComponent.GetTimeRemaining(hospitalData, selectedHeroData);
            }
            else
            {
                timeToRush = (int)selectedHeroData.Stats.InjuryDuration;
            }
            Dictionary<string, int> costsDict = new Dictionary<string, int>();
            costsDict["e_resource_premium"] = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource("e_resource_time_seconds", timeToRush, false);
            // Passing "RushHealHero" lets the out-of-resource flow call this method again by name.
            ServiceLocator.UIManager.ShowOutOfResource(costsDict, "hospital", rushHeroEntityId, this, "RushHealHero", null, false);
        }
        else
        {
            // Only a sidebar hero has an item to remove here; bed slots are not changed by this
            // method.
            if (!hasHero)
            {

                foreach (HospitalSidebarItem item in Items)
                {
                    if (item.HeroEntityId == rushHeroEntityId)
                    {
                        Items.Remove(item);
                        DestroyImmediate(item.gameObject);
                        ScrollPanel.Reposition();
                        injuredHeroCount--;
                        updateCountLabels();
                        UpdateSidebarVisual();
                        // The break is required: the list was just modified, and continuing the
                        // foreach would throw InvalidOperationException.
                        break;
                    }
                }

            }
        }
	}
	
	/// <summary>
	/// Shows the sidebar only when it has items. It then restarts the popup's slide-in tween from
	/// below the screen up to the screen height minus half the background collider's height.
	/// </summary>
	public void UpdateSidebarVisual()
	{
		if (Items.Count > 0)
		{
			InjuredSidebarRoot.SetActive(true);
		}
		else
		{
			InjuredSidebarRoot.SetActive(false);
		}

        BoxCollider background = this.gameObject.GetComponent<BoxCollider>();
        this.gameObject.GetComponent<TweenPosition>().duration = 0.25f;
        this.gameObject.GetComponent<TweenPosition>().originIsCenterScreen = false;
		if (Items.Count > 0)
		{
            // While the sidebar is shown, the popup's x position is shifted 120 units right of
            // centre to make room for it.
            this.gameObject.GetComponent<TweenPosition>().from = new Vector3(ServiceLocator.UIManager.ActiveWidth / 2 + 120, ServiceLocator.UIManager.ActiveHeight * -0.5f, 0);
            this.gameObject.GetComponent<TweenPosition>().to = new Vector3(ServiceLocator.UIManager.ActiveWidth / 2 + 120, ServiceLocator.UIManager.ActiveHeight - background.extents.y, 0);
			this.gameObject.GetComponent<TweenPosition>().enabled = true;
		}
		else
		{
			this.gameObject.GetComponent<TweenPosition>().from = new Vector3(ServiceLocator.UIManager.ActiveWidth / 2, ServiceLocator.UIManager.ActiveHeight * -0.5f, 0);
            this.gameObject.GetComponent<TweenPosition>().to = new Vector3(ServiceLocator.UIManager.ActiveWidth / 2, ServiceLocator.UIManager.ActiveHeight - background.extents.y, 0);
			this.gameObject.GetComponent<TweenPosition>().enabled = true;
		}
	}
	
	/// <summary>
	/// The six slot buttons each forward a zero-based index, from 0 for slot 1 up to 5 for slot 6.
	/// </summary>
	public void OnSlot1Click()
	{
		OnSlotClick(0);
	}
	
	public void OnSlot2Click()
	{
		OnSlotClick(1);
	}
	
	public void OnSlot3Click()
	{
		OnSlotClick(2);
	}
	
	public void OnSlot4Click()
	{
		OnSlotClick(3);
	}
	
	public void OnSlot5Click()
	{
		OnSlotClick(4);
	}
	
	public void OnSlot6Click()
	{
		OnSlotClick(5);
	}
	
	public void OnSlotClick(int index)
	{
        // A click does nothing unless a hero is selected and the slot is an unlocked bed.
        if (!string.IsNullOrEmpty(selectedHeroEntityId) && index < bedCount)
        {
            EntityPersistentData hospitalData = GameState.Map.Fixtures[hospitalEntityId];
            // A selected hero who is already in a bed is not admitted again, but the tween still
            // restarts below.
            if (!hospitalData.Hospital.HospitalBeds.ContainsKey(selectedHeroEntityId))
            {
                if (healSlotItems[index] != null)
                {
                    // An occupied slot is emptied first: its hero is discharged and gets a new
                    // sidebar item, so that hero counts as injured again.
                    ServiceLocator.HospitalManager.DischargePatient(healSlotItems[index].HeroEntityId, hospitalEntityId);
                    GameObject o = ServiceLocator.ResourceCache.FetchPrefabFromDisk("InjuredSidebarItem");

                    o.GetComponent<UIDragScrollView>().scrollView = ScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
                    // patientIds[index] still holds the old occupant here; PlaceHeroIntoSlot
                    // overwrites it only afterwards, so this order matters.
                    o.GetComponent<HospitalSidebarItem>().Init(patientIds[index], false, this);
                    ScrollPanel.gameObject.AddChild(o);
                    o.transform.localScale = Vector3.one;
                    Items.Add(o.GetComponent<HospitalSidebarItem>());
                    Destroy(healSlotItems[index].gameObject);
                    injuredHeroCount++;
                    healingHeroCount--;
                }

                ServiceLocator.HospitalManager.AdmitPatient(selectedHeroEntityId, hospitalEntityId);
                PlaceHeroIntoSlot(index, selectedHeroEntityId);
                selectedHeroEntityId = null;
                Items.Remove(selectedSidebarItem);
                // PlaceHeroIntoSlot already added one to healingHeroCount, so only the injured
                // count is lowered here.
                injuredHeroCount--;
                DestroyImmediate(selectedSidebarItem.gameObject);
                selectedSidebarItem = null;
                ScrollPanel.Reposition();
                updateCountLabels();
            }
            UpdateSidebarVisual();
        }
	}
	
	/// <summary>
	/// Creates the healing item in the slot, records the hero in patientIds and healSlotItems, and
	/// adds one to healingHeroCount. Callers count on that increment. Slots 0 to 3 turn on HealGem1
	/// and slots 2 to 5 turn on HealGem2, so slot 2 or 3 turns on both.
	/// </summary>
	protected void PlaceHeroIntoSlot(int index, string heroId)
	{
		GameObject healObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HealingHeroItemLeft");		
		if (index < 4)
		{
			HealGem1.SetActive(true);
		}
		
		if (index > 1)
		{
			HealGem2.SetActive(true);
		}
		
		patientIds[index] = heroId;
				
		HospitalHealSlotItem healSlotItem = healObject.GetComponent<HospitalHealSlotItem>();
		healSlotItem.Init(heroId, hospitalEntityId, this);
		healSlotItems[index] = healSlotItem;
		ReadyLabels[index].gameObject.SetActive(false);
		HealSlots[index].AddChild(healObject);
		healObject.transform.localPosition = Vector3.zero;
		healObject.transform.localScale = Vector3.one;
		healingHeroCount++;
	}
}
