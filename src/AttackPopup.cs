/*
 * Runs the pre-battle squad screen, where the player fills leader and troop slots, an optional
 * rented guild leader and stored weapons, then starts a quest combat, a revenge attack or
 * matchmaking. Setup seeds the Leaders and Troops lists from required or preferred heroes, builds
 * the weapon list, then draws the chiclet rows. Each change to the lists flows through
 * refreshLabels, which recomputes HP and power and the call-to-action text, and then through
 * refreshLeaders or refreshTroops, which destroy and rebuild their rows. Weapon selection is
 * shared with PvpManager through AttackUnitData, and Close and StartCombat write the squad back as
 * the preferred configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public class AttackPopup : PopupBehavior, IHeroSelectInterface
{
	public UILabel TitleLabel;

	public UILabel ArmyCapacityLabel;

	public UILabel WeaponCapacityLabel;

	public UILabel LeaderCapacityLabel;

	public UILabel ArmyPowerLabel;

	public UILabel ArmyHPLabel;

	protected bool ShouldShowBottomHUD = true;

	public UIButton SelectOpponentButton;

	public UIButton SubButton;

	public UISprite SwordIcon;

	public UILabel SelectOpponentButtonLabel;

	public UILabel WeaponLabel;

	public UIGrid ScrollPanel;

	public UIPanel ScrollContainer;

	public UIGrid LeaderScrollPanel;

	public UIPanel LeaderScrollContainer;

	public UIGrid TroopScrollPanel;

	public UIPanel TroopScrollContainer;

	public GameObject CritterRoot;

	public UIGrid CritterScrollPanel;

	public UIPanel CritterScrollContainer;

	public UILabel CTAWhiteLabel;

	public UILabel CTABlueLabel;

	public UILabel CostLabel;

	public UISprite CostIcon;

	public UILabel FoodCostLabel;

	public GameObject FoodCostIcon;

	public GameObject DefaultHeader;

	public GameObject GuildHeader;

	public GameObject GuildBannerActive;

	public GameObject GuildBannerInactive;

	public QuestHeroSelectPopup HeroSelector;

	public UIToggle HeroTab;

	public UIToggle GuildTab;

	public List<GameObject> LeaderBackgrounds = new List<GameObject>();

	[NonSerialized]
	public List<HeroChiclet> LeaderChiclets = new List<HeroChiclet>();

	[NonSerialized]
	public List<HeroChiclet> TroopChiclets = new List<HeroChiclet>();

	[NonSerialized]
	public List<HeroChiclet> CritterChiclets = new List<HeroChiclet>();

	/// <summary>
	/// Hero entity ids placed in leader slots; Count is kept at or below leaderCapacity by every
	/// add path in this class.
	/// </summary>
	[NonSerialized]
	public List<string> Leaders;

	/// <summary>
	/// Hero entity ids placed in troop slots, bounded by heroCapacity; no id appears in both
	/// Leaders and Troops.
	/// </summary>
	[NonSerialized]
	public List<string> Troops;

	/// <summary>
	/// Entity id of the rented guild leader, looked up in Player.TransientHeroes rather than
	/// Player.Heroes; null or empty means the guild slot is open.
	/// </summary>
	[NonSerialized]
	public string GuildLeader;

	/// <summary>
	/// Hero whose quest or recruitment is being rushed, kept so the confirm callbacks, which are
	/// invoked by name without arguments, know which hero to act on.
	/// </summary>
	protected string RushHeroId;

	/// <summary>
	/// Sized leaderCapacity + heroCapacity in Setup and handed out through CurrentSelectedHeroes.
	/// </summary>
	protected string[] selectedHeroes;

	protected List<GameObject> WeaponChiclets;

	protected List<HeroChiclet> HeroChiclets;

	protected List<HeroChiclet> HeroChicletSlots;

	protected List<EntityPersistentData> WarColleges;

	protected int leaderCapacity;

	protected int heroCapacity;

	protected int numHeroesSelected;

	protected int numWeaponsStored;

	/// <summary>
	/// Running totals for checked weapons; setupWeapons seeds them with every stored unit and
	/// ToggleWeapon adds or subtracts one unit at a time.
	/// </summary>
	protected double weaponPower;

	protected double weaponHP;

	/// <summary>
	/// Power total from the latest refreshLabels, truncated to int, and passed to PvpManager when
	/// combat starts.
	/// </summary>
	protected int lastPower;

	/// <summary>
	/// Non-null only for a revenge attack; with combatId it chooses between the three combat
	/// branches and the cost rules.
	/// </summary>
	protected PvpBattleResult opponentId;

	protected string combatId;

	protected CombatComponent combatConfig;

	/// <summary>
	/// Set just before StartCombat so repeated battle clicks cannot send a second request.
	/// </summary>
	protected bool startedRequest;

	/// <summary>
	/// Set true by setupWeapons when no empty weapon storage slots remain; forwarded to every
	/// PvpManager combat call.
	/// </summary>
	protected bool AreUnitsFullyStaffed;

	protected bool killMusic;

	protected bool didShift;

	protected string RelatedQuestEntityTemplateId;

	/// <summary>
	/// These values match what State returns: 0 while leader slots are open, 1 while troop slots
	/// are open, 2 when both are full.
	/// </summary>
	protected const int STATE_NEED_GENERALS = 0;

	protected const int STATE_NEED_TROOPS = 1;

	protected const int ALL_FULL = 2;

	protected List<string> requiredLeaders;

	/// <summary>
	/// Rental hero chosen from the guild tab, held while confirmation and out-of-resource popups
	/// are open so their callbacks can finish the hire.
	/// </summary>
	protected GuildHeroDigest targetGuildLeader;

	/// <summary>
	/// All parameters default to null; with no combat template and no opponent the popup runs
	/// matchmaking, which adds a coin cost and a shield check.
	/// </summary>
	public void Setup(PvpBattleResult targetOpponent = null, string combatEntityTemplateId = null, string relatedQuestEntityTemplateId = null, List<string> requiredLeaders = null)
	{
		RelatedQuestEntityTemplateId = relatedQuestEntityTemplateId;
		Leaders = new List<string>();
		Troops = new List<string>();
		opponentId = targetOpponent;
		this.requiredLeaders = requiredLeaders;
		// Starts invisible so OnOpen can fade the scroll area in over 0.25 seconds.
		ScrollContainer.gameObject.GetComponent<UIRect>().alpha = 0f;
		combatId = combatEntityTemplateId;
		if (combatId != null)
		{
			combatConfig = ServiceLocator.EntityTemplates.getEntityTemplateByName(combatId, false).GetComponent<CombatComponent>();
		}
		TitleLabel.text = JB.Loc("attack_popup_title");
		RefocusOnBuilding = false;
		// Capacities must be read before AttemptAutoPopulate, which fills the lists only up to
		// these limits.
		heroCapacity = (int)GameState.Player.GetCounterValue("ArmyMax");
		leaderCapacity = (int)GameState.Player.GetCounterValue("LeaderMax");
		selectedHeroes = new string[heroCapacity + leaderCapacity];
		AttemptAutoPopulate();
		if (GameState.Player.Guild != null)
		{
			GuildHeader.SetActive(true);
			DefaultHeader.SetActive(false);
			GuildSigil.Render(GuildBannerActive, GameState.Player.Guild, -1);
			GuildSigil.Render(GuildBannerInactive, GameState.Player.Guild, -1);
		}
		else
		{
			GuildHeader.SetActive(false);
			DefaultHeader.SetActive(true);
		}
		// Picks the rented hero with the latest EndTime that has not expired and still has Uses
		// left. Example: heroes ending at 100 and 200 seconds with the server at 150 seconds
		// leaves only the second, so it becomes GuildLeader.
		if (GameState.Player.TransientHeroes.Count > 0)
		{
			string text = null;
			int num = 0;
			foreach (KeyValuePair<string, EntityPersistentData> transientHero in GameState.Player.TransientHeroes)
			{
				// Server time is in milliseconds and is divided by 1000 to compare against EndTime
				// in seconds.
				if (transientHero.Value.Transient.EndTime > (double)ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0 && transientHero.Value.Transient.EndTime > (double)num && transientHero.Value.Transient.Uses > 0)
				{
					text = transientHero.Key;
					num = transientHero.Value.Transient.EndTime;
				}
			}
			if (!string.IsNullOrEmpty(text))
			{
				GuildLeader = text;
			}
		}
		// setupWeapons has to run before refreshLabels because the label totals start from
		// weaponHP and weaponPower.
		setupWeapons();
		refreshLabels();
		refreshLeaders();
		refreshTroops();
		// The HUD visibility is captured before hiding it, so Close restores the bottom HUD only
		// if it was shown when the popup opened.
		ShouldShowBottomHUD = ServiceLocator.UIManager.TownHUD.BottomHUDVisible;
		// In a stripped combat event outside a quest combat, weapons are hidden and dropped from
		// the attack data and their totals zeroed, so labels are refreshed again.
		if (ServiceLocator.EventManager.IsStrippedCombatEventActive() && combatEntityTemplateId == null)
		{
			CritterRoot.SetActive(false);
			ServiceLocator.PvpManager.AttackUnitData.Clear();
			weaponHP = 0.0;
			weaponPower = 0.0;
			refreshLabels();
		}
		ServiceLocator.UIManager.TownHUD.HideBottomHUD();
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	/// <summary>
	/// Required leaders take precedence; preferred staffing is used only when no requirement list
	/// is present and the game constant enables it.
	/// </summary>
	protected void AttemptAutoPopulate()
	{
		if (requiredLeaders != null && requiredLeaders.Count > 0)
		{
			AutoPopuplateFromRequiredLeaders();
		}
		else if (GameConstants.ENABLE_PREFERRED_STAFFING)
		{
			AutoPopulateFromPreferredStaffing();
		}
	}

	/// <summary>
	/// Adds every owned hero whose template is on the required list, up to leaderCapacity, without
	/// checking availability. A required hero who is questing or recruiting therefore still
	/// occupies a slot, is tinted as unavailable and blocks the attack through
	/// RequiredLeadersAreClearForFlight.
	/// </summary>
	protected void AutoPopuplateFromRequiredLeaders()
	{
		foreach (KeyValuePair<string, EntityPersistentData> hero in GameState.Player.Heroes)
		{
			string key = hero.Key;
			if (requiredLeaders.Contains(hero.Value.EntityTemplateId) && !Leaders.Contains(key) && !Troops.Contains(key) && Leaders.Count < leaderCapacity)
			{
				Leaders.Add(key);
			}
		}
	}

	/// <summary>
	/// Restores the squad saved by SetPreferredAttackConfiguration in Close or StartCombat,
	/// skipping heroes that are no longer owned, not available, already placed or over capacity.
	/// </summary>
	protected void AutoPopulateFromPreferredStaffing()
	{
		foreach (string preferredLeader in ServiceLocator.PvpManager.PreferredLeaders)
		{
			if (!Leaders.Contains(preferredLeader) && !Troops.Contains(preferredLeader) && Leaders.Count < leaderCapacity && GameState.Player.Heroes.ContainsKey(preferredLeader) && GameState.Player.IsHeroAvailable(preferredLeader))
			{
				Leaders.Add(preferredLeader);
			}
		}
		foreach (string preferredTroop in ServiceLocator.PvpManager.PreferredTroops)
		{
			if (!Leaders.Contains(preferredTroop) && !Troops.Contains(preferredTroop) && Troops.Count < heroCapacity && GameState.Player.Heroes.ContainsKey(preferredTroop) && GameState.Player.IsHeroAvailable(preferredTroop))
			{
				Troops.Add(preferredTroop);
			}
		}
	}

	public override void OnOpen()
	{
		// The hero list opens on the default, non-guild list.
		HeroSelector.Setup(this, 0, null, true);
		TweenUtil.FadeIn(ScrollContainer.gameObject, 0.25f, 0f);
		// After half a second didShift is set through ShiftMusic.
		MonoBehaviorExtensions.SetTimeout(this, 0.5f, ShiftMusic);
		refreshLabels();
		base.OnOpen();
	}

	public void ShiftMusic()
	{
		didShift = true;
	}

	/// <summary>
	/// Each scroll panel is drawn one depth above the popup's own panel so its contents render on
	/// top of the popup background.
	/// </summary>
	public override void PlayOpenAnim()
	{
		ScrollContainer.depth = base.gameObject.GetComponent<UIPanel>().depth + 1;
		TroopScrollContainer.depth = base.gameObject.GetComponent<UIPanel>().depth + 1;
		LeaderScrollContainer.depth = base.gameObject.GetComponent<UIPanel>().depth + 1;
		CritterScrollContainer.depth = base.gameObject.GetComponent<UIPanel>().depth + 1;
		base.PlayOpenAnim();
		UpdateAttackButton();
	}

	/// <summary>
	/// The old list is destroyed immediately, not at end of frame, so the grid repositions without
	/// the outgoing items; labels are refreshed so the new items show the current selection.
	/// </summary>
	public void OpenGuildTab()
	{
		GameObjectExtensions.DestroyAllChildrenRIGHTNOW(ScrollPanel.gameObject);
		ScrollPanel.Reposition();
		HeroSelector.SetupGuild(this, 0, true);
		ScrollPanel.Reposition();
		refreshLabels();
	}

	public void OpenDefaultTab()
	{
		GameObjectExtensions.DestroyAllChildrenRIGHTNOW(ScrollPanel.gameObject);
		ScrollPanel.Reposition();
		HeroSelector.Setup(this, 0, null, true);
		ScrollPanel.Reposition();
		refreshLabels();
	}

	/// <summary>
	/// Tints every sprite child except the one named "Black": one fixed colour for available heroes
	/// and another for unavailable ones. index refers to LeaderBackgrounds, which must already hold
	/// that entry.
	/// </summary>
	public void setLeaderBackground(bool active, int index)
	{
		GameObject gameObject = LeaderBackgrounds[index];
		foreach (UnityEngine.Transform item in gameObject.transform)
		{
			if (!(item != null) || !(item.gameObject.name != "Black") || !(item.gameObject.GetComponent<UISprite>() != null))
			{
				continue;
			}
			if (active)
			{
				item.gameObject.GetComponent<UISprite>().color = new Color(0f, 0.7294118f, 0.8745098f, 1f);
			}
			else
			{
				item.gameObject.GetComponent<UISprite>().color = new Color(0.627451f, 0.07450981f, 0.05490196f, 1f);
			}
		}
	}

	/// <summary>
	/// Backgrounds are parented to the leader scroll container's parent rather than the grid, so
	/// rebuilding the grid does not destroy them.
	/// </summary>
	public GameObject setLeaderBackground(Vector3 pos)
	{
		GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("LeaderBackground");
		GameObjectExtensions.AddChild(LeaderScrollContainer.gameObject.transform.parent.gameObject, gameObject);
		gameObject.transform.position = pos;
		gameObject.transform.localScale = Vector3.one;
		return gameObject;
	}

	public GameObject setGuildLeaderBackground(Vector3 pos)
	{
		GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("GuildLeaderBackground");
		gameObject.GetComponent<GuildLeaderBackground>().Setup(GuildLeader, false);
		GameObjectExtensions.AddChild(LeaderScrollContainer.gameObject.transform.parent.gameObject, gameObject);
		gameObject.transform.position = pos;
		gameObject.transform.localScale = Vector3.one;
		return gameObject;
	}

	/// <summary>
	/// Rebuilds the leader row from scratch: one chiclet per leader, one empty chiclet for each
	/// open slot, then, once the guildhall reaches the rental level, a guild slot that is either
	/// empty or shows the rented hero. Backgrounds are created only while the popup is not yet
	/// Initialized and are then reused by index. Example: capacity 3 with 2 leaders gives 2 filled
	/// chiclets, 1 empty one and possibly the guild slot.
	/// </summary>
	public void refreshLeaders()
	{
		LeaderChiclets = new List<HeroChiclet>();
		foreach (UnityEngine.Transform transform in LeaderScrollPanel.GetChildList())
		{
			LeaderScrollPanel.RemoveChild(transform);
			UnityEngine.Object.DestroyImmediate(transform.gameObject);
		}
		int num = 0;
		foreach (string Leader in Leaders)
		{
			GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
			HeroChiclet component = gameObject.GetComponent<HeroChiclet>();
			component.LabelMode = HeroLabelMode.LevelAndBanner;
			component.Init(GameState.Player.Heroes[Leader], true, true, true);
			component.SetLevelLabel(GameState.Player.Heroes[Leader].Stats.Level);
			// The level label is lowered by 10 units to make room for the banner shown in
			// LevelAndBanner mode.
			component.LevelLabel.transform.localPosition = new Vector3(component.LevelLabel.transform.localPosition.x, component.LevelLabel.transform.localPosition.y - 10f, component.LevelLabel.transform.localPosition.z);
			LeaderChiclets.Add(component);
			gameObject.GetComponent<UIDragScrollView>().enabled = true;
			gameObject.GetComponent<UIButton>().enabled = true;
			gameObject.GetComponent<BoxCollider>().enabled = true;
			gameObject.GetComponent<UIDragScrollView>().scrollView = LeaderScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
			gameObject.GetComponent<UIButton>().onClick.Add(GetLeaderClickedDelegate(Leader));
			gameObject.name = Leader + "_leader";
			LeaderScrollPanel.AddChild(gameObject.transform);
			gameObject.transform.localScale = new Vector3(3f / 4f, 3f / 4f, 1f);
			// Backgrounds are placed at the chiclet's position at creation time and are not
			// rebuilt on later refreshes.
			if (!Initialized)
			{
				LeaderBackgrounds.Add(setLeaderBackground(gameObject.transform.position));
			}
			// The background colour reflects whether the leader is free right now, so questing or
			// recruiting leaders appear in the unavailable tint.
			setLeaderBackground(GameState.Player.IsHeroAvailable(Leader), num);
			num++;
		}
		int num2 = leaderCapacity - Leaders.Count;
		for (int j = 0; j < num2; j++)
		{
			GameObject gameObject2 = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
			HeroChiclet component2 = gameObject2.GetComponent<HeroChiclet>();
			component2.LabelMode = HeroLabelMode.LevelOnly;
			component2.EmptySlotGO.SetActive(true);
			LeaderChiclets.Add(component2);
			gameObject2.GetComponent<UIDragScrollView>().enabled = true;
			gameObject2.GetComponent<UIButton>().enabled = true;
			gameObject2.GetComponent<BoxCollider>().enabled = true;
			gameObject2.GetComponent<UISprite>().enabled = false;
			component2.Border.gameObject.SetActive(false);
			gameObject2.GetComponent<UIDragScrollView>().scrollView = LeaderScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
			gameObject2.name = j + "_leader_empty";
			LeaderScrollPanel.AddChild(gameObject2.transform);
			gameObject2.transform.localScale = new Vector3(3f / 4f, 3f / 4f, 1f);
			if (!Initialized)
			{
				LeaderBackgrounds.Add(setLeaderBackground(gameObject2.transform.position));
			}
			setLeaderBackground(true, num);
		}
		// The guild slot does not count toward leaderCapacity; refreshLabels shows it as the extra
		// one in the generals maximum.
		if (GameState.Player.GuildhallLevel >= MasterTuningComponent.Instance.RentalGuildhallLevel)
		{
			// An empty guild slot is tinted black in every button state and opens the guild tab
			// through the guild click delegate.
			if (string.IsNullOrEmpty(GuildLeader))
			{
				GameObject gameObject3 = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
				HeroChiclet component3 = gameObject3.GetComponent<HeroChiclet>();
				component3.LabelMode = HeroLabelMode.LevelOnly;
				component3.EmptySlotGO.SetActive(true);
				LeaderChiclets.Add(component3);
				gameObject3.GetComponent<UIDragScrollView>().enabled = true;
				gameObject3.GetComponent<UIButton>().enabled = true;
				gameObject3.GetComponent<BoxCollider>().enabled = true;
				gameObject3.GetComponent<UISprite>().color = Color.black;
				gameObject3.GetComponent<UIButton>().defaultColor = Color.black;
				gameObject3.GetComponent<UIButton>().pressed = Color.black;
				gameObject3.GetComponent<UIButton>().hover = Color.black;
				component3.Border.gameObject.SetActive(false);
				gameObject3.GetComponent<UIDragScrollView>().scrollView = LeaderScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
				gameObject3.GetComponent<UIButton>().onClick.Add(GetGuildLeaderClickedDelegate());
				gameObject3.name = "guild_leader_empty";
				LeaderScrollPanel.AddChild(gameObject3.transform);
				gameObject3.transform.localScale = new Vector3(3f / 4f, 3f / 4f, 1f);
				if (!Initialized)
				{
					LeaderBackgrounds.Add(setGuildLeaderBackground(gameObject3.transform.position));
				}
			}
			else
			{
				GameObject gameObject4 = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
				HeroChiclet component4 = gameObject4.GetComponent<HeroChiclet>();
				component4.LabelMode = HeroLabelMode.LevelAndBanner;
				// The rented hero comes from TransientHeroes, so GuildLeader must still be a key
				// there when this branch runs.
				component4.Init(GameState.Player.TransientHeroes[GuildLeader], true, true, true);
				component4.SetLevelLabel(GameState.Player.TransientHeroes[GuildLeader].Stats.Level);
				component4.LevelLabel.transform.localPosition = new Vector3(component4.LevelLabel.transform.localPosition.x, component4.LevelLabel.transform.localPosition.y - 10f, component4.LevelLabel.transform.localPosition.z);
				LeaderChiclets.Add(component4);
				gameObject4.GetComponent<UIDragScrollView>().enabled = true;
				gameObject4.GetComponent<UIButton>().enabled = true;
				gameObject4.GetComponent<BoxCollider>().enabled = true;
				gameObject4.GetComponent<UIDragScrollView>().scrollView = LeaderScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
				gameObject4.GetComponent<UIButton>().onClick.Add(GetGuildLeaderClickedDelegate());
				gameObject4.name = GuildLeader + "_leader";
				LeaderScrollPanel.AddChild(gameObject4.transform);
				gameObject4.transform.localScale = new Vector3(3f / 4f, 3f / 4f, 1f);
				if (!Initialized)
				{
					LeaderBackgrounds.Add(setGuildLeaderBackground(gameObject4.transform.position));
				}
			}
		}
		UpdateCostLabel();
		LeaderScrollPanel.Reposition();
	}

	/// <summary>
	/// While the hero tab toggle is visible, a click only switches to and rebuilds the default hero
	/// list. Otherwise a required leader is never removed: an available one gives an error, a
	/// questing or recruiting one opens a rush offer, and any other state gives an error.
	/// </summary>
	public void onLeaderClicked(string heroId)
	{
		if (HeroTab.gameObject.activeSelf)
		{
			HeroTab.Set(true, true, true);
			OpenDefaultTab();
		}
		else if (Leaders.Contains(heroId))
		{
			string entityTemplateId = GameState.Player.Heroes[heroId].EntityTemplateId;
			if (requiredLeaders != null && requiredLeaders.Count > 0 && requiredLeaders.Contains(entityTemplateId))
			{
				if (GameState.Player.IsHeroAvailable(heroId))
				{
					ServiceLocator.UIManager.ShowFlyupText(JB.Loc("attack_popup_leader_is_required"), FlyupTextBehavior.ERROR);
				}
				else if (GameState.Player.IsHeroQuesting(heroId))
				{
					RushHeroQuest(heroId);
				}
				else if (GameState.Player.IsHeroRecruiting(heroId))
				{
					RushHeroRecruit(heroId);
				}
				else
				{
					ServiceLocator.UIManager.ShowFlyupText(JB.Loc("attack_popup_required_leader_not_available"), FlyupTextBehavior.ERROR);
				}
			}
			else
			{
				Leaders.Remove(heroId);
				// The rebuild is deferred to end of frame, so the clicked chiclet, which
				// refreshLeaders destroys, is not destroyed inside its own click handler.
				StartCoroutine(RefreshLeaders());
			}
		}
	}

	protected IEnumerator RefreshLeaders()
	{
		yield return (object)new WaitForEndOfFrame();
		refreshLeaders();
		refreshLabels();
	}

	/// <summary>
	/// Same rules as onLeaderClicked without the required-hero checks: outside the tab-switch case
	/// any assigned troop is removed.
	/// </summary>
	public void onTroopClicked(string heroId)
	{
		if (HeroTab.gameObject.activeSelf)
		{
			HeroTab.Set(true, true, true);
			OpenDefaultTab();
		}
		else if (Troops.Contains(heroId))
		{
			Troops.Remove(heroId);
			StartCoroutine(RefreshTroops());
		}
	}

	protected IEnumerator RefreshTroops()
	{
		yield return (object)new WaitForEndOfFrame();
		refreshTroops();
		refreshLabels();
	}

	/// <summary>
	/// Matchmaking coin cost, looked up from the player's GuildhallLevel counter.
	/// </summary>
	public int GetCost()
	{
		int guildhallLevel = (int)GameState.Player.Counters["GuildhallLevel"];
		return ServiceLocator.GameTuningManager.GetFindOpponentCost(guildhallLevel);
	}

	/// <summary>
	/// A quest combat charges the resource and amount named by its CombatComponent; any other
	/// attack charges food scaled by the garrison level.
	/// </summary>
	public int GetFoodCost()
	{
		if (combatId != null)
		{
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(combatId, false);
			return entityTemplateByName.GetComponent<CombatComponent>().GetRequiredResourceAmount();
		}
		int garrisonLevel = (int)GameState.Player.GetCounterValue("GarrisonLevel");
		return ServiceLocator.GameTuningManager.GetFindOpponentFoodCost(garrisonLevel);
	}

	public string GetFoodResource()
	{
		if (combatId != null)
		{
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(combatId, false);
			return entityTemplateByName.GetComponent<CombatComponent>().GetRequiredResource();
		}
		return "e_resource_food";
	}

	/// <summary>
	/// The coin cost is shown only for matchmaking; the food line is hidden when the cost is zero.
	/// Example: cost 500 with 300 held leaves a shortfall of 200, so the text gets the bracketed
	/// hex prefix, NGUI colour markup, to flag it.
	/// </summary>
	public void UpdateCostLabel()
	{
		if (combatId == null && opponentId == null)
		{
			CostLabel.text = GetCost().ToString("N0");
			CostLabel.gameObject.SetActive(true);
			CostIcon.gameObject.SetActive(true);
		}
		else
		{
			CostLabel.gameObject.SetActive(false);
			CostIcon.gameObject.SetActive(false);
		}
		int foodCost = GetFoodCost();
		if (foodCost > 0)
		{
			FoodCostLabel.gameObject.SetActive(true);
			FoodCostIcon.gameObject.SetActive(true);
			string foodResource = GetFoodResource();
			string text = GameObjectExtensions.FormatResourceAmount(foodResource, foodCost).ToLower();
			int num = (int)GameState.Player.GetResourceValue(foodResource);
			int num2 = foodCost - num;
			if (num2 > 0)
			{
				FoodCostLabel.text = "[DF2900]" + JB.LocWithParams("attack_popup_food_per_fight", Hash.Create("amount", text));
			}
			else
			{
				FoodCostLabel.text = JB.LocWithParams("attack_popup_food_per_fight", Hash.Create("amount", text));
			}
			GameObjectExtensions.LoadResourceIcon(FoodCostIcon, foodResource, 0);
		}
		else
		{
			FoodCostLabel.gameObject.SetActive(false);
			FoodCostIcon.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The hero id is captured by the closure, so each chiclet's click removes the hero it was
	/// built for.
	/// </summary>
	public EventDelegate GetLeaderClickedDelegate(string heroId)
	{
		return new EventDelegate((EventDelegate.Callback)delegate
		{
			onLeaderClicked(heroId);
		});
	}

	/// <summary>
	/// Checks run in order: no guild gives an error; a visible guild tab toggle is selected and the
	/// guild list opened; otherwise a flyup says whether a guild leader still needs choosing or is
	/// already chosen.
	/// </summary>
	public EventDelegate GetGuildLeaderClickedDelegate()
	{
		return new EventDelegate((EventDelegate.Callback)delegate
		{
			if (GameState.Player.Guild == null)
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_leader_place_embassy"), FlyupTextBehavior.ERROR);
			}
			else if (GuildTab.gameObject.activeSelf)
			{
				GuildTab.Set(true, true, true);
				OpenGuildTab();
			}
			else if (string.IsNullOrEmpty(GuildLeader))
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_leader_chose"), FlyupTextBehavior.DEFAULT);
			}
			else
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_leader_chosen"), FlyupTextBehavior.ERROR);
			}
		});
	}

	public EventDelegate GetTroopClickedDelegate(string heroId)
	{
		return new EventDelegate((EventDelegate.Callback)delegate
		{
			onTroopClicked(heroId);
		});
	}

	/// <summary>
	/// Rebuilds the troop row exactly like the leader row but without backgrounds or a guild slot:
	/// filled chiclets for Troops, then heroCapacity - Troops.Count empty ones.
	/// </summary>
	public void refreshTroops()
	{
		TroopChiclets = new List<HeroChiclet>();
		foreach (UnityEngine.Transform transform in TroopScrollPanel.GetChildList())
		{
			TroopScrollPanel.RemoveChild(transform);
			UnityEngine.Object.DestroyImmediate(transform.gameObject);
		}
		foreach (string Troop in Troops)
		{
			GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
			HeroChiclet component = gameObject.GetComponent<HeroChiclet>();
			component.LabelMode = HeroLabelMode.LevelAndBanner;
			component.Init(GameState.Player.Heroes[Troop], true, true, true);
			component.SetLevelLabel(GameState.Player.Heroes[Troop].Stats.Level);
			TroopChiclets.Add(component);
			gameObject.GetComponent<UIDragScrollView>().enabled = true;
			gameObject.GetComponent<UIButton>().enabled = true;
			gameObject.GetComponent<BoxCollider>().enabled = true;
			gameObject.GetComponent<UIDragScrollView>().scrollView = TroopScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
			gameObject.GetComponent<UIButton>().onClick.Add(GetTroopClickedDelegate(Troop));
			gameObject.name = Troop + "_troop";
			TroopScrollPanel.AddChild(gameObject.transform);
			gameObject.transform.localScale = new Vector3(3f / 4f, 3f / 4f, 1f);
		}
		int num = heroCapacity - Troops.Count;
		for (int j = 0; j < num; j++)
		{
			GameObject gameObject2 = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
			HeroChiclet component2 = gameObject2.GetComponent<HeroChiclet>();
			component2.LabelMode = HeroLabelMode.LevelOnly;
			component2.EmptySlotGO.SetActive(true);
			TroopChiclets.Add(component2);
			gameObject2.GetComponent<UIDragScrollView>().enabled = true;
			gameObject2.GetComponent<UIButton>().enabled = true;
			gameObject2.GetComponent<BoxCollider>().enabled = true;
			gameObject2.GetComponent<UISprite>().enabled = false;
			component2.Border.gameObject.SetActive(false);
			gameObject2.GetComponent<UIDragScrollView>().scrollView = TroopScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
			gameObject2.name = j + "_troop_empty";
			TroopScrollPanel.AddChild(gameObject2.transform);
			gameObject2.transform.localScale = new Vector3(3f / 4f, 3f / 4f, 1f);
		}
		TroopScrollPanel.Reposition();
	}

	/// <summary>
	/// Leaders fill first: troops are asked for only once every leader slot is taken. AssignHero
	/// and refreshLabels both branch on this value.
	/// </summary>
	public int State
	{
		get
		{
			if (Leaders.Count < leaderCapacity)
			{
				return 0;
			}
			if (Troops.Count < heroCapacity)
			{
				return 1;
			}
			return 2;
		}
	}

	public override void OnSync()
	{
		refreshLabels();
	}

	/// <summary>
	/// Totals start from the checked weapons, then add each leader, troop and the rented guild
	/// leader, taking base MaxHitPoints for HP and truncating each hero's power to int. The same
	/// pass sets the call-to-action text, the slot counts, the fight-button text and the selection
	/// marks in the hero list.
	/// </summary>
	protected void refreshLabels()
	{
		double num = weaponHP;
		double num2 = weaponPower;
		foreach (string Leader in Leaders)
		{
			EntityPersistentData entityPersistentData = GameState.Player.Heroes[Leader];
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId, false);
			Dictionary<string, Dictionary<string, float>> allStatsForDisplay = entityTemplateByName.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(entityPersistentData.Stats);
			num += allStatsForDisplay["MaxHitPoints"]["base"];
			num2 += (int)entityTemplateByName.GetComponent<StatisticsComponent>().GetPower(entityPersistentData);
		}
		foreach (string Troop in Troops)
		{
			EntityPersistentData entityPersistentData2 = GameState.Player.Heroes[Troop];
			GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData2.EntityTemplateId, false);
			Dictionary<string, Dictionary<string, float>> allStatsForDisplay2 = entityTemplateByName2.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(entityPersistentData2.Stats);
			num += allStatsForDisplay2["MaxHitPoints"]["base"];
			num2 += (int)entityTemplateByName2.GetComponent<StatisticsComponent>().GetPower(entityPersistentData2);
		}
		if (!string.IsNullOrEmpty(GuildLeader) && GameState.Player.TransientHeroes.ContainsKey(GuildLeader))
		{
			EntityPersistentData entityPersistentData3 = GameState.Player.TransientHeroes[GuildLeader];
			GameObject entityTemplateByName3 = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData3.EntityTemplateId, false);
			Dictionary<string, Dictionary<string, float>> allStatsForDisplay3 = entityTemplateByName3.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(entityPersistentData3.Stats);
			num += allStatsForDisplay3["MaxHitPoints"]["base"];
			num2 += (int)entityTemplateByName3.GetComponent<StatisticsComponent>().GetPower(entityPersistentData3);
		}
		CTAWhiteLabel.gameObject.SetActive(false);
		CTABlueLabel.gameObject.SetActive(false);
		switch (State)
		{
		case 0:
		{
			CTABlueLabel.gameObject.SetActive(true);
			// Example: leaderCapacity 3 with one leader assigned asks for 2 more generals.
			int num3 = leaderCapacity - Leaders.Count;
			CTABlueLabel.text = JB.LocWithParams("attack_popup_select_generals_cta", Hash.Create("number", num3.ToString("N0")));
			break;
		}
		case 1:
		{
			CTAWhiteLabel.gameObject.SetActive(true);
			int num4 = heroCapacity - Troops.Count;
			CTAWhiteLabel.text = JB.LocWithParams("attack_popup_select_troops_cta", Hash.Create("number", num4.ToString("N0")));
			break;
		}
		default:
			CTABlueLabel.gameObject.SetActive(true);
			CTABlueLabel.text = JB.Loc("attack_popup_done_cta");
			break;
		}
		// The maximum is always leaderCapacity + 1 to count the guild slot, and the count gains
		// one once a guild leader is rented. Example: capacity 3, two leaders and a rental shows 3
		// of 4.
		if (string.IsNullOrEmpty(GuildLeader))
		{
			LeaderCapacityLabel.text = JB.LocWithParams("attack_popup_generals_count", Hash.Create("number", Leaders.Count.ToString("N0"), "maximum", (leaderCapacity + 1).ToString("N0")));
		}
		else
		{
			LeaderCapacityLabel.text = JB.LocWithParams("attack_popup_generals_count", Hash.Create("number", (Leaders.Count + 1).ToString("N0"), "maximum", (leaderCapacity + 1).ToString("N0")));
		}
		ArmyCapacityLabel.text = JB.LocWithParams("attack_popup_troops_count", Hash.Create("number", Troops.Count.ToString("N0"), "maximum", heroCapacity.ToString("N0")));
		ArmyPowerLabel.text = JB.LocWithParams("power_label", Hash.Create("power", num2.ToString("N0")));
		lastPower = (int)num2;
		ArmyHPLabel.text = JB.LocWithParams("attack_popup_hp_label", Hash.Create("number", num.ToString("N0")));
		UpdateAttackButton();
		// Matchmaking shows the select-opponent text a little higher; quest and revenge attacks
		// show the fight text lower.
		if (combatId == null && opponentId == null)
		{
			SelectOpponentButtonLabel.text = JB.Loc("button_label_select_opponent");
			SelectOpponentButtonLabel.transform.localPosition = new Vector3(13f, 9f, 0f);
		}
		else
		{
			SelectOpponentButtonLabel.text = JB.Loc("button_label_fight");
			SelectOpponentButtonLabel.transform.localPosition = new Vector3(13f, -1f, 0f);
		}
		if (HeroSelector != null)
		{
			List<QuestHeroSelectItem> heroSelectItems = HeroSelector.GetHeroSelectItems();
			if (heroSelectItems != null)
			{
				foreach (QuestHeroSelectItem item in heroSelectItems)
				{
					// Items for any assigned hero, including the rented guild leader, are marked
					// selected, and all others are cleared.
					if (Leaders.Contains(item.heroEntityId) || item.heroEntityId == GuildLeader)
					{
						item.SetSelected(true, false);
					}
					else if (Troops.Contains(item.heroEntityId))
					{
						item.SetSelected(true, false);
					}
					else
					{
						item.SetSelected(false, false);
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
	/// True while either list has an open slot.
	/// </summary>
	public bool CanAssignMore()
	{
		return Leaders.Count < leaderCapacity || Troops.Count < heroCapacity;
	}

	/// <summary>
	/// Walks all heroes in Util.HeroSort order and fills open leader slots first, then troop slots,
	/// taking only available and unassigned heroes. Example: 2 leader and 3 troop slots with 6
	/// available heroes puts the first two in Leaders, the next three in Troops, and leaves the
	/// sixth out.
	/// </summary>
	public void AutoFillClicked()
	{
		if (Leaders.Count >= leaderCapacity && Troops.Count >= heroCapacity)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("attack_popup_squad_full_error"), FlyupTextBehavior.ERROR);
			return;
		}
		int num = 0;
		List<EntityPersistentData> heroes = GetHeroes();
		foreach (EntityPersistentData item in heroes)
		{
			if (GameState.Player.IsHeroAvailable(item.EntityId))
			{
				if (Leaders.Count < leaderCapacity)
				{
					if (!Leaders.Contains(item.EntityId) && !Troops.Contains(item.EntityId))
					{
						Leaders.Add(item.EntityId);
						num++;
					}
				}
				else if (Troops.Count < heroCapacity && !Leaders.Contains(item.EntityId) && !Troops.Contains(item.EntityId))
				{
					Troops.Add(item.EntityId);
					num++;
				}
			}
		}
		// num counts heroes added in this pass, so zero means no eligible hero was free.
		if (num <= 0)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("attack_hero_limit"), FlyupTextBehavior.ERROR);
			return;
		}
		refreshLabels();
		refreshTroops();
		refreshLeaders();
	}

	/// <summary>
	/// With no required leaders this is true; with any, every assigned leader, not only the
	/// required ones, must be available.
	/// </summary>
	protected bool RequiredLeadersAreClearForFlight
	{
		get
		{
			bool result = true;
			if (requiredLeaders != null && requiredLeaders.Count > 0)
			{
				foreach (string Leader in Leaders)
				{
					if (!GameState.Player.IsHeroAvailable(Leader))
					{
						result = false;
					}
				}
			}
			return result;
		}
	}

	/// <summary>
	/// The fight buttons are enabled only with at least one hero assigned, all leaders available
	/// when requirements apply, and training wheels off; otherwise every child widget is dimmed to
	/// half grey.
	/// </summary>
	protected void UpdateAttackButton()
	{
		Color color = new Color(1f, 1f, 1f, 1f);
		if (Leaders.Count + Troops.Count > 0 && RequiredLeadersAreClearForFlight && !AreTrainingWheelsOn)
		{
			SelectOpponentButton.isEnabled = true;
			SubButton.isEnabled = true;
		}
		else
		{
			SelectOpponentButton.isEnabled = false;
			SubButton.isEnabled = false;
			color = new Color(0.5f, 0.5f, 0.5f, 1f);
		}
		UIWidget[] componentsInChildren = SelectOpponentButton.gameObject.GetComponentsInChildren<UIWidget>();
		UIWidget[] array = componentsInChildren;
		foreach (UIWidget uIWidget in array)
		{
			uIWidget.color = color;
		}
	}

	/// <summary>
	/// A guild hero goes through the rental flow. Any other hero is toggled: removed if already
	/// assigned, otherwise added to leaders or troops according to State, with an error once both
	/// lists are full.
	/// </summary>
	public void AssignHero(string heroId, int ParentIndex, QuestHeroSelectItem item)
	{
		if (item.isGuildHero)
		{
			targetGuildLeader = item.Digest;
			// Choosing the current rental again does nothing; choosing a different one asks to
			// replace it, and the confirm callback checks coins and runs the out-of-resource flow,
			// which retries SetGuildLeader by name.
			if (!string.IsNullOrEmpty(GuildLeader))
			{
				if (GuildLeader == heroId)
				{
					return;
				}
				OneButtonPopup oneButtonPopup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
				oneButtonPopup.SetupBuy(JB.Loc("rent_hero_replace_title"), JB.Loc("rent_hero_replace_body"), targetGuildLeader.RentalCost.ToString("N0"), new EventDelegate((EventDelegate.Callback)delegate
				{
					if (targetGuildLeader.RentalCost >= GameState.Player.GetResourceValue("e_resource_coin"))
					{
						Dictionary<string, int> dictionary = new Dictionary<string, int>();
						dictionary["e_resource_coin"] = Convert.ToInt32(targetGuildLeader.RentalCost - GameState.Player.GetResourceValue("e_resource_coin"));
						ServiceLocator.UIManager.ShowOutOfResource(dictionary, "rent_a_hero", targetGuildLeader.EntityTemplateId, this, "SetGuildLeader", null);
					}
					else
					{
						SetGuildLeader();
					}
				}), "e_resource_coin");
			}
			else if (targetGuildLeader.RentalCost >= GameState.Player.GetResourceValue("e_resource_coin_capacity") * 0.05)
			{
				OneButtonPopup oneButtonPopup2 = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
				oneButtonPopup2.SetupBuy(JB.Loc("rent_hero_confirm_price_title"), JB.Loc("rent_hero_confirm_price_body"), targetGuildLeader.RentalCost.ToString("N0"), new EventDelegate((EventDelegate.Callback)delegate
				{
					AssignGuildLeader();
				}), "e_resource_coin");
			}
			else
			{
				AssignGuildLeader();
			}
			return;
		}
		if (Leaders.Contains(heroId))
		{
			Leaders.Remove(heroId);
			refreshLabels();
			refreshLeaders();
			return;
		}
		if (Troops.Contains(heroId))
		{
			Troops.Remove(heroId);
			refreshLabels();
			refreshTroops();
			return;
		}
		switch (State)
		{
		case 0:
			Leaders.Add(heroId);
			refreshLabels();
			refreshLeaders();
			break;
		case 1:
			Troops.Add(heroId);
			refreshLabels();
			refreshTroops();
			break;
		default:
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("attack_popup_squad_full_error"), FlyupTextBehavior.ERROR);
			break;
		}
	}

	/// <summary>
	/// Checks coins before hiring; when short, the out-of-resource popup receives the shortfall and
	/// calls this method again by name.
	/// </summary>
	protected void AssignGuildLeader()
	{
		if (GameState.Player.GetResourceValue("e_resource_coin") < targetGuildLeader.RentalCost)
		{
			Dictionary<string, int> dictionary = new Dictionary<string, int>();
			dictionary["e_resource_coin"] = Convert.ToInt32(targetGuildLeader.RentalCost - GameState.Player.GetResourceValue("e_resource_coin"));
			ServiceLocator.UIManager.ShowOutOfResource(dictionary, "rent_a_hero", targetGuildLeader.EntityTemplateId, this, "AssignGuildLeader", null);
		}
		else
		{
			SetGuildLeader();
		}
	}

	/// <summary>
	/// GuildLeader changes only if the guild service reports a successful hire; otherwise nothing
	/// is updated and no message is shown.
	/// </summary>
	protected void SetGuildLeader()
	{
		if (ServiceLocator.Guilds.HireRentalHero(targetGuildLeader))
		{
			GuildLeader = targetGuildLeader.EntityId;
			ServiceLocator.Stats.Count("RentAHero.Hire");
			ServiceLocator.Stats.Purchase("e_resource_hero_rental", "e_resource_coin", Convert.ToInt32(targetGuildLeader.RentalCost));
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("guild_leader_on_defense"), FlyupTextBehavior.DEFAULT);
			refreshLabels();
			refreshLeaders();
		}
	}

	/// <summary>
	/// Returns every owned hero in Util.HeroSort order; AutoFillClicked relies on this order to
	/// decide who becomes a leader.
	/// </summary>
	public List<EntityPersistentData> GetHeroes()
	{
		List<EntityPersistentData> list = new List<EntityPersistentData>();
		foreach (KeyValuePair<string, EntityPersistentData> hero in GameState.Player.Heroes)
		{
			ServiceLocator.EntityTemplates.getEntityTemplateByName(hero.Value.EntityTemplateId, false);
			list.Add(hero.Value);
		}
		list.Sort((EntityPersistentData left, EntityPersistentData right) => Util.HeroSort(left, right));
		return list;
	}

	public void OnHeroChicletClicked(string heroId)
	{
		if (HeroTab.gameObject.activeSelf)
		{
			HeroTab.Set(true, true, true);
			OpenDefaultTab();
		}
		else
		{
			if (heroId == string.Empty)
			{
				return;
			}
			RemoveHero(heroId);
		}
	}

	/// <summary>
	/// Clears the weapon row, resets PvpManager's AttackUnits and AttackUnitData, then walks each
	/// war college: template counts are keyed from the college's shop list, and every stored unit
	/// is counted, added to AttackUnitData, summed into weaponHP and weaponPower, and given a
	/// checked chiclet. Storage slots are summed over all colleges, and each slot left unused gets
	/// an empty chiclet.
	/// </summary>
	protected void setupWeapons()
	{
		CritterChiclets = new List<HeroChiclet>();
		foreach (UnityEngine.Transform childList in CritterScrollPanel.GetChildList())
		{
			CritterScrollPanel.RemoveChild(childList);
			UnityEngine.Object.DestroyImmediate(childList.gameObject);
		}
		// The same dictionary is assigned to PvpManager and kept locally, so the counts below are
		// written straight into PvpManager.AttackUnits.
		Dictionary<string, int> attackUnits = (ServiceLocator.PvpManager.AttackUnits = new Dictionary<string, int>());
		ServiceLocator.PvpManager.AttackUnitData = new Dictionary<string, EntityPersistentData>();
		List<string> list = new List<string>();
		WarColleges = GameState.Map.WarColleges;
		int num = 0;
		int num2 = 0;
		weaponPower = 0.0;
		weaponHP = 0.0;
		numWeaponsStored = 0;
		foreach (EntityPersistentData WarCollege in WarColleges)
		{
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(WarCollege.EntityTemplateId, false);
			PvpCraftingComponent component = entityTemplateByName.GetComponent<PvpCraftingComponent>();
			Dictionary<string, object> extraParams = new Dictionary<string, object>
			{
				{
					"BuildingID",
					WarCollege.EntityId
				}
			};
			foreach (string item in component.Shop)
			{
				if (!attackUnits.ContainsKey(item))
				{
					attackUnits[item] = 0;
				}
				if (list.Contains(item))
				{
					continue;
				}
				ShopComponent component2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(item, false).GetComponent<ShopComponent>();
				if (component2.ShopRequirements.Check("Locked", null, extraParams).Success)
				{
					list.Add(item);
				}
			}
			num += component.StorageSlots;
			foreach (KeyValuePair<string, EntityPersistentData> storedUnit in WarCollege.PvpCrafting.StoredUnits)
			{
				EntityPersistentData value = storedUnit.Value;
				string entityTemplateId = value.EntityTemplateId;
				GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId, false);
				// The increment needs the unit's template to already be a key, set from a shop
				// list processed earlier.
				attackUnits[entityTemplateId]++;
				numWeaponsStored++;
				ServiceLocator.PvpManager.AttackUnitData[value.EntityId] = value;
				Dictionary<string, Dictionary<string, float>> allStats = value.AllStats;
				weaponHP += allStats["MaxHitPoints"]["base"];
				weaponPower += (int)entityTemplateByName2.GetComponent<StatisticsComponent>().GetPower(value);
				AddWeaponChiclet(entityTemplateId, value);
				num2++;
			}
		}
		WeaponCapacityLabel.text = JB.LocWithParams("attack_popup_weapons_count", Hash.Create("number", numWeaponsStored.ToString("N0"), "maximum", num.ToString("N0")));
		// Example: two colleges with 4 slots each and 5 stored units gives 3 empty slots; with 0
		// left over the weapon hint is hidden and units count as fully staffed.
		int num3 = num - numWeaponsStored;
		if (num3 > 0)
		{
			WeaponLabel.gameObject.SetActive(true);
		}
		else
		{
			AreUnitsFullyStaffed = true;
			WeaponLabel.gameObject.SetActive(false);
		}
		num2 = 0;
		for (; num2 < num3; num2++)
		{
			GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
			HeroChiclet component3 = gameObject.GetComponent<HeroChiclet>();
			component3.LabelMode = HeroLabelMode.LevelOnly;
			component3.EmptySlotGO.SetActive(true);
			component3.EmptySlotGO.GetComponent<UISprite>().spriteName = "EmptyArmorySlot";
			CritterChiclets.Add(component3);
			gameObject.GetComponent<UIDragScrollView>().enabled = true;
			gameObject.GetComponent<UIButton>().enabled = true;
			gameObject.GetComponent<BoxCollider>().enabled = true;
			gameObject.GetComponent<UISprite>().enabled = false;
			component3.Border.gameObject.SetActive(false);
			gameObject.GetComponent<UIDragScrollView>().scrollView = CritterScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
			gameObject.name = num2 + "_critter_empty";
			CritterScrollPanel.AddChild(gameObject.transform);
			gameObject.transform.localScale = new Vector3(3f / 4f, 3f / 4f, 1f);
		}
		CritterScrollPanel.Reposition();
	}

	/// <summary>
	/// The level label shows the player's counter for this weapon template plus one, so a counter
	/// value of 2 displays level 3. The chiclet starts checked, matching the unit already placed in
	/// AttackUnitData by setupWeapons.
	/// </summary>
	protected void AddWeaponChiclet(string weaponName, EntityPersistentData data)
	{
		string text = "chiclet_" + weaponName;
		GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
		HeroChiclet component = gameObject.GetComponent<HeroChiclet>();
		component.LabelMode = HeroLabelMode.LevelOnly;
		component.Init(data, false, true, true);
		int num = (int)GameState.Player.GetCounterValue(weaponName + "_level") + 1;
		component.SetLevelLabel(num);
		component.EnableCheckMark();
		CritterChiclets.Add(component);
		gameObject.GetComponent<UIDragScrollView>().enabled = true;
		gameObject.GetComponent<UIDragScrollView>().scrollView = TroopScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
		gameObject.name = text;
		AddWeaponCallback(gameObject, component);
		CritterScrollPanel.AddChild(gameObject.transform);
		gameObject.transform.localScale = new Vector3(3f / 4f, 3f / 4f, 1f);
	}

	/// <summary>
	/// The delegate calls ToggleWeapon by name with the chiclet as its argument; any existing click
	/// handlers are cleared first so a click only toggles.
	/// </summary>
	protected void AddWeaponCallback(GameObject weaponGO, HeroChiclet chiclet)
	{
		EventDelegate eventDelegate = new EventDelegate();
		eventDelegate.target = this;
		eventDelegate.methodName = "ToggleWeapon";
		eventDelegate.parameters[0].value = chiclet;
		if (!weaponGO.HasComponent<UIButton>())
		{
			weaponGO.AddComponent<UIButton>().onClick.Add(eventDelegate);
		}
		else
		{
			weaponGO.GetComponent<UIButton>().onClick.Clear();
			weaponGO.GetComponent<UIButton>().onClick.Add(eventDelegate);
		}
		weaponGO.GetComponent<UIButton>().enabled = true;
		weaponGO.GetComponent<BoxCollider>().enabled = true;
	}

	/// <summary>
	/// Flips the check mark, then reads its new state to add or remove the unit from AttackUnitData
	/// and the weapon totals. Example: unchecking a unit with 400 HP and 120 power lowers the
	/// totals by 400 and 120.
	/// </summary>
	protected void ToggleWeapon(HeroChiclet chiclet)
	{
		if (chiclet == null)
		{
			return;
		}
		EntityPersistentData heroData = chiclet.heroData;
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroData.EntityTemplateId, false);
		Dictionary<string, Dictionary<string, float>> allStats = heroData.AllStats;
		double num = allStats["MaxHitPoints"]["base"];
		int num2 = (int)entityTemplateByName.GetComponent<StatisticsComponent>().GetPower(heroData);
		// activeInHierarchy also depends on parent objects, so the toggle assumes the chiclet's
		// parents are active.
		chiclet.CheckMark.SetActive(!chiclet.CheckMark.activeInHierarchy);
		if (chiclet.CheckMark.activeInHierarchy)
		{
			ServiceLocator.PvpManager.AttackUnitData[heroData.EntityId] = heroData;
			weaponHP += num;
			weaponPower += (double)num2;
		}
		else
		{
			ServiceLocator.PvpManager.AttackUnitData.Remove(heroData.EntityId);
			weaponHP -= num;
			weaponPower -= (double)num2;
		}
		refreshLabels();
	}

	/// <summary>
	/// The squad is saved as the preferred configuration for the next auto-populate; the bottom HUD
	/// comes back only if it was visible at Setup and StartCombat has not cleared the flag.
	/// </summary>
	public override void Close()
	{
		ServiceLocator.PvpManager.SetPreferredAttackConfiguration(Leaders, Troops);
		GameState.SuspendShieldDisplay = false;
		if (ShouldShowBottomHUD)
		{
			ServiceLocator.UIManager.TownHUD.ShowBottomHUD();
		}
		base.Close();
	}

	public override void Cleanup()
	{
		base.Cleanup();
	}

	/// <summary>
	/// Reveals the chiclet at index, binds its click to OnHeroChicletClicked by name, and animates
	/// it from the list item into the matching slot.
	/// </summary>
	private void setHeroChiclet(int index, EntityPersistentData heroData, QuestHeroSelectItem selectedItem)
	{
		HeroChiclet heroChiclet = HeroChiclets[index];
		heroChiclet.gameObject.SetActive(true);
		heroChiclet.Init(heroData, true, false, true);
		heroChiclet.AddButtonCallback(this, "OnHeroChicletClicked");
		heroChiclet.MoveAndScale(selectedItem.HeroChiclet.gameObject, HeroChicletSlots[index].gameObject, new Vector3(3f / 4f, 3f / 4f, 3f / 4f));
	}

	/// <summary>
	/// Newer players with this flag must fill every slot: it is true only while a slot is open and
	/// some unassigned hero is still available.
	/// </summary>
	public bool AreTrainingWheelsOn
	{
		get
		{
			bool result = false;
			if (GameState.Player.HasPVPTrainingWheels)
			{
				if (Leaders.Count < leaderCapacity || Troops.Count < heroCapacity)
				{
					if (HasHeroAvailableToStaff)
					{
						result = true;
					}
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Checks run in order: startedRequest, an empty squad, training wheels, then unavailable
	/// required leaders. Matchmaking then needs both coins and food, other attacks need the
	/// combat's resource; any shortfall opens the out-of-resource flow, which calls this method
	/// again by name. Matchmaking and revenge with an active shield ask before attacking.
	/// </summary>
	public void OnBattleClicked()
	{
		if (startedRequest)
		{
			return;
		}
		int num = Leaders.Count + Troops.Count;
		if (num <= 0)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("pvp_send_heroes"), FlyupTextBehavior.ERROR);
		}
		else if (AreTrainingWheelsOn)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("pvp_send_all_heroes"), FlyupTextBehavior.ERROR);
		}
		else if (!RequiredLeadersAreClearForFlight)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("attack_popup_cant_attack_leader_missing"), FlyupTextBehavior.ERROR);
		}
		else
		{
			if (combatId == null && opponentId == null)
			{
				int cost = GetCost();
				int num2 = (int)GameState.Player.GetResourceValue("e_resource_coin");
				int num3 = cost - num2;
				int num4 = (int)GameState.Player.GetResourceValue("e_resource_food");
				int foodCost = GetFoodCost();
				int num5 = foodCost - num4;
				if (num3 > 0 || num5 > 0)
				{
					Dictionary<string, int> dictionary = new Dictionary<string, int>();
					dictionary["e_resource_coin"] = num3;
					dictionary["e_resource_food"] = num5;
					ServiceLocator.UIManager.ShowOutOfResource(dictionary, "pvp", "matchmaking", this, "OnBattleClicked");
					return;
				}
				// HUD resources are synced before matchmaking.
				ServiceLocator.UIManager.TownHUD.SyncHUD(false);
			}
			else
			{
				string foodResource = GetFoodResource();
				int num6 = (int)GameState.Player.GetResourceValue(foodResource);
				int foodCost2 = GetFoodCost();
				int num7 = foodCost2 - num6;
				if (num7 > 0)
				{
					Dictionary<string, int> dictionary2 = new Dictionary<string, int>();
					dictionary2[foodResource] = num7;
					ServiceLocator.UIManager.ShowOutOfResource(dictionary2, "pvp", "matchmaking", this, "OnBattleClicked");
					return;
				}
			}
			if (combatId == null && GameState.Player.ShieldTimeRemaining > 0)
			{
				PromptToClearShield();
				return;
			}
			startedRequest = true;
			StartCombat();
		}
	}

	/// <summary>
	/// Choosing attack calls ClearShieldAndPVP by name; cancel leaves the popup open.
	/// </summary>
	public void PromptToClearShield()
	{
		OneButtonPopup oneButtonPopup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
		oneButtonPopup.Setup2Buttons(JB.Loc("shield_warn_title"), JB.Loc("shield_warn_body"), "cancel", "attack", this, null, "ClearShieldAndPVP");
	}

	public void ClearShieldAndPVP()
	{
		startedRequest = true;
		StartCombat();
	}

	/// <summary>
	/// The scene change is queued as matchmaking only when there is neither a combat template nor
	/// an opponent, and ShouldShowBottomHUD is cleared so Close does not show the town HUD during
	/// the transition.
	/// </summary>
	public void StartCombat()
	{
		ServiceLocator.UIManager.QueueSceneChange(combatId == null && opponentId == null);
		ShouldShowBottomHUD = false;
		ServiceLocator.PvpManager.SetPreferredAttackConfiguration(Leaders, Troops);
		int num = Leaders.Count + Troops.Count;
		if (combatId != null)
		{
			// The related quest template is stored in session state under AutoPopQuestETID.
			if (!string.IsNullOrEmpty(RelatedQuestEntityTemplateId))
			{
				GameState.Player.SessionState["AutoPopQuestETID"] = RelatedQuestEntityTemplateId;
			}
			killMusic = false;
			ServiceLocator.PvpManager.StartCombat(combatId, Troops, Leaders, GuildLeader, lastPower, AreUnitsFullyStaffed);
		}
		else if (opponentId != null)
		{
			killMusic = false;
			ServiceLocator.PvpManager.RevengePlayer(opponentId, Troops, Leaders, GuildLeader, lastPower, AreUnitsFullyStaffed);
		}
		else
		{
			// The first five leader ids are logged, with empty strings for slots that are not
			// filled.
			string leaderID = string.Empty;
			string leaderID2 = string.Empty;
			string leaderID3 = string.Empty;
			string leaderID4 = string.Empty;
			string leaderID5 = string.Empty;
			if (Leaders.Count > 0)
			{
				leaderID = Leaders[0];
			}
			if (Leaders.Count > 1)
			{
				leaderID2 = Leaders[1];
			}
			if (Leaders.Count > 2)
			{
				leaderID3 = Leaders[2];
			}
			if (Leaders.Count > 3)
			{
				leaderID4 = Leaders[3];
			}
			if (Leaders.Count > 4)
			{
				leaderID5 = Leaders[4];
			}
			ServiceLocator.Stats.Count("pvp", "leader_select", leaderID, leaderID2, leaderID3, leaderID4, leaderID5);
			killMusic = false;
			ServiceLocator.PvpManager.FindPvpOpponent(Troops, Leaders, GuildLeader, AreUnitsFullyStaffed, true);
		}
	}

	/// <summary>
	/// Finds the chiclet whose heroData matches the id, clears the selectedHeroes entry at that
	/// position and hides the chiclet; if no chiclet matches, nothing changes.
	/// </summary>
	public void RemoveHero(string heroID)
	{
		HeroChiclet heroChiclet = null;
		int num = 0;
		foreach (HeroChiclet heroChiclet2 in HeroChiclets)
		{
			if (heroChiclet2 != null && heroChiclet2.heroData != null && heroChiclet2.heroData.EntityId == heroID)
			{
				heroChiclet = heroChiclet2;
				break;
			}
			num++;
		}
		if (!(heroChiclet == null))
		{
			selectedHeroes[num] = null;
			heroChiclet.gameObject.SetActive(false);
			refreshLabels();
			for (int i = 0; i < heroCapacity; i++)
			{
				if (selectedHeroes[i] == null)
				{
					num = i;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Returns true at the first owned hero that is unassigned and available; AreTrainingWheelsOn
	/// uses it to decide whether open slots can still be filled.
	/// </summary>
	public bool HasHeroAvailableToStaff
	{
		get
		{
			foreach (KeyValuePair<string, EntityPersistentData> hero in GameState.Player.Heroes)
			{
				string key = hero.Key;
				if (!Leaders.Contains(key) && !Troops.Contains(key) && GameState.Player.IsHeroAvailable(key))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// A quest with time left opens a rush popup whose confirm calls OnRushQuestConfirmed by name;
	/// with no time left the player is told to collect the hero instead.
	/// </summary>
	public void RushHeroQuest(string heroID)
	{
		RushHeroId = heroID;
		EntityPersistentData heroQuestData = ServiceLocator.HeroManager.GetHeroQuestData(RushHeroId);
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroQuestData.EntityTemplateId, false);
		QuestComponent component = entityTemplateByName.GetComponent<QuestComponent>();
		int timeRemaining = component.GetTimeRemaining(heroQuestData);
		if (timeRemaining > 0)
		{
			ServiceLocator.Stats.Count("ui", "rush_prompt", "quest", heroQuestData.EntityTemplateId);
			RushPopup rushPopup = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup", true, false);
			rushPopup.Setup(JB.Loc("rush_quest_title"), JB.Loc("rush_quest_body"), "OK", this, "OnRushQuestConfirmed", timeRemaining, component.Requirements);
		}
		else
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("collect_hero_quest"), FlyupTextBehavior.DEFAULT);
		}
	}

	public void OnRushQuestConfirmed()
	{
		EntityPersistentData heroQuestData = ServiceLocator.HeroManager.GetHeroQuestData(RushHeroId);
		bool fullOutOfResourcesReturn = false;
		// On failure, only an out-of-resources result opens the purchase flow, priced from the
		// rush deltas for the current time remaining, and that flow retries this method; other
		// failures show nothing.
		if (!ServiceLocator.QuestManager.RushQuest(heroQuestData.EntityId, false, false, null, out fullOutOfResourcesReturn))
		{
			if (fullOutOfResourcesReturn)
			{
				GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroQuestData.EntityTemplateId, false);
				QuestComponent component = entityTemplateByName.GetComponent<QuestComponent>();
				Dictionary<string, object> extraParams = new Dictionary<string, object>
				{
					{
						"timeRemaining",
						component.GetTimeRemaining(heroQuestData)
					}
				};
				Dictionary<string, int> consumeDeltas = component.Requirements.GetConsumeDeltas("Rush", extraParams);
				ServiceLocator.UIManager.ShowOutOfResource(consumeDeltas, "quest_rush", heroQuestData.EntityTemplateId, this, "OnRushQuestConfirmed");
				ServiceLocator.Stats.Count("ui", "rush_fail", "quest", heroQuestData.EntityTemplateId);
			}
		}
		else
		{
			ServiceLocator.Stats.Count("ui", "rush_complete", "quest", heroQuestData.EntityTemplateId);
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("collect_hero_quest"), FlyupTextBehavior.DEFAULT);
		}
	}

	/// <summary>
	/// Same flow as RushHeroQuest, using the hero's recruitment data and recruit requirements.
	/// </summary>
	public void RushHeroRecruit(string heroID)
	{
		RushHeroId = heroID;
		EntityPersistentData heroRecruitmentData = ServiceLocator.HeroManager.GetHeroRecruitmentData(RushHeroId);
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroRecruitmentData.EntityTemplateId, false);
		RecruitmentComponent component = entityTemplateByName.GetComponent<RecruitmentComponent>();
		int timeRemaining = component.GetTimeRemaining(heroRecruitmentData);
		if (timeRemaining > 0)
		{
			RushPopup rushPopup = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup", true, false);
			ServiceLocator.Stats.Count("ui", "rush_prompt", "portal", heroRecruitmentData.EntityTemplateId);
			rushPopup.Setup(JB.Loc("rush_recruitment_title"), JB.Loc("rush_recruitment_body"), "OK", this, "OnRushRecruitConfirmed", timeRemaining, component.RecruitRequirements);
		}
		else
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("collect_hero_recruit"), FlyupTextBehavior.DEFAULT);
		}
	}

	public void OnRushRecruitConfirmed()
	{
		EntityPersistentData heroRecruitmentData = ServiceLocator.HeroManager.GetHeroRecruitmentData(RushHeroId);
		// Any failed rush opens the out-of-resource flow with the rush deltas for the time
		// remaining and retries this method by name.
		if (!ServiceLocator.RecruitmentManager.RushRecruit(heroRecruitmentData.EntityId))
		{
			ServiceLocator.Stats.Count("ui", "rush_fail", "portal", heroRecruitmentData.EntityTemplateId);
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroRecruitmentData.EntityTemplateId, false);
			RecruitmentComponent component = entityTemplateByName.GetComponent<RecruitmentComponent>();
			Dictionary<string, object> extraParams = new Dictionary<string, object>
			{
				{
					"timeRemaining",
					component.GetTimeRemaining(heroRecruitmentData)
				}
			};
			Dictionary<string, int> consumeDeltas = component.RecruitRequirements.GetConsumeDeltas("Rush", extraParams);
			ServiceLocator.UIManager.ShowOutOfResource(consumeDeltas, "portal_rush", heroRecruitmentData.EntityTemplateId, this, "OnRushRecruitConfirmed");
		}
		else
		{
			ServiceLocator.Stats.Count("ui", "rush_complete", "portal", heroRecruitmentData.EntityTemplateId);
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("collect_hero_recruit"), FlyupTextBehavior.DEFAULT);
		}
	}

	public string CurrentEntityTemplateId()
	{
		return null;
	}

	/// <summary>
	/// Returns the live array, not a copy, so callers see later changes to it.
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
}
