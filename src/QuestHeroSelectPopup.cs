/*
 * Builds and runs a scrolling list of heroes that the player picks from for a parent screen such
 * as a quest slot or a guild hero rental. Setup or SetupGuild fills the grid with one row per
 * hero, grouped as available, selected, unavailable and then injured or ineligible, and hands each
 * row this popup so it can call back. A picked hero goes to the parent through NotifyParent with
 * the slot index it was opened for. The rush methods keep the hero id in RushHeroId so that their
 * argument-less confirm callbacks, named by string to RushPopup or ShowOutOfResource, can finish
 * the rush later.
 */
using System.Collections.Generic;
using System.Linq;
 using UnityEngine;

public class QuestHeroSelectPopup : PopupBehavior
{
	public UIGrid ScrollPanel;
	public IHeroSelectInterface Parent;
	public List<QuestHeroSelectItem> heroEntries;
	/// <summary>
	/// Read by GetHeroes and SetupGuildScrollView while the rows are built, so it must be set
	/// before Setup or SetupGuild to take effect.
	/// </summary>
	public bool ReverseSort { get; set; }		
	
	/// <summary>
	/// Holds a requirement only when its Type is "HeroRequirement"; while null, every hero passes
	/// the eligibility check and no level-up buttons are shown.
	/// </summary>
	protected Requirement Filter;
	/// <summary>
	/// Slot index passed back to the parent in AssignHero so it knows which slot the chosen hero
	/// fills.
	/// </summary>
	protected int ParentIndex;	
	protected bool IsSubPopup;
	/// <summary>
	/// Hero being rushed, shared between a Rush method and its later confirm callback, which reads
	/// it again to look up fresh data.
	/// </summary>
	protected string RushHeroId;
	
	
	/// <summary>
	/// A filter of any other Type leaves Filter as it was, so Refresh keeps the earlier filter. The
	/// UI manager and slide sound are only triggered for a top-level popup, not for a sub-popup
	/// hosted by another screen.
	/// </summary>
	public void Setup(IHeroSelectInterface parent, int index, Requirement filter, bool subPopup = false)
	{		
		UseStandardAnimations = false;
		AdjustUnderlay = false;
		RefocusOnBuilding = false;
		
		Parent = parent;
		ParentIndex = index;
		IsSubPopup = subPopup;
		
		if (filter != null && filter.Type == "HeroRequirement")
		{
			Filter = filter;
		}
		
		heroEntries = new List<QuestHeroSelectItem>();
		
		SetupScrollView();
		
		if (!IsSubPopup)
		{
			ServiceLocator.UIManager.OnPopupReady(this);
			ServiceLocator.SoundManager.SlideOut();
		}
	}
	
	public void SetupGuild(IHeroSelectInterface parent, int index, bool subPopup = false)
	{
		UseStandardAnimations = false;
		AdjustUnderlay = false;
		RefocusOnBuilding = false;
		Parent = parent;
		ParentIndex = index;
		IsSubPopup = subPopup;
		heroEntries = new List<QuestHeroSelectItem>();
		SetupGuildScrollView();
		if (!IsSubPopup)
		{
			ServiceLocator.UIManager.OnPopupReady(this);
			ServiceLocator.SoundManager.SlideOut();
		}
	}

    /// <summary>
    /// Only eligible rows are in heroEntries, so only their banners refresh; the parent is synced
    /// only while this popup is the current one.
    /// </summary>
    public override void OnSync()
    {
        foreach (QuestHeroSelectItem entry in heroEntries)
        {
            entry.RefreshBanner();
        }

        if (ServiceLocator.UIManager.CurrentPopup == this)
        {
            (Parent as PopupBehavior).OnSync();
        }
    }

    /// <summary>
    /// Each row is destroyed immediately, not at frame end, so the rows built by the Setup call
    /// below do not sit beside the old ones. Refresh always rebuilds through Setup with the stored
    /// filter.
    /// </summary>
    public void Refresh()
	{
		foreach (Transform transform in ScrollPanel.GetChildList())
		{
			ScrollPanel.RemoveChild(transform);
			Object.DestroyImmediate(transform.gameObject);
		}
		
		Setup(Parent, ParentIndex, Filter, IsSubPopup);
	}
	
	public void NotifyParent(string heroID, QuestHeroSelectItem selectedItem)
	{
		Parent.AssignHero(heroID, ParentIndex, selectedItem);
	}

	/// <summary>
	/// Reads the quest's remaining time from its template's QuestComponent. With time left it opens
	/// a rush prompt that calls OnRushQuestConfirmed. With none left the quest is done, so only a
	/// text prompting collection is shown.
	/// </summary>
	public void RushHeroQuest(string heroID)
	{
		RushHeroId = heroID;

		EntityPersistentData questData = ServiceLocator.HeroManager.GetHeroQuestData(RushHeroId);
		GameObject prefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(questData.EntityTemplateId);
		QuestComponent component = prefab.GetComponent<QuestComponent>();
		int timeRemaining = component.GetTimeRemaining(questData);
		
		if (timeRemaining > 0)
		{
            ServiceLocator.Stats.Count("ui", "rush_prompt", "quest", questData.EntityTemplateId);
            RushPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup", true, false);
            popup.Setup(
                JB.Loc("rush_quest_title"),
                JB.Loc("rush_quest_body"),
                "OK", this, "OnRushQuestConfirmed",
                timeRemaining,
                component.Requirements
            );
        }
		else
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("collect_hero_quest"), FlyupTextBehavior.DEFAULT, "FlyupText");
        }
	}
	
	/// <summary>
	/// If the rush fails for lack of resources, the shortfall is computed from the rush
	/// requirements with the current remaining time. The out-of-resource popup gets this method as
	/// its retry callback. A failure without a resource shortage shows nothing.
	/// </summary>
	public void OnRushQuestConfirmed()
	{
		EntityPersistentData questData = ServiceLocator.HeroManager.GetHeroQuestData(RushHeroId);
		bool outOfResource = false;
		if (!ServiceLocator.QuestManager.RushQuest(questData.EntityId, false, false, null, out outOfResource))
		{
			if (outOfResource)
			{
				GameObject prefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(questData.EntityTemplateId);
				QuestComponent component = prefab.GetComponent<QuestComponent>();
				Dictionary<string, object> extras = new Dictionary<string, object>();
				extras["timeRemaining"] = component.GetTimeRemaining(questData);
				Dictionary<string, int> deficits = component.Requirements.GetConsumeDeltas("Rush", extras);
				ServiceLocator.UIManager.ShowOutOfResource(deficits, "quest_rush", questData.EntityTemplateId, this, "OnRushQuestConfirmed");
				ServiceLocator.Stats.Count("ui", "rush_fail", "quest", questData.EntityTemplateId);
            }
		}
		else
		{
			ServiceLocator.Stats.Count("ui", "rush_complete", "quest", questData.EntityTemplateId);
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("collect_hero_quest"), FlyupTextBehavior.DEFAULT, "FlyupText");
        }
	}

	public void RushHeroRecruit(string heroID)
	{
		RushHeroId = heroID;

        EntityPersistentData portalData = ServiceLocator.HeroManager.GetHeroRecruitmentData(RushHeroId);
        GameObject prefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(portalData.EntityTemplateId);
		RecruitmentComponent component = prefab.GetComponent<RecruitmentComponent>();
		int recruitmentTimeRemain = component.GetTimeRemaining(portalData);
		
		if (recruitmentTimeRemain > 0)
		{
            RushPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup", true, false);
            ServiceLocator.Stats.Count("ui", "rush_prompt", "portal", portalData.EntityTemplateId);
            popup.Setup(
                JB.Loc("rush_recruitment_title"),
                JB.Loc("rush_recruitment_body"),
                "OK", this, "OnRushRecruitConfirmed",
                recruitmentTimeRemain,
                component.RecruitRequirements
            );
        }
		else
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("collect_hero_recruit"), FlyupTextBehavior.DEFAULT, "FlyupText");
        }
    }
	
	/// <summary>
	/// Unlike the quest rush, any false result from RushRecruit is treated as a resource shortage
	/// and shows the out-of-resource popup, which retries through this method.
	/// </summary>
	public void OnRushRecruitConfirmed()
	{
		EntityPersistentData portalData = ServiceLocator.HeroManager.GetHeroRecruitmentData(RushHeroId);
		
		if (!ServiceLocator.RecruitmentManager.RushRecruit(portalData.EntityId))
		{
            ServiceLocator.Stats.Count("ui", "rush_fail", "portal", portalData.EntityTemplateId);
            GameObject prefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(portalData.EntityTemplateId);
			RecruitmentComponent component = prefab.GetComponent<RecruitmentComponent>();
			Dictionary<string, object> extras = new Dictionary<string, object>();
			extras["timeRemaining"] = component.GetTimeRemaining(portalData);
			Dictionary<string, int> deficits = component.RecruitRequirements.GetConsumeDeltas("Rush", extras);
			ServiceLocator.UIManager.ShowOutOfResource(deficits, "portal_rush", portalData.EntityTemplateId, this, "OnRushRecruitConfirmed");
		}
		else
        {
            ServiceLocator.Stats.Count("ui", "rush_complete", "portal", portalData.EntityTemplateId);
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("collect_hero_recruit"), FlyupTextBehavior.DEFAULT, "FlyupText");
        }
	}
	
	/// <summary>
	/// When the hero has no hospital of its own, the first fixture with a Hospital is borrowed only
	/// for its HospitalComponent rules, and the wait is taken from the hero's InjuryDuration stat.
	/// With no hospital anywhere, an error text is shown and nothing else happens. A hero whose
	/// wait is already zero is handed straight to the parent.
	/// </summary>
	public void RushHeroHeal(string heroID)
	{
		RushHeroId = heroID;

        EntityPersistentData hospitalData = ServiceLocator.HeroManager.GetHeroHospitalData(RushHeroId);
		bool hospitalExists = hospitalData != null;
		if (!hospitalExists)
		{
			foreach(EntityPersistentData fixtureData in GameState.Map.Fixtures.Values)
			{
				if (fixtureData.Hospital != null)
				{
					hospitalData = fixtureData;
					break;
				}
			}
		}
		
		if (hospitalData == null)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_need_hospital"), FlyupTextBehavior.DEFAULT, "FlyupText");
			return;
		}

		GameObject prefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(hospitalData.EntityTemplateId);
		HospitalComponent component = prefab.GetComponent<HospitalComponent>();
		
		EntityPersistentData heroData = GameState.Player.Heroes[RushHeroId];
		
		int injuryTimeRemain = hospitalExists ? component.GetTimeRemaining(hospitalData, heroData) : (int)heroData.Stats.InjuryDuration;
		if (injuryTimeRemain > 0)
		{
            RushPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup", true, false);
            popup.Setup(
                JB.Loc("rush_heal_title"),
                JB.Loc("rush_heal_body"),
                "OK", this, "OnRushHealConfirmed",
                injuryTimeRemain,
                component.HealRequirements
            );
		}
		else
		{
			NotifyParent(heroID, GetHeroSelectItem(heroID));
		}
	}
	
	/// <summary>
	/// RushPatient is called with the hospital id when the hero has one and without it otherwise,
	/// matching the two cases in RushHeroHeal.
	/// </summary>
	public void OnRushHealConfirmed()
	{
		EntityPersistentData hospitalData = ServiceLocator.HeroManager.GetHeroHospitalData(RushHeroId);

		bool outOfResources = (hospitalData != null) ? 
			!ServiceLocator.HospitalManager.RushPatient(RushHeroId, hospitalData.EntityId) : 
			!ServiceLocator.HospitalManager.RushPatient(RushHeroId);
		if (outOfResources)
		{
			int injuryTimeRemain = 0;
			EntityPersistentData heroData = GameState.Player.Heroes[RushHeroId];
			if (hospitalData != null)
			{
				GameObject prefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(hospitalData.EntityTemplateId);
				HospitalComponent component = prefab.GetComponent<HospitalComponent>();
				injuryTimeRemain = component.GetTimeRemaining(hospitalData, heroData);
			}
			else
			{
				injuryTimeRemain = (int)heroData.Stats.InjuryDuration;
			}
			
			// The shortfall is priced in premium currency for the remaining seconds; for example a
			// 600-second wait asks the currency manager for the gem cost of 600 time seconds.
			Dictionary<string, int> deficits = new Dictionary<string, int>();
			deficits["e_resource_premium"] = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource("e_resource_time_seconds", injuryTimeRemain);
			ServiceLocator.UIManager.ShowOutOfResource(deficits, "rush_heal", "rush_heal", this, "OnRushHealConfirmed");
		}
		else
		{
			// On success the heal effect plays first, and the banner is cleared and the parent
			// told only after the 0.2-second delay, so the effect shows before the selection
			// changes.
			QuestHeroSelectItem selectedItem = GetHeroSelectItem(RushHeroId);
			selectedItem.HealEffect.Play();
			
			this.SetTimeout(0.2f, delegate() {
				selectedItem.HeroChiclet.SetBanner(null, false, false);
				NotifyParent(RushHeroId, selectedItem);
			});
		}
	}

	public void ToggleHeroSelect(string heroID)
	{		
		GetHeroSelectItem(heroID).ToggleSelected();
	}
	
	/// <summary>
	/// Linear search over heroEntries; returns null for heroes shown as ineligible, because those
	/// rows are never added to the list.
	/// </summary>
	public QuestHeroSelectItem GetHeroSelectItem(string heroID)
	{
		foreach (QuestHeroSelectItem entry in heroEntries)
		{
			if (entry.heroEntityId == heroID)
			{
				return entry;
			}
		}
		
		return null;
	}
	
	public List<QuestHeroSelectItem> GetHeroSelectItems()
	{
		return heroEntries;
	}

	/// <summary>
	/// Gathers every hero the player owns and sorts them with Util.HeroSort, or its reverse when
	/// ReverseSort is set. SetupScrollView keeps this order inside each group.
	/// </summary>
	public List<EntityPersistentData> GetHeroes()
	{
		List<EntityPersistentData> heroes = new List<EntityPersistentData>();
		
		foreach(KeyValuePair<string, EntityPersistentData> hero in GameState.Player.Heroes)
		{
			GameObject prefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.Value.EntityTemplateId);

			heroes.Add(hero.Value);
		}

		if (ReverseSort)
			heroes.Sort(Util.HeroSortReverse);
		else
			heroes.Sort(Util.HeroSort);
		
		return heroes;
	}

	/// <summary>
	/// Each hero lands in exactly one group, checked in this order: ineligible, injured,
	/// unavailable, selected, otherwise available. For example an injured hero that fails the
	/// filter is listed as ineligible, not injured.
	/// </summary>
	protected void SetupScrollView()
	{
		List<string> availableList = new List<string>();
		List<string> unavailableList = new List<string>();
		List<string> injuredList = new List<string>();
		List<string> ineligibleList = new List<string>();
		List<string> selectedList = new List<string>();

		List<EntityPersistentData> entities = GetHeroes();

		foreach(EntityPersistentData entityData in entities)
		{
			string heroID = entityData.EntityId;

			bool eligible = true;
			if(Filter != null)
			{
				Dictionary<string, object> extras = new Dictionary<string, object>();
				extras["HeroID"] = heroID;
				
				eligible = HeroRequirement.CheckStringValue(Filter, extras);
			}

			// When the parent is the guild rent interior, the hero last donated is shown as
			// ineligible as well.
			if (Parent is GuildRentAHeroInterior && heroID == GameState.Player.LastDonatedHero)
			{
				eligible = false;
			}

			if(!eligible)
			{
				ineligibleList.Add(heroID);
				continue;
			}
			
			if (GameState.Player.IsHeroInjured(heroID))
			{
                injuredList.Add(heroID);
                continue;
			}

			bool available = GameState.Player.IsHeroAvailable(heroID);
			if(!available)
			{
				unavailableList.Add(heroID);
				continue;
			}

			bool selected = Parent.CurrentSelectedHeroes().Contains(heroID);
			if(selected)
			{
				selectedList.Add(heroID);
				continue;
			}

			availableList.Add(heroID);
		}

		// Groups are joined in display order, and the position in this list becomes each row's
		// Index, which ScrollViewComparison uses to lay out the grid.
		List<string> sortedList = (
			availableList.Concat(selectedList).Concat(unavailableList).
			Concat(injuredList).Concat(ineligibleList).ToList());

		int index = 0;
		foreach (string heroID in sortedList)
		{
			// A row is eligible when it is not in the ineligible group; isSelected comes from the
			// parent's selection, and the last flag marks rows placed in the selected group.
			AddHero(heroID, !ineligibleList.Contains(heroID), Parent.CurrentSelectedHeroes().Contains(heroID), selectedList.Contains(heroID), index);
			index++;
		}

		ScrollPanel.cellHeight = 91;
		ScrollPanel.onCustomSort = ScrollViewComparison;
		ScrollPanel.Reposition();
	}
	
	/// <summary>
	/// Lists heroes of the other guild members, skipping empty entries, the player's own entry and
	/// members with no heroes.
	/// </summary>
	protected void SetupGuildScrollView()
	{
		List<GuildHeroDigest> availableList = new List<GuildHeroDigest>();
		List<GuildHeroDigest> unavailableList = new List<GuildHeroDigest>();
		List<GuildHeroDigest> notTrainableList = new List<GuildHeroDigest>();
		List<GuildHeroDigest> selectedList = new List<GuildHeroDigest>();

		foreach (GuildMember member in GameState.Player.Guild.SortedMembers)
		{
            if (member == null || member.UserId == GameState.Authentication.PlatformUserId || member.GuildHeroes == null)
            {
                continue;
            }

            foreach (KeyValuePair<string, GuildHeroDigest> memberHero in member.GuildHeroes)
			{
                string heroId = memberHero.Key;

                Dictionary<string, object> extras = new Dictionary<string, object>();
                extras["HeroID"] = heroId;

				// A hero whose template has no train point on the player's map is listed as
				// unavailable.
				EntityPersistentData trainingData = GameState.Map.GetTrainPointForEntityTemplateId(memberHero.Value.EntityTemplateId);
				if(trainingData == null)
				{
					unavailableList.Add(memberHero.Value);
					continue;
				}
				
				GameObject trainingPrefab = ServiceLocator.EntityTemplates.getEntityTemplateByName(trainingData.EntityTemplateId);
				HeroTrainComponent trainComponent = trainingPrefab.GetComponent<HeroTrainComponent>();
								
				bool eligible = true;
				if (!eligible)
				{
					notTrainableList.Add(memberHero.Value);
				}
				else if (Parent.CurrentSelectedHeroes().Contains(heroId))
				{
					selectedList.Add(memberHero.Value);
				}
				else if (memberHero.Value.Level > trainComponent.MaxLevel || memberHero.Value.IsBusy)
				{
					unavailableList.Add(memberHero.Value);
				}
				else
				{
					availableList.Add(memberHero.Value);
				}
			}
		}

		// Each group is sorted on its own before joining, so the group order always comes before
		// the sort order.
		if (ReverseSort)
		{
			availableList.Sort(Util.GuildHeroSortReverse);
			selectedList.Sort(Util.GuildHeroSortReverse);
			unavailableList.Sort(Util.GuildHeroSortReverse);
			notTrainableList.Sort(Util.GuildHeroSortReverse);
		}
		else
		{
			availableList.Sort(Util.GuildHeroSort);
			selectedList.Sort(Util.GuildHeroSort);
			unavailableList.Sort(Util.GuildHeroSort);
			notTrainableList.Sort(Util.GuildHeroSort);
		}

		List<GuildHeroDigest> sortedList = (availableList.Concat(selectedList).Concat(unavailableList).Concat(notTrainableList).ToList());

		int index = 0;
		foreach (GuildHeroDigest digest in sortedList)
		{
			AddGuildHero(digest, !notTrainableList.Contains(digest), Parent.CurrentSelectedHeroes().Contains(digest.EntityId), selectedList.Contains(digest), index);
			index++;
		}

		ScrollPanel.cellHeight = 91;
		ScrollPanel.onCustomSort = ScrollViewComparison;
		ScrollPanel.Reposition();
	}

	/// <summary>
	/// Builds one row from the prefab, gives it the grid's scroll view so dragging the row scrolls
	/// the list, and parents it under the grid with reset scale and position.
	/// </summary>
	public void AddHero(string heroId, bool isEligible, bool isSelected, bool useSecondarySelected, int index)
	{
		GameObject item = ServiceLocator.ResourceCache.FetchPrefabFromDisk("QuestHeroSelectItem");
		QuestHeroSelectItem questHeroBehavior = item.GetComponent<QuestHeroSelectItem>();

		item.GetComponent<UIDragScrollView>().scrollView = ScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();

		questHeroBehavior.Init(heroId, isEligible, isSelected, useSecondarySelected, this);
		questHeroBehavior.Index = index;

		item.name = "QuestHero_" + GameState.Player.Heroes[heroId].EntityTemplateId;
		ScrollPanel.gameObject.AddChild(item);
		item.transform.localScale = Vector3.one;
		item.transform.localPosition = Vector3.zero;

		// Only eligible rows are tracked, so lookups, toggles and OnSync skip ineligible ones.
		if (isEligible)
		{
			heroEntries.Add(questHeroBehavior);

			// IsHeroBelowRequiredLevel is true only when Filter is set, so reading Filter.Value
			// here is covered; the button also gets the scroll view so drags on it still scroll.
			if (IsHeroBelowRequiredLevel(heroId))
			{
				questHeroBehavior.ShowLevelUpButton((int)Filter.Value);
				questHeroBehavior.Button.gameObject.GetComponent<UIDragScrollView>().scrollView = ScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
			}
		}
	}
	
	/// <summary>
	/// Same as AddHero but built from a guild hero digest and another prefab; guild rows never get
	/// a level-up button.
	/// </summary>
	public void AddGuildHero(GuildHeroDigest digest, bool isEligible, bool isSelected, bool useSecondarySelected, int index)
	{		
		GameObject item = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildHeroSelectItem");
		QuestHeroSelectItem questHeroBehavior = item.GetComponent<QuestHeroSelectItem>();
		
		item.GetComponent<UIDragScrollView>().scrollView = ScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
		
		questHeroBehavior.InitGuildHero(digest, isEligible, isSelected, useSecondarySelected, this);
		questHeroBehavior.Index = index;
		
		item.name = "GuildHero_" + digest.EntityTemplateId;
		ScrollPanel.gameObject.AddChild(item);
		item.transform.localScale = Vector3.one;
		item.transform.localPosition = Vector3.zero;
		
		if(isEligible)
		{
			heroEntries.Add(questHeroBehavior);
		}
	}

	/// <summary>
	/// Orders rows by their Index, returning -1 when the first is lower and 1 in every other case.
	/// </summary>
	public static int ScrollViewComparison(Transform t1, Transform t2)
	{
		if (t1.gameObject.GetComponent<QuestHeroSelectItem>().Index < t2.gameObject.GetComponent<QuestHeroSelectItem>().Index)
		{
			return -1;
		}
		
		return 1;		
	}
	
	/// <summary>
	/// Lets the parent change the slot that later picks are assigned to without rebuilding the
	/// list.
	/// </summary>
	public void SetIndex(int index)
	{
		ParentIndex = index;
	}
	
	/// <summary>
	/// Checks the hero against the filter's value test. With no filter, or an empty CheckType, it
	/// returns false.
	/// </summary>
	public bool IsHeroBelowRequiredLevel(string heroId)
	{
		Dictionary<string, object> extras = new Dictionary<string, object>();
		extras["HeroID"] = heroId;
		
		return Filter != null && !string.IsNullOrEmpty(Filter.CheckType) && !HeroRequirement.CheckValue(Filter, extras);
	}	

	/// <summary>
	/// Plays the slide-in sound and tells the parent before the base close runs.
	/// </summary>
	public override void Close()
	{
		ServiceLocator.SoundManager.SlideIn();
        Parent.OnHeroSelectClosed();
        base.Close();
	}

	/// <summary>
	/// Destroys all rows under the grid before the base cleanup.
	/// </summary>
	public override void Cleanup()
	{
		ScrollPanel.gameObject.DestroyAllChildren();

        base.Cleanup();
    }
}
