/*
 * Drives the town screen's heads-up display. Inspector-assigned widgets show account level,
 * resources, builders, population, shield, quests, events, limited-time offers and scratch cards.
 * SyncHUD is the main refresh: it reads GameState.Player and the ServiceLocator managers, writes
 * labels and visibility flags, and stores resource counts in a pair of caches (Actual, read from
 * the player, and Current, as shown), which UpdateResources either snaps together or animates with
 * iTween. Update re-runs UpdateTickers once per client second for countdowns, while the On*
 * handlers open popups or fade in tooltips that HideToolTip closes. ShowHud, HideHud and PrepHud
 * toggle the containers and the panel alpha.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Most methods use the public widget fields without null checks, so each must be assigned in the
/// inspector. The exceptions are ScratchRoot, FreeItemsAvailableLabel and ShieldTimeRemainingLabel,
/// which are tested before use.
/// </summary>
public class TownHUD : MonoBehaviour
{
	// HUD Components ////////////////////////////////////////////////////

	// UI Object Groups
	public HUDSubmenu		Submenu;
	/// <summary>
	/// DisableFx stops all of these particle systems, but EnableFx restarts only those whose
	/// GameObject is active.
	/// </summary>
	public ParticleSystem[]	ParticleFx;
	/// <summary>
	/// SyncHUD hides this while the first-time-user HUD is in use and shows it again once the
	/// player no longer qualifies for that HUD.
	/// </summary>
	public GameObject		AccountLevelRoot;

	// Account Level
	public UILabel			AccountLevel;
	public UIProgressBar	AccountXPBar;

	// Soft Currency
	public GameObject    	CoinIcon;
	public UIProgressBar 	CoinBar;
	public UILabel       	CoinLabel;
	public UILabel			CoinCapLabel;
	public GameObject    	CoinRootGO;
	protected double		CurrentCoinValue;	// Cached value that will only be updated after visual representation is
	protected double		ActualCoinValue; 		// updated by syncing to this value

	// Population Limit
	public GameObject	PopulationRoot;
	public UILabel		LevelLabel;
	public UILabel		PopulationLabel;
	public UIProgressBar LevelBar;

	// Builder Limit
	public GameObject	BuilderRoot;
	public UILabel		BuildersLabel;
	public GameObject	BuildersBtnPlus;
	/// <summary>
	/// Vertical spacing between stacked event icons, also used to place the offer block under them.
	/// For example, three events sit at y 0, -90 and -180, and the offer is pushed 270 units below
	/// EventsRoot.
	/// </summary>
	protected const float ICON_GAP = 90f;

	// Material
	public GameObject    	MaterialIcon;
	public UIProgressBar 	MaterialBar;
	public UILabel       	MaterialLabel;
	public UILabel			MaterialCapLabel;
	public GameObject    	MaterialRootGO;
	protected double		CurrentMatsValue;
	protected double		ActualMatsValue;

	// Food
	public GameObject		FoodIcon;
	public UIProgressBar	FoodBar;
	public UILabel			FoodLabel;
	public UILabel			FoodCapLabel;	// Food cap
	public GameObject		FoodRootGO;
	protected double		CurrentFoodValue;
	protected double		ActualFoodValue;

	// PvP Shield
	public GameObject		ShieldRootGO;
	public GameObject		ShieldIcon;
	public UILabel			ShieldTimeRemainingLabel;
	public GameObject		ShieldToolTipGO;
	public UILabel			ShieldToolTipTitleLabel;
	public UILabel			ShieldToolTipDetailsLabel;

	// Shop
	public UIButton 	ShopButton;

	public UILabel   FreeItemsAvailableLabel;
	public GameObject	FreeItemsAvailableGO;

	public UIButton	BuildButton;

	// Quests
	public UIButton 	QuestButton;
	public GameObject 	QuestNotStartedButton;
	public GameObject	QuestProgressButton;
	public GameObject	QuestCompleteButton;
	public UILabel		QuestTimeLabel;
	public UIProgressBar QuestProgressBar;
	public GameObject[]	QuestPlusIcons;

	// PvP
	public UIButton		PvpButton;

	// Hero Mgmt
	public UIButton		HeroesButton;

	public UIButton	PvpLeaderboardButton;
	public UILabel	PvpLeaderboardLabel;
	public GameObject PVPSettingsButton;
	public GameObject GearNotifIcon;

	public GameObject AllianceButtonGO;

	public UILabel AllianceLabel;
	public GameObject GuildNoMembershipGO;
	public GuildSigil Sigil;
	public GameObject GuildBannerGO;

	// Emergencies
	public GameObject EventsRoot;
	public GameObject PVPAvailableBadgeGO;
	public UILabel PVPAvailableCountLabel;

	// ToolTips
	public GameObject	ArchonToolTipGO;
	public UILabel		ArchonTooltipValue;
	public UILabel		ArchonTooltipHarvesterValue;
	public UILabel		ArchonTooltipProtectedValue;
	public UILabel		ArchonTooltipRateValue;

	public GameObject	CoinToolTipGO;
	public UILabel		CoinTooltipValue;
	public UILabel		CoinTooltipHarvesterValue;
	public UILabel		CoinTooltipProtectedValue;
	public UILabel		CoinTooltipRateValue;

	public GameObject	FoodToolTipGO;
	public UILabel		FoodToolTipValue;
	public UILabel		FoodTooltipHarvesterValue;
	public UILabel		FoodToolRipRateValue;

	public GameObject	PopulationToolTipGO;
	public UILabel		PopulationToolTipTotal;
	public UILabel		PopulationToolTipOccupied;
	public UILabel		PopulationToolTipStrength;
	public UILabel		PopulationToolTipAgility;
	public UILabel		PopulationToolTipIntellect;

	public GameObject	BuildersToolTipGO;
	public UILabel		BuildersToolTipFree;
	public UILabel		BuildersToolTipBusy;
	public UILabel		BuildersToolTipTotal;

	public GameObject	InfluenceToolTipGO;
	public UILabel		InfluenceToolTipXPNeeded;

	// Limited Time Offers
	public GameObject 	LTORootGO;
	public UILabel		LTONameLabel;
	public UILabel		LTOTimerLabel;
	public UISprite		LTONameBackground;
	public GameObject	LTOHeaderRootGO;
	public GameObject	LTOIconRootGO;

	public GameObject ToolTipInterceptorGO;

	public UISprite  BuildingTab;
	public UILabel   BuildingAvailableLabel;
	public GameObject BuildingGlow;
	public GameObject BuildingAvailableGO;

	public UILabel   QuestAvailableCountLabel;
	public GameObject QuestAvailableLabelGO;
	public UILabel   QuestAvailableCountInProgressLabel;
	public GameObject QuestAvailableInProgressLabelGO;

	public GameObject PremiumRoot;
	public UIButton   PremiumButton;
	public UILabel    PremiumLabel;
	protected double CurrentPremiumValue;	// Cached value that will only be updated after visual representation is
	protected double ActualPremiumValue; 		// updated by syncing to this value

	public UISprite   	ScratchRoot;
	public UILabel		ScratchKeyLabel;
	public UILabel		ScratchTimeLabel;
	public UIProgressBar	ScratchProgress;

	public GameObject	FeedbackButton;

	public Tooltip HintTooltip;

	public GameObject BottomLeftContainer;
	public GameObject BottomRightContainer;
	public GameObject TopLeftContainer;
	public GameObject TopRightContainer;
	public GameObject TopCenterContainer;

	public GameObject DevSettingsButton;
	public UILabel UserName;

	public UILabel VersionLabel;

	/// <summary>
	/// When set, only ShowHud is blocked. HideHud and PrepHud ignore this flag.
	/// </summary>
	[NonSerialized] public bool BlockShow;

	// HUD State
	protected bool	 CoinTipVisible;
	protected bool	 ArchonTipVisible;
	protected bool	 FoodTipVisible;
	protected bool   ShieldTipVisible;
	protected bool   PopulationTipVisible;
	protected bool   BuildersTipVisible;
	protected bool	 InfluenceTipVisible;

	protected double	 nextUpdateTime;
	protected double	 nextUpdateQuestTime;

	/// <summary>
	/// True between ShowHud and the next HideHud or PrepHud. While it is false, SyncHUD forces
	/// immediate updates and keeps the submenu hidden.
	/// </summary>
	[NonSerialized] public bool	 isVisible;
	/// <summary>
	/// Set by Pause and cleared by Resume. While set, it blocks both SyncHUD and the
	/// once-per-second tickers in Update.
	/// </summary>
	protected bool	 isPaused;
	/// <summary>
	/// Instance of the first-time-user HUD prefab. SyncHUD creates it on demand and destroys it
	/// once the player qualifies for the normal account level display.
	/// </summary>
	protected GameObject FTUEHud;

	/// <summary>
	/// Event ids last rendered into EventsRoot, in display order. The fresh list is compared
	/// against this so icons are rebuilt only when the list or its order changes.
	/// </summary>
	protected List<string> currentEvents = new List<string>();

	/// <summary>
	/// Refreshed by UpdateTickers and read by OnShieldClicked to choose between the active and
	/// inactive tooltip text.
	/// </summary>
	protected bool hasShield = false;

	/// <summary>
	/// The offer whose icon was last loaded. It lets UpdateLTO record an impression and load an
	/// icon only once per offer, and lets UpdateLTOTimeLeft tick only the offer actually on screen.
	/// </summary>
	protected LimitedTimeOfferComponent LastRenderedLTO;

	// Pause/UnPause functions
	public	void		Pause()
	{
		isPaused = true;
	} // Pause

	public	void		Resume()
	{
		isPaused = false;
	} // Resume

	/// <summary>
	/// Full refresh from player state, which returns early when inactive, paused, or mid scene
	/// transition unless immediate is set. InternalUpdate runs first so the Actual resource values
	/// are fresh before UpdateResources, near the end, compares or copies them.
	/// </summary>
	public void SyncHUD(bool immediate=false)
	{
		if(!gameObject.activeSelf || (!immediate && ServiceLocator.SceneManager.IsSceneTransitioning) || isPaused)
			return;

		// A hidden HUD has nothing to animate, so values snap instead of tweening; this forced
		// flag is also what UpdateResources receives below.
		if(!isVisible)
			immediate = true;

		InternalUpdate(immediate);

		UpdateTickers();

		if(!string.IsNullOrEmpty(GameState.Player.ScreenName))
			this.UserName.text = GameState.Player.ScreenName;

		// The first-time-user HUD replaces the account level display for players below level 2 who
		// are neither flagged for nor signed into the platform gaming network. The second test is
		// the exact negation of that condition, so the last branch is reached only when the HUD
		// already exists and the player still qualifies; there it reactivates the HUD after
		// FinishHide deactivated it.
		if(FTUEHud == null && GameState.Player.AccountLevel < 2 && PlayerPrefs.GetString("ShouldPlatformAuth") != "TRUE" && !ServiceLocator.PlatformGamingNetworkManager.IsAuthenticated())
		{
			FTUEHud = ServiceLocator.ResourceCache.FetchPrefabFromDisk("FTUEHUD");
			gameObject.AddChild(FTUEHud);
			FTUEHud.transform.localScale = Vector3.one;
			FTUEHud.GetComponent<FTUEHud>().Init();
			AccountLevelRoot.SetActive(false);
		}
		else if(GameState.Player.AccountLevel >= 2 || PlayerPrefs.GetString("ShouldPlatformAuth") == "TRUE" || ServiceLocator.PlatformGamingNetworkManager.IsAuthenticated())
		{
			AccountLevelRoot.SetActive(true);
			if(FTUEHud != null)
				Destroy(FTUEHud);
		}
		else
		{
			if(FTUEHud != null)
				FTUEHud.SetActive(true);
		}

		// Update the values that we don't do a transition for
		PvpLeaderboardLabel.text = GameState.Player.GetResourceValue("e_resource_pvp_trophy").ToString("N0");

		int population = GameState.Player.Heroes.Count;
		var maxPopulation = GameState.Player.GetCounterValue("PopulationMax");
		// Heroes owned over the population counter, for example 7 heroes with a max of 10 shows
		// 7/10.
		PopulationLabel.text = population.ToString() + "/" + maxPopulation.ToString();

		int currUpgradingCount = GameState.Map.CurrentlyUpgradingCount;
		int maxBuilders = (int)GameState.Player.GetResourceValue("e_resource_builders");
		// Free builders over total builders. With 3 builders and 1 upgrade underway, this shows
		// 2/3.
		BuildersLabel.text = (maxBuilders - currUpgradingCount).ToString() + "/" + maxBuilders.ToString();

		// Determine if HUD options should be enabled
		Submenu.gameObject.SetActive(GameState.Player.CanSeeSubmenu && isVisible);

		UpdateQuestButtons();

		AllianceButtonGO.SetActive(false);

		PvpLeaderboardButton.gameObject.SetActive(GameState.Player.HasRegisteredForPVP);
		PvpLeaderboardLabel.gameObject.SetActive(GameState.Player.HasRegisteredForPVP);
		ShieldRootGO.SetActive(GameState.Player.HasRegisteredForPVP);

		UpdateLTO();

		PvpButton.gameObject.SetActive(GameState.Player.CanSeePVP);
		// The button appears once PvP is visible to the player but is only clickable after
		// registration, because IsPvpAvailable mirrors HasRegisteredForPVP.
		PvpButton.isEnabled = IsPvpAvailable;

		ShopButton.gameObject.SetActive(GameState.Player.CanSeeShop);

		// PvP Badge
		int pvpMatchesAvailable = GameState.Player.GetNumberOfPVPMatchesAvailable();
		// The badge appears only for a positive match count; zero or fewer hides it without
		// touching the label.
		if (pvpMatchesAvailable > 0)
		{
			PVPAvailableCountLabel.text = pvpMatchesAvailable.ToString("N0");
			PVPAvailableBadgeGO.SetActive(true);
		}
		else
		{
			PVPAvailableBadgeGO.SetActive(false);
		}

		// Check scratch card HUD
		if(ScratchRoot != null && ScratchRoot.gameObject.activeSelf && GameState.Player.ScratchCard != null && !string.IsNullOrEmpty(GameState.Player.ScratchCard.ScratchCardETID))
		{
			// The card template decides the key type. A card whose Purchase requirement consumes
			// premium keys is treated as premium; any other card is basic.
			GameObject scratchCardTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.ScratchCard.ScratchCardETID);
			ScratchCardComponent sc = scratchCardTemplate.GetComponent<ScratchCardComponent>();

			// Determine if looking at premium or normal scratch key
			string scratchKey = "e_resource_scratch_key_basic";
			if(sc.Requirements.GetConsumeAmounts("Purchase").ContainsKey("e_resource_scratch_key_premium"))
			{
				scratchKey = "e_resource_scratch_key_premium";
			}

			// Seconds left in the card's one-day window: StartTime plus 86400, minus the projected
			// server time converted from milliseconds. A card started 3600 seconds ago leaves
			// 82800.
			double timerExpires = GameState.Player.ScratchCard.StartTime + 86400 - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0;
			// ScratchKeyLabel is non-empty only when SetupScratch found keys. Here it still holds
			// the text from the previous SetupScratch call, since this method runs SetupScratch
			// further down.
			if(ScratchKeyLabel.text != string.Empty && timerExpires > 0 && GameState.Player.ScratchCard.Scratches < MasterTuningComponent.Instance.BaseScratches)
			{
				ScratchTimeLabel.text = JB.Loc("scratch_ready");
				ScratchProgress.value = 0;
			}
			// Show timer until key arrives
			else if(timerExpires >= 0 &&
			   GameState.Player.ScratchCard.Scratches < MasterTuningComponent.Instance.BaseScratches &&
			   (scratchKey != "e_resource_scratch_key_basic" || GameState.Player.GetCounterValue("pvp_daily_wins") >= MasterTuningComponent.Instance.ScratchPVPWins)
			   )
			{
				ScratchTimeLabel.text = Util.FormatTime(timerExpires, true, false);
				ScratchProgress.value = 0;
			}
			// Player hasn't won enough PVP matches
			else if(scratchKey == "e_resource_scratch_key_basic" && GameState.Player.GetCounterValue("pvp_daily_wins") < MasterTuningComponent.Instance.ScratchPVPWins)
			{
				// Basic cards wait on daily PvP wins. For example, 2 wins out of a required 5
				// shows 2/5 and fills the bar to 0.4.
				ScratchTimeLabel.text = GameState.Player.GetCounterValue("pvp_daily_wins").ToString() + "/" + MasterTuningComponent.Instance.ScratchPVPWins;
				ScratchProgress.value = (float)GameState.Player.GetCounterValue("pvp_daily_wins") / MasterTuningComponent.Instance.ScratchPVPWins;
			}
			else
			{
				// Reached when the window has closed or the base scratch allowance is used up; the
				// label then depends only on the key type.
				if(scratchKey == "e_resource_scratch_key_basic")
				{
					ScratchTimeLabel.text = JB.Loc("event_over");
				}
				else
				{
					ScratchTimeLabel.text = JB.Loc("quest_campaign_event_label");
				}
				ScratchProgress.value = 0;
			}
		}

		// Outside the editor and dev environment, each child sprite of the button gets alpha
		// 1/255. The button stays active but is practically invisible.
		if(GameConstants.ENABLE_DEV_PANEL)
		{
			DevSettingsButton.SetActive(true);

			if(GameConstants.isEditor || GameEnvironment.ENVIRONMENT == "dev")
			{
				DevSettingsButton.SetActive(true);
			}
			else
			{
				DevSettingsButton.SetActive(true);

				List<GameObject> children = DevSettingsButton.GetAllChildren();
				foreach(GameObject child in children)
				{
					UISprite sprite = child.GetComponent<UISprite>();
					sprite.alpha = 1.0f/255.0f;
				}
			}
		}
		else
		{
			DevSettingsButton.SetActive(false);
		}

		if(GameState.Player.ScratchCard != null && ScratchRoot != null)
		{
			// A StartTime above zero means a card is running, so the widget is shown. Otherwise it
			// is hidden, and from guildhall level 3 the player is asked to look for a new card.
			if(GameState.Player.ScratchCard.StartTime > 0)
			{
				SetupScratch();
				ScratchRoot.gameObject.SetActive(true);
			}
			else
			{
				ScratchRoot.gameObject.SetActive(false);
				if(GameState.Player.GuildhallLevel >= 3)
				{
					GameState.Player.CheckForNewScratchCard();
				}
			}
		}
		else if(ScratchRoot != null)
		{
			ScratchRoot.gameObject.SetActive(false);
		}

		// These roots follow the player's unlock flags on every sync, so unlocking a feature shows
		// its widget on the next refresh.
		PopulationRoot.SetActive(GameState.Player.CanSeePopulation);
		BuildersBtnPlus.SetActive(GameState.Player.CanSeeBuildersUpsell);
		FoodRootGO.SetActive(GameState.Player.CanSeeFood);

		UpdateRegenShopItemsAvailable();
		UpdateBuildingsAvailable();
		// Receives the immediate flag, which may have been forced true above while the HUD is
		// hidden.
		UpdateResources(immediate);

		// Populate Events
		if (GameState.Player.CanSeeEvents)
		{
			// Icons are rebuilt only when the live list changed; otherwise the existing icons and
			// their timers are left in place.
			GetCurrentEvents();
		}	
		else
		{
			EventsRoot.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the current limited-time offer when PvP is visible and the offer can be bought. The
	/// block sits under the event icons, or at a fixed height when there are none, and its header
	/// and background shift for names that wrap onto a second line.
	/// </summary>
	public void UpdateLTO()
	{
		if(GameState.Player.CanSeePVP)
		{
			if(ServiceLocator.LtoManager.CurrentOffer != null && ServiceLocator.LtoManager.CurrentOffer.CanBePurchased)
			{
				LTORootGO.SetActive(true);
				LTONameLabel.text = ServiceLocator.LtoManager.CurrentOffer.LtoName;

				// The line count is one plus the number of newlines in the label's processed text.
				// Any count above one takes the taller layout: a 37-unit background with the
				// header raised to 15.
				int lines = 1 + LTONameLabel.processedText.CountNewlines();
				if(lines > 1)
				{
					// With events showing, the offer sits below the last icon. For example,
					// EventsRoot at y -100 with 2 icons puts a two-line offer at -100 - 180 - 12 =
					// -292.
					if(EventsRoot.activeSelf)
					{
						// There are events in the list- turn offers back on
						LTORootGO.transform.setLocalY(EventsRoot.transform.localPosition.y + (EventsRoot.transform.childCount * -ICON_GAP) - 12f);
					}
					else
					{
						LTORootGO.transform.setLocalY(-147f);
					}
					LTOHeaderRootGO.transform.setLocalY(15f);
					LTONameBackground.SetHeight(37);
				}
				else
				{
					if(EventsRoot.activeSelf)
					{
						// There are events in the list- turn offers back on
						LTORootGO.transform.setLocalY(EventsRoot.transform.localPosition.y + (EventsRoot.transform.childCount * -ICON_GAP));
					}
					else
					{
						LTORootGO.transform.setLocalY(-135f);
					}
					LTOHeaderRootGO.transform.setLocalY(5f);
					LTONameBackground.SetHeight(18);
				}

				// Only a newly chosen offer is recorded as offered and has its icon loaded, so
				// repeated syncs neither log it again nor add more icons.
				if(ServiceLocator.LtoManager.CurrentOffer != LastRenderedLTO)
				{
					ServiceLocator.LtoManager.RecordLTOOffered(ServiceLocator.LtoManager.CurrentOffer);
					LastRenderedLTO = ServiceLocator.LtoManager.CurrentOffer;
					AssetComponent ac = LastRenderedLTO.GetComponent<AssetComponent>();

					// The icon arrives through a callback, and a null result leaves the icon root
					// empty. A loaded icon is parented, centred, set to 70 units wide with its
					// height following the aspect ratio, and drawn at depth 10.
					ServiceLocator.ResourceCache.Create(ac.Icon, LTOIconRootGO, 
						delegate(GameObject icon)
						{
							if(icon != null)
							{
								LTOIconRootGO.AddChild(icon);
								icon.transform.localPosition = Vector3.zero;
								icon.transform.localScale = Vector3.one;
								icon.transform.localPosition = Vector3.zero;
								icon.GetComponent<UIWidget>().keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
								icon.GetComponent<UIWidget>().SetWidth(70);
								icon.GetComponent<UIWidget>().depth = 10;
							}
						}
					);

					// Fills the timer right away, because LastRenderedLTO now matches the current
					// offer, which is the condition UpdateLTOTimeLeft checks.
					UpdateLTOTimeLeft();
				}
			}
			else
			{
				LTORootGO.SetActive(false);
			}
		}
		else
		{
			LTORootGO.SetActive(false);
		}
	}

	/// <summary>
	/// Runs from every ticker pass and ticks only the offer already rendered. Once that offer can
	/// no longer be bought, the block is hidden and the manager picks again; the next UpdateLTO
	/// shows the result if it can be bought.
	/// </summary>
	public void UpdateLTOTimeLeft()
	{
		if(LTOIconRootGO.activeSelf && ServiceLocator.LtoManager.CurrentOffer != null && ServiceLocator.LtoManager.CurrentOffer == LastRenderedLTO)
		{
			if(ServiceLocator.LtoManager.CurrentOffer.CanBePurchased)
			{
				LTOTimerLabel.text = ServiceLocator.LtoManager.CurrentOffer.TimeLeftLabel;
			}
			else
			{
				LTORootGO.SetActive(false);
				ServiceLocator.LtoManager.PrioritizeAndPickLTO();
			}
		}
	}

	/// <summary>
	/// Opens the details popup for whatever offer is current at click time, not necessarily the one
	/// last rendered.
	/// </summary>
	public void OnLTOClicked()
	{
		LTODetailsPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<LTODetailsPopup>("LTOPopup", true);
		popup.Setup(ServiceLocator.LtoManager.CurrentOffer);
	}

	/// <summary>
	/// Writes the food count and cap using NGUI color tags. The highlight tag is chosen by
	/// comparing the cap to the cached CurrentFoodValue, not the passed value. Since StartFoodSync
	/// sets that cache as the tween begins, the color reflects the tween's target throughout; with
	/// a cap of 1000 and 1200 cached, the count is highlighted.
	/// </summary>
	public void UpdateFoodLabel(double value)
	{
		int foodCap = (int)GameState.Player.GetResourceValue("e_resource_food_capacity");
		if(foodCap < CurrentFoodValue)
		{
			FoodLabel.text = "[FFEF6B]" + value.ToString("N0") + "[FFFFFF]/" + foodCap;
		}
		else
		{
			FoodLabel.text = value.ToString("N0") + "[FFFFFF]/" + foodCap;
		}
	}

	/// <summary>
	/// Each resource tooltip handler plays the click sound, fades its panel in over 0.25 s, marks
	/// it visible for HideToolTip, and fills localized lines with N0-formatted amounts. The amounts
	/// are read once at click time and do not change while the tooltip stays open.
	/// </summary>
	public void OnCoinHUDClicked()
	{
		ServiceLocator.SoundManager.ButtonClick();
		TweenUtil.FadeIn(CoinToolTipGO, 0.25f);
		CoinTipVisible = true;
		CoinTooltipValue.text = JB.LocWithParams("hud_tool_tip_gold_storage", Hash.Create("amount", GameState.Player.GetResourceValue("e_resource_coin").ToString("N0")));
		CoinTooltipHarvesterValue.text = JB.LocWithParams("hud_tool_tip_gold_mine", Hash.Create("amount", GameState.Player.GetResourceValueInProducers("e_resource_coin").ToString("N0")));
		CoinTooltipProtectedValue.text = JB.LocWithParams("hud_tool_tip_gold_protected", Hash.Create("amount", GameState.Player.GetTotalResourcesProtected("e_resource_coin").ToString("N0")));
		CoinTooltipRateValue.text = JB.LocWithParams("hud_tool_tip_gold_rate", Hash.Create("amount", GameState.Player.GetTotalResourceProductionRatePerHour("e_resource_coin").ToString("N0")));
	}

	public void OnFoodHUDClicked()
	{
		ServiceLocator.SoundManager.ButtonClick();
		TweenUtil.FadeIn(FoodToolTipGO, 0.25f);
		FoodTipVisible = true;
		FoodToolTipValue.text = JB.LocWithParams("hud_tool_tip_food_total", Hash.Create("amount", GameState.Player.GetResourceValue("e_resource_food").ToString("N0")));
		FoodTooltipHarvesterValue.text = JB.LocWithParams("hud_tool_tip_food_farm", Hash.Create("amount", GameState.Player.GetResourceValueInProducers("e_resource_food").ToString("N0")));
		FoodToolRipRateValue.text = JB.LocWithParams("hud_tool_tip_food_rate", Hash.Create("amount", GameState.Player.GetTotalResourceProductionRatePerHour("e_resource_food").ToString("N0")));
	}
		
	public void OnArchonHUDClicked()
	{
		ServiceLocator.SoundManager.ButtonClick();
		TweenUtil.FadeIn(ArchonToolTipGO, 0.25f);
		ArchonTipVisible = true;
		ArchonTooltipValue.text = JB.LocWithParams("hud_tool_tip_archon_storage", Hash.Create("amount", GameState.Player.GetResourceValue("e_resource_upgradematerials").ToString("N0")));
		ArchonTooltipHarvesterValue.text = JB.LocWithParams("hud_tool_tip_archon_well", Hash.Create("amount", GameState.Player.GetResourceValueInProducers("e_resource_upgradematerials").ToString("N0")));
		ArchonTooltipProtectedValue.text = JB.LocWithParams("hud_tool_tip_archon_protected", Hash.Create("amount", GameState.Player.GetTotalResourcesProtected("e_resource_upgradematerials").ToString("N0")));
		ArchonTooltipRateValue.text = JB.LocWithParams("hud_tool_tip_archon_rate", Hash.Create("amount", GameState.Player.GetTotalResourceProductionRatePerHour("e_resource_upgradematerials").ToString("N0")));
	}

	/// <summary>
	/// The text depends on hasShield as last set by UpdateTickers, so it can be up to a second
	/// behind the actual shield state.
	/// </summary>
	public void OnShieldClicked()
	{
		ServiceLocator.SoundManager.ButtonClick();
		TweenUtil.FadeIn(ShieldToolTipGO, 0.25f);
		ShieldTipVisible = true;
		if(hasShield)
		{
			ShieldToolTipTitleLabel.text = JB.Loc("hud_tool_tip_shield_title");
			ShieldToolTipDetailsLabel.text = JB.Loc("hud_tool_tip_shield_desc");
		}
		else
		{
			ShieldToolTipTitleLabel.text = JB.Loc("hud_tool_tip_shield_inactive_title");
			ShieldToolTipDetailsLabel.text = JB.Loc("hud_tool_tip_shield_inactive_desc");
		}
	}

	public void OnPopulationClicked()
	{
		ServiceLocator.SoundManager.ButtonClick();
		TweenUtil.FadeIn(PopulationToolTipGO, 0.25f);
		PopulationTipVisible = true;
		// Total is shown as owned over maximum, both N0-formatted, inside a single localized
		// amount parameter.
		PopulationToolTipTotal.text = JB.LocWithParams("hud_tool_tip_population_total", Hash.Create("amount", GameState.Player.Heroes.Count.ToString("N0") + "/" + GameState.Player.GetCounterValue("PopulationMax").ToString("N0")));
		PopulationToolTipOccupied.text = JB.LocWithParams("hud_tool_tip_population_occupied", Hash.Create("amount", ServiceLocator.HeroManager.GetTotalOccupiedHeroes().ToString("N0")));
		PopulationToolTipStrength.text = JB.LocWithParams("hud_tool_tip_population_strength", Hash.Create("amount", ServiceLocator.HeroManager.GetTotalHeroesOfType("Strength").ToString("N0")));
		PopulationToolTipAgility.text = JB.LocWithParams("hud_tool_tip_population_agility", Hash.Create("amount", ServiceLocator.HeroManager.GetTotalHeroesOfType("Agility").ToString("N0")));
		PopulationToolTipIntellect.text = JB.LocWithParams("hud_tool_tip_population_intellect", Hash.Create("amount", ServiceLocator.HeroManager.GetTotalHeroesOfType("Intellect").ToString("N0")));
	}

	public void OnBuildersClicked()
	{
		ServiceLocator.SoundManager.ButtonClick();
		TweenUtil.FadeIn(BuildersToolTipGO, 0.25f);
		BuildersTipVisible = true;
		int currUpgradingCount = GameState.Map.CurrentlyUpgradingCount;
		int maxBuilders = (int)GameState.Player.GetResourceValue("e_resource_builders");
		// Same free-builder arithmetic as the HUD label in SyncHUD: total minus upgrades currently
		// running.
		BuildersToolTipFree.text = JB.LocWithParams("hud_tool_tip_builders_free", Hash.Create("amount", (maxBuilders - currUpgradingCount).ToString("N0")));
		BuildersToolTipBusy.text = JB.LocWithParams("hud_tool_tip_builders_busy", Hash.Create("amount", currUpgradingCount.ToString("N0")));
		BuildersToolTipTotal.text = JB.LocWithParams("hud_tool_tip_builders_total", Hash.Create("amount", maxBuilders.ToString("N0")));
	}

	public void OnInfluenceClicked()
	{
		ServiceLocator.SoundManager.ButtonClick();
		TweenUtil.FadeIn(InfluenceToolTipGO, 0.25f);
		InfluenceTipVisible = true;
		// Update the "XP Needed" text
		int currentXp = (int)GameState.Player.GetResourceValue("e_resource_accountxp");
		int playerLevel = ServiceLocator.GrowthCurveManager.GetCurrentAccountLevel(currentXp);
		int xpRequiredToNextLevel = ServiceLocator.GrowthCurveManager.GetXpRequiredForAccountLevel(playerLevel + 1);
		int xpDifference = xpRequiredToNextLevel - currentXp;
		InfluenceToolTipXPNeeded.text = JB.LocWithParams("hud_tool_tip_influence_xp_needed", Hash.Create("amount", xpDifference.ToString("N0")));
	}

	public void OnIntercepterClicked()
	{
		ServiceLocator.SoundManager.ButtonClick();
		HideToolTip();
	}

	/// <summary>
	/// Fades out every tooltip whose flag is set and clears those flags. On an inactive HUD it
	/// returns at once, leaving the flags set, so those tooltips are closed by a later call made
	/// while the HUD is active.
	/// </summary>
	public void HideToolTip()
	{
		if(!gameObject.activeSelf) return;

		if(CoinTipVisible)
		{
			CoinTipVisible = false;
			TweenUtil.FadeOut(CoinToolTipGO, 0.25f);
		}
		if(FoodTipVisible)
		{
			FoodTipVisible = false;
			TweenUtil.FadeOut(FoodToolTipGO, 0.25f);
		}
		if(ArchonTipVisible)
		{
			ArchonTipVisible = false;
			TweenUtil.FadeOut(ArchonToolTipGO, 0.25f);
		}
		if(ShieldTipVisible)
		{
			ShieldTipVisible = false;
			TweenUtil.FadeOut(ShieldToolTipGO, 0.25f);
		}
		if(PopulationTipVisible)
		{
			PopulationTipVisible = false;
			TweenUtil.FadeOut(PopulationToolTipGO, 0.25f);
		}
		if(BuildersTipVisible)
		{
			BuildersTipVisible = false;
			TweenUtil.FadeOut(BuildersToolTipGO, 0.25f);
		}
		if(InfluenceTipVisible)
		{
			InfluenceTipVisible = false;
			TweenUtil.FadeOut(InfluenceToolTipGO, 0.25f);
		}
	}

	/// <summary>
	/// Badge showing the count of free regenerating shop items. The whole update is skipped when
	/// the label is not assigned.
	/// </summary>
	protected void UpdateRegenShopItemsAvailable()
	{
		if(FreeItemsAvailableLabel != null)
		{
			int shopRegenItemCount = ServiceLocator.ShopManager.TotalRegenItemsCount();
			if(shopRegenItemCount > 0)
			{
				FreeItemsAvailableLabel.text = shopRegenItemCount.ToString("N0");
				FreeItemsAvailableGO.SetActive(true);
			}
			else
			{
				FreeItemsAvailableGO.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Highlights the build tab when buildings are waiting to be placed. The new tint is copied
	/// into the button's defaultColor and applied, so the button's own color transitions return to
	/// this tint rather than to an older one.
	/// </summary>
	protected void UpdateBuildingsAvailable()
	{
		int countToPlace = ServiceLocator.ShopManager.TotalBuildingsAvailableForPlacement();

		if(countToPlace > 0)
		{
			BuildingAvailableLabel.text = countToPlace.ToString("N0");
			BuildingAvailableGO.SetActive(true);
			BuildingTab.color = new Color (0, 44 / 255.0f, 96 / 255.0f, 1);
			BuildingGlow.SetActive(true);
		}
		else
		{
			BuildingAvailableGO.SetActive(false);
			BuildingTab.color = new Color (0, 0, 0, 1);
			BuildingGlow.SetActive(false);
		}

		BuildingTab.gameObject.GetComponent<UIButton>().defaultColor = BuildingTab.color;
		BuildingTab.gameObject.GetComponent<UIButton>().UpdateColor(true);
	}

	/// <summary>
	/// Ticks countdowns once per second of client time rather than every frame. The next deadline
	/// is measured from the current time, so a long frame delays the next tick instead of causing
	/// catch-up ticks.
	/// </summary>
	public void Update()
	{
		if(ServiceLocator.time.clientAbsoluteTimeInSeconds > nextUpdateQuestTime && !isPaused)
		{
			nextUpdateQuestTime = ServiceLocator.time.clientAbsoluteTimeInSeconds + 1;

			UpdateTickers();
		}
	}

	/// <summary>
	/// An immediate update copies each Actual value into Current and writes it straight to its
	/// label and bar. Otherwise the comparison is deferred to the end of the frame in
	/// LateUpdateResources.
	/// </summary>
	public void UpdateResources(bool immediate)
	{
		if(immediate)
		{
			CurrentCoinValue = ActualCoinValue;
			CurrentMatsValue = ActualMatsValue;
			CurrentFoodValue = ActualFoodValue;
			CurrentPremiumValue = ActualPremiumValue;

			UpdateCoinValue((float)ActualCoinValue);
			UpdateMaterialsValue((float)ActualMatsValue);
			UpdateFoodValue((float)ActualFoodValue);
			UpdatePremiumValue((float)ActualPremiumValue);
		}
		else
		{
			StartCoroutine(LateUpdateResources());
		}
	}

	/// <summary>
	/// For each resource whose shown value differs from the fresh one, a rising value first plays
	/// the icon's scale pop and starts the count tween when the pop finishes, while a falling value
	/// starts the tween at once; premium has no pop. Until the pop finishes, Current still differs,
	/// so another sync in that window restarts the pop.
	/// </summary>
	protected IEnumerator LateUpdateResources()
	{
		yield return new WaitForEndOfFrame();

		if(CurrentCoinValue != ActualCoinValue)
		{
			// Only do icon pop effect if going up
			if(CurrentCoinValue < ActualCoinValue)
			{
				CoinIcon.GetComponent<TweenScale>().SetOnFinished(StartCoinSync);
				CoinIcon.GetComponent<TweenScale>().ResetToBeginning();
				CoinIcon.GetComponent<TweenScale>().PlayForward();
			}
			else
			{
				StartCoinSync();
			}
		}
		if(CurrentMatsValue != ActualMatsValue)
		{
			// Only do icon pop effect if going up
			if(CurrentMatsValue < ActualMatsValue)
			{
				MaterialIcon.GetComponent<TweenScale>().SetOnFinished(StartMatsSync);
				MaterialIcon.GetComponent<TweenScale>().ResetToBeginning();
				MaterialIcon.GetComponent<TweenScale>().PlayForward();
			}
			else
			{
				StartMatsSync();
			}
		}
		if(CurrentFoodValue != ActualFoodValue)
		{
			// Only do icon pop effect if going up
			if(CurrentFoodValue < ActualFoodValue)
			{
				FoodIcon.GetComponent<TweenScale>().SetOnFinished(StartFoodSync);
				FoodIcon.GetComponent<TweenScale>().ResetToBeginning();
				FoodIcon.GetComponent<TweenScale>().PlayForward();
			}
			else
			{
				StartFoodSync();
			}
		}
		if(CurrentPremiumValue != ActualPremiumValue)
		{
			StartPremiumSync();
		}
	}

	/// <summary>
	/// Animates from the shown value to the fresh one, then sets them equal so later syncs see no
	/// change. The coin capacity is used only to scale the tween's duration.
	/// </summary>
	protected void StartCoinSync()
	{
		StartResourceTween(CoinRootGO, CurrentCoinValue, ActualCoinValue, GameState.Player.GetResourceValue("e_resource_coin_capacity"), "UpdateCoinValue");
		CurrentCoinValue = ActualCoinValue;
	}

	protected void StartMatsSync()
	{
		StartResourceTween(MaterialRootGO, CurrentMatsValue, ActualMatsValue, GameState.Player.GetResourceValue("e_resource_upgradematerials_capacity"), "UpdateMaterialsValue");
		CurrentMatsValue = ActualMatsValue;
	}

	protected void StartFoodSync()
	{
		StartResourceTween(FoodRootGO, CurrentFoodValue, ActualFoodValue, GameState.Player.GetResourceValue("e_resource_food_capacity"), "UpdateFoodValue");
		CurrentFoodValue = ActualFoodValue;
	}

	protected void StartPremiumSync()
	{
		StartResourceTween(PremiumRoot, CurrentPremiumValue, ActualPremiumValue, double.MaxValue, "UpdatePremiumValue");
		CurrentPremiumValue = ActualPremiumValue;
	}

	/// <summary>
	/// Duration grows with the share of capacity crossed, with a floor of 0.3 s. For example, going
	/// from 500 to 1500 with a capacity of 2000 gives |0.25 - 0.75| = 0.5 s. Premium passes
	/// double.MaxValue, so its ratio difference is essentially zero and it takes 0.3 s. Any earlier
	/// tween on the same root is stopped first so two animations do not both drive the label.
	/// </summary>
	protected void StartResourceTween(GameObject target, double startValue, double endValue, double maxValue, string onUpdate)
	{
		float diff = Mathf.Abs((float)(startValue / maxValue) - (float)(endValue / maxValue));

		iTween.Stop(target);
		// iTween calls the method named by onUpdate on this HUD's GameObject with each
		// interpolated value, so the Update*Value methods must keep the names passed in the
		// Start*Sync methods.
		iTween.ValueTo(target, iTween.Hash("from", startValue, "to", endValue, "time", Mathf.Max(0.3f, diff), "onupdate", onUpdate, "onupdatetarget", this.gameObject));
	}

	/// <summary>
	/// The bar shows the fraction of capacity, so 750 of 1000 coins fills it to 0.75. Capacity is
	/// re-read on every tween step.
	/// </summary>
	protected void UpdateCoinValue(float value)
	{
		CoinLabel.text = value.ToString("N0");
		CoinBar.value = (float)(value / GameState.Player.GetResourceValue("e_resource_coin_capacity"));
		CoinBar.SyncDisplayValue();
	}

	protected void UpdateMaterialsValue(float value)
	{
		MaterialLabel.text = value.ToString("N0");
		MaterialBar.value = (float)(value / GameState.Player.GetResourceValue("e_resource_upgradematerials_capacity"));
		MaterialBar.SyncDisplayValue();
	}

	protected void UpdateFoodValue(float value)
	{
		UpdateFoodLabel(value);
		FoodBar.value = (float)(value / GameState.Player.GetResourceValue("e_resource_food_capacity"));
		FoodBar.SyncDisplayValue();
	}

	protected void UpdatePremiumValue(float value)
	{
		PremiumLabel.text = value.ToString("N0");
	}

	/// <summary>
	/// At most one developer popup is open at a time, tracked through DeveloperPopup.Instance; it
	/// receives this HUD.
	/// </summary>
	public void OnDeveloperSettingsClicked()
	{
		if(DeveloperPopup.Instance == null)
		{
			DeveloperPopup devPopup = ServiceLocator.UIManager.OpenPopupImmediate<DeveloperPopup>("DeveloperPopup", true);
			DeveloperPopup.Instance = devPopup;
			devPopup.Setup(this);
		}
	}

	public void OnPVPTestingClicked()
	{
	}

	/// <summary>
	/// Refreshes the account level display and caches the Actual resource values that
	/// UpdateResources later shows. The XP bar fills by progress within the current level: with
	/// thresholds of 100 and 250 and 175 XP, it reads (175 - 100) / (250 - 100) = 0.5. At max
	/// level, the label reads max and the bar is full.
	/// </summary>
	protected void InternalUpdate(bool immediate)
	{
		UpdateServerTime();

		double playerXp = GameState.Player.GetResourceValue("e_resource_accountxp");

		int currentLevel = ServiceLocator.GrowthCurveManager.GetCurrentAccountLevel((int)playerXp);
		// User is maxed out
		if(GameState.Player.IsAtMaxLevel)
		{
			AccountLevel.text = JB.Loc("max_label_short");
			AccountXPBar.value = 1f;
		}
		else
		{
			AccountLevel.text = currentLevel.ToString("N0");
			int currentLevelXp = ServiceLocator.GrowthCurveManager.GetXpRequiredForAccountLevel(currentLevel);
			AccountXPBar.value = (float)((playerXp - currentLevelXp) / (ServiceLocator.GrowthCurveManager.GetXpRequiredForAccountLevel(currentLevel + 1) - currentLevelXp));
		}

		if(immediate)
		{
			AccountXPBar.SyncDisplayValue();
		}

		// Only the Actual values are written here; the labels and bars change later, either
		// directly or through the tweens.
		ActualCoinValue = GameState.Player.GetResourceValue("e_resource_coin");
		CoinCapLabel.text = JB.LocWithParams("max_label", Hash.Create("amount", GameState.Player.GetResourceValue("e_resource_coin_capacity").ToString("N0")));

		ActualMatsValue = GameState.Player.GetResourceValue("e_resource_upgradematerials");
		MaterialCapLabel.text = JB.LocWithParams("max_label", Hash.Create("amount", GameState.Player.GetResourceValue("e_resource_upgradematerials_capacity").ToString("N0")));

		ActualFoodValue = GameState.Player.GetResourceValue("e_resource_food");
		FoodCapLabel.text = JB.LocWithParams("max_label", Hash.Create("amount", GameState.Player.GetResourceValue("e_resource_food_capacity").ToString("N0")));

		ActualPremiumValue = GameState.Player.GetResourceValue("e_resource_premium");

		if(GameState.Player.HasEquippableGear())
			GearNotifIcon.SetActive(true);
		else
			GearNotifIcon.SetActive(false);
	}

	/// <summary>
	/// Equivalent to having registered for PvP. It both enables the PvP button in SyncHUD and gates
	/// OnOpenPvp.
	/// </summary>
	public bool IsPvpAvailable
	{
		get
		{
			return GameState.Player.HasRegisteredForPVP;
		}
	}

	/// <summary>
	/// Orders live events with guild events first: the comparer compares b's flag to a's, so true
	/// sorts ahead of false. The new list is compared element by element with the one last shown.
	/// Only when they differ are the icons destroyed and rebuilt at ICON_GAP spacing, at y 0, -90,
	/// -180 and so on.
	/// </summary>
	protected void GetCurrentEvents()
	{
		List<string> events = ServiceLocator.EventManager.GetLiveEvents();
		events.Sort();

		events.Sort(delegate(string a, string b)
		{
			GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(a);
			EventComponent ea = template.GetComponent<EventComponent>();

			GameObject templateB = ServiceLocator.EntityTemplates.getEntityTemplateByName(b);
			EventComponent eb = templateB.GetComponent<EventComponent>();

			return eb.IsGuildEvent.CompareTo(ea.IsGuildEvent);
		});

		bool sameLists = currentEvents.SequenceEqual(events);

		if(!sameLists)
		{
			EventsRoot.DestroyAllChildren();
			currentEvents = events;

			if(events.Count > 0)
			{
				EventsRoot.SetActive(true);

				for (int i = 0; i < events.Count; i++)
				{
					GameObject eventHUD = ServiceLocator.ResourceCache.FetchPrefabFromDisk("EventHUDIcon");
					EventHUDIcon hud = eventHUD.GetComponent<EventHUDIcon>();
					hud.Setup(events[i]);
					EventsRoot.AddChild(eventHUD);
					hud.transform.localScale = Vector3.one;
					hud.transform.localPosition = new Vector3(0f, ICON_GAP * -i, 0f);
				}

			}
			else
			{
				EventsRoot.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Per-second refresh of time-dependent parts: shield countdown, event timers, scratch
	/// countdown, offer timer, quest buttons, version label and submenu. Its scratch section writes
	/// only the ready and countdown states, and its countdown branch requires enough daily PvP wins
	/// for either key type; the wins and over states come from SyncHUD.
	/// </summary>
	protected void UpdateTickers()
	{
		if(ShieldTimeRemainingLabel != null)
		{
			// SuspendShieldDisplay, set by ClearShieldAndPVP, forces the none label even while
			// shield time remains.
			if(GameState.Player.ShieldTimeRemaining > 0 && !GameState.SuspendShieldDisplay)
			{
				hasShield = true;
				ShieldTimeRemainingLabel.text = Util.FormatTime(GameState.Player.ShieldTimeRemaining, true, false);
			}
			else
			{
				hasShield = false;
				ShieldTimeRemainingLabel.text = JB.Loc("none_label");
			}
		}

		if(EventsRoot.activeSelf)
		{
			foreach(Transform child in EventsRoot.transform)
			{
				child.gameObject.GetComponent<EventHUDIcon>().UpdateTimer();
			}
		}

		if(ScratchRoot != null && ScratchRoot.gameObject.activeSelf)
		{
			// Same one-day window arithmetic as in SyncHUD, recomputed each second so the
			// countdown moves.
			double timerExpires = GameState.Player.ScratchCard.StartTime + 86400 - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0;
			if(this.ScratchKeyLabel.text != string.Empty && timerExpires > 0 && GameState.Player.ScratchCard.Scratches < MasterTuningComponent.Instance.BaseScratches)
			{
				ScratchTimeLabel.text = JB.Loc("scratch_ready");
				ScratchProgress.value = 0;
			}
			// Show timer until key arrives
			else if(timerExpires >= 0 &&
			        GameState.Player.ScratchCard.Scratches < MasterTuningComponent.Instance.BaseScratches &&
			        GameState.Player.GetCounterValue("pvp_daily_wins") >= MasterTuningComponent.Instance.ScratchPVPWins
			        )
			{
				ScratchTimeLabel.text = Util.FormatTime(timerExpires, true, false);
				ScratchProgress.value = 0;
			}
		}

		UpdateLTOTimeLeft();
		UpdateQuestButtons();
		UpdateServerTime();
		Submenu.Refresh();
	}

	/// <summary>
	/// Builds the version label. The dev environment shows the release and app versions, other
	/// environments an empty label, and staging devices get a STAGING prefix. On staging, editor or
	/// dev builds, the game clock is appended: gameTime, in milliseconds since the Unix epoch, is
	/// converted to seconds and added to the epoch in UTC.
	/// </summary>
	protected void UpdateServerTime()
	{
		if(GameConstants.ENVIRONMENT == "dev")
		{
			VersionLabel.text = GameConstants.RELEASE_VERSION + " | " + GameConstants.APP_VERSION;
		}
		else
		{
			VersionLabel.text = string.Empty;
		}

		if(GameConstants.IS_STAGE_DEVICE)
		{
			VersionLabel.text = "STAGING " + VersionLabel.text;
		}

		if(GameConstants.IS_STAGE_DEVICE || GameConstants.isEditor || GameEnvironment.ENVIRONMENT == "dev")
		{
			System.DateTime utcTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
			utcTime = utcTime.AddSeconds(ServiceLocator.time.gameTime / 1000.0);
			VersionLabel.text += " " + string.Format("{0:h:hh:mm:sstt}", utcTime);
		}
	}
	/// <summary>
	/// Exactly one of the three quest buttons is active, chosen in priority order: a completed
	/// quest, then a quest in progress with its time and progress bar, then nothing started. The
	/// available-quest badge is refreshed only in the last two cases.
	/// </summary>
	protected void UpdateQuestButtons()
	{
		if(ServiceLocator.QuestManager.HasQuestComplete())
		{
			QuestCompleteButton.gameObject.SetActive(true);
			QuestProgressButton.gameObject.SetActive(false);
			QuestNotStartedButton.gameObject.SetActive(false);
		}
		else if(ServiceLocator.QuestManager.HasQuestInProgress())
		{
			QuestCompleteButton.gameObject.SetActive(false);
			QuestProgressButton.gameObject.SetActive(true);
			QuestTimeLabel.text = Util.FormatTime(ServiceLocator.QuestManager.GetTimeTilNextComplete(), true, false);
			QuestProgressBar.value = ServiceLocator.QuestManager.GetNextCompletePercentDone();
			QuestNotStartedButton.gameObject.SetActive(false);
			ShowQuestAvailableCount(ServiceLocator.QuestManager.NumberOfAvailableQuests);
		}
		else
		{
			QuestCompleteButton.gameObject.SetActive(false);
			QuestProgressButton.gameObject.SetActive(false);
			QuestNotStartedButton.gameObject.SetActive(true);
			ShowQuestAvailableCount(ServiceLocator.QuestManager.NumberOfAvailableQuests);
		}
	}

	/// <summary>
	/// Writes the count to both badges so it reads the same on whichever button is showing. Zero or
	/// negative hides both.
	/// </summary>
	public void ShowQuestAvailableCount(int count)
	{
		if (count > 0)
		{
			QuestAvailableCountLabel.text = count.ToString("N0");
			QuestAvailableCountInProgressLabel.text = count.ToString("N0");
			QuestAvailableLabelGO.SetActive(true);
			QuestAvailableInProgressLabelGO.SetActive(true);
		}
		else
		{
			QuestAvailableLabelGO.SetActive(false);
			QuestAvailableInProgressLabelGO.SetActive(false);
		}

	}

	public void DisableQuestAvailableCount ()
	{
		QuestAvailableLabelGO.SetActive(false);
		QuestAvailableInProgressLabelGO.SetActive(false);
	}

	/// <summary>
	/// Shows or hides the submenu through alpha only, so it stays active and laid out.
	/// </summary>
	public void ShowSubmenu()
	{
		Submenu.gameObject.GetComponent<UIWidget>().alpha = 1f;
	}

	public void HideSubmenu()
	{
		Submenu.gameObject.GetComponent<UIWidget>().alpha = 0f;
	}

	public void HideBottomHUD()
	{
		BottomLeftContainer.SetActive(false);
		BottomRightContainer.SetActive(false);
	}

	/// <summary>
	/// Reads only the left container, which ShowBottomHUD and HideBottomHUD keep in step with the
	/// right one.
	/// </summary>
	public bool BottomHUDVisible
	{
		get { return BottomLeftContainer.activeSelf; }
	}

	public void ShowBottomHUD()
	{
		BottomLeftContainer.SetActive(true);
		BottomRightContainer.SetActive(true);
	}

	public void ShowTopHUD()
	{
		TopCenterContainer.SetActive(true);
		TopRightContainer.SetActive(true);
		TopLeftContainer.SetActive(true);
	}

	public void HideTopHUD()
	{
		TopCenterContainer.SetActive(false);
		TopRightContainer.SetActive(false);
		TopLeftContainer.SetActive(false);
	}
	
	/// <summary>
	/// Runs when the HUD is visible, or whenever immediate is set. Both paths hide chat, the
	/// containers, the submenu and the first-time-user HUD; the non-immediate path also zeroes the
	/// panel alpha and stops particles.
	/// </summary>
	public void HideHud(bool immediate=false)
	{
		if(isVisible || immediate)
		{
			isVisible = false;
			HideChatIfRelevant();

			if(immediate)
			{
				FinishHide();
			}
			else
			{
				gameObject.GetComponent<UIPanel>().alpha = 0f;
				DisableFx();
				FinishHide();
			}
		}
	}

	protected void FinishHide()
	{
		HideBottomHUD();
		HideTopHUD();
		HideSubmenu();

		if(FTUEHud != null)
		{
			FTUEHud.SetActive(false);
		}
	}

	public void HideChatIfRelevant()
	{
		ServiceLocator.Chat.HideView();
	}

	public void ShowChatIfRelevant()
	{
		ServiceLocator.Chat.ShowView();
	}

	/// <summary>
	/// Lays out and syncs the HUD with every container shown but leaves the panel transparent and
	/// isVisible false. A later ShowHud therefore passes its check and reveals widgets that are
	/// already filled.
	/// </summary>
	public void PrepHud()
	{
		ShowBottomHUD();
		ShowTopHUD();
		ShowSubmenu();

		SyncHUD(true);

		gameObject.GetComponent<UIPanel>().alpha = 0f;
		DisableFx();
		isVisible = false;
	}

	public void DisableFx()
	{
		foreach(ParticleSystem ps in ParticleFx)
		{
			ps.Stop();
		}
	}

	/// <summary>
	/// Only systems on active GameObjects are restarted, so effects on hidden widgets stay stopped.
	/// </summary>
	public void EnableFx()
	{
		foreach(ParticleSystem ps in ParticleFx)
		{
			if(ps.gameObject.activeSelf)
			{
				ps.Play();
			}
		}
	}

	/// <summary>
	/// Picks the key resource from the card template the same way SyncHUD does, switching to the
	/// premium key sprite for premium cards. It writes the key count, such as x3, or empties the
	/// label when no keys are held, which the timer checks read as no key held.
	/// </summary>
	protected void SetupScratch()
	{
		GameObject scratchCardTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.ScratchCard.ScratchCardETID);
		ScratchCardComponent sc = scratchCardTemplate.GetComponent<ScratchCardComponent>();

		string scratchKey = "e_resource_scratch_key_basic";
		if(sc.Requirements.GetConsumeAmounts("Purchase").ContainsKey("e_resource_scratch_key_premium"))
		{
			scratchKey = "e_resource_scratch_key_premium";
			ScratchRoot.spriteName = "IconPremiumKeySmall";
			ScratchRoot.gameObject.GetComponent<UIButton>().normalSprite = "IconPremiumKeySmall";
		}
		double scratchKeyCount = GameState.Player.GetResourceValue(scratchKey);
		this.ScratchKeyLabel.text = (scratchKeyCount > 0) ? "x" + scratchKeyCount.ToString("N0") : string.Empty;
	}
	
	public void OpenScratchPopup()
	{
		ScratchCardPopup sp = ServiceLocator.UIManager.OpenPopupImmediate<ScratchCardPopup>("ScratchPopup", false, true);
		sp.Init(GameState.Player.ScratchCard.ScratchCardETID);
	}
	
	/// <summary>
	/// Ignored when the HUD is already visible or BlockShow is set. isVisible is set before SyncHUD
	/// so the submenu can appear during that sync.
	/// </summary>
	public void ShowHud()
	{
		if(!isVisible && !BlockShow)
		{
			ShowChatIfRelevant();
			isVisible = true;
			ShowBottomHUD();
			ShowTopHUD();
			ShowSubmenu();

			SyncHUD(true);

			gameObject.GetComponent<UIPanel>().alpha = 1f;
			EnableFx();
		}
	}

	/// <summary>
	/// Only the collider is toggled, so the button keeps its appearance but stops receiving
	/// touches.
	/// </summary>
	protected void toggleButtonEnabled(UIButton button, bool enabled)
	{
		button.gameObject.GetComponent<BoxCollider>().enabled = enabled;
	}

	public void DisableHudInteraction()
	{
		toggleButtonEnabled(BuildButton, false);
		toggleButtonEnabled(ShopButton, false);
		toggleButtonEnabled(PvpButton, false);
		toggleButtonEnabled(HeroesButton, false);
		toggleButtonEnabled(PremiumButton, false);
		toggleButtonEnabled(QuestButton, false);
	}

	public void EnableHUDInteraction()
	{
		toggleButtonEnabled(BuildButton, true);
		toggleButtonEnabled(ShopButton, true);
		toggleButtonEnabled(PvpButton, true);
		toggleButtonEnabled(HeroesButton, true);
		toggleButtonEnabled(PremiumButton, true);
		toggleButtonEnabled(QuestButton, true);
	}

#region All of this scripted premium currency stuff is DEPRECATED - it's a placeholder during  development
	public void AddPremiumCurrency()
	{
		GameState.Player.GrantResource("e_resource_accountxp", 2);
		SyncHUD();
	}					
	/// <summary>
	/// Turns off both the collider and the button component; OnOpenShop calls this before opening
	/// the shop popup.
	/// </summary>
	public void DisablePremiumButton()
	{
		PremiumButton.GetComponent<BoxCollider>().enabled = false;
		PremiumButton.GetComponent<UIButton>().enabled = false;
	}
	public void EnablePremiumButton()
	{
		PremiumButton.GetComponent<BoxCollider>().enabled = true;
		PremiumButton.GetComponent<UIButton>().enabled = true;
	}
#endregion

	public void OnOpenBuild()
	{
		ServiceLocator.Stats.Count("ui", "touch", "hud_build");
		BuildPopup bp = ServiceLocator.UIManager.OpenPopupImmediate<BuildPopup>("BuildPopup");
		bp.Setup(this, string.Empty, string.Empty, null);
	}

	public void OnOpenIap()
	{
		OnOpenShop("Gems");
	}

	public void OnOpenShopResources()
	{
		OnOpenShop("Resources");
	}
	
	/// <summary>
	/// A null category opens the Treasure tab. The premium button is disabled before the popup
	/// opens, and this HUD is passed to the popup.
	/// </summary>
	public void OnOpenShop(string categoryId = null)
	{
		if(categoryId == null)
		{
			categoryId = "Treasure";
		}
		// Analytics
		ServiceLocator.Stats.Count("ui", "touch", "hud_iap");

		DisablePremiumButton();

		// Placeholder iap
		ShopPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<ShopPopup>("ShopPopup", true, true);
		popup.Setup(this, string.Empty, categoryId, new object[] { "HUD", "HUD" });
	}

	public void OnOpenQuests()
	{
		// Analytics
		ServiceLocator.Stats.Count("ui", "touch", "hud_quests");

		// With no available quests, a plain popup says so; otherwise the details popup opens with
		// Init(null).
		if(ServiceLocator.QuestManager.GetAvailableQuests().Count == 0)
		{
			OneButtonPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true);
			popup.Setup("No Quests", "There are no quests available", "OK", null);
		}
		else
		{
			QuestDetailsPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<QuestDetailsPopup>("QuestDetailsNew", true, true);
			popup.Init(null);
		}
	}

	public void OnOpenHeroManagement()
	{
		ServiceLocator.Stats.Count("ui", "touch", "hud_my_heroes");
		YourHeroesPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<YourHeroesPopup>("YourHeroesPopup", true, true);
		popup.Init();
	}

	/// <summary>
	/// Sets the suspend flag so UpdateTickers shows the none label for the shield, then opens PvP.
	/// </summary>
	public void ClearShieldAndPVP()
	{
		GameState.SuspendShieldDisplay = true;
		OnOpenPvp();
	}

	/// <summary>
	/// Both counters are recorded on every press. Unregistered players get a flyup message;
	/// registered players get the army selection popup queued rather than opened immediately.
	/// </summary>
	public void OnOpenPvp()
	{
		// Analytics
		ServiceLocator.Stats.Count("ui", "touch", "hud_battle");
		ServiceLocator.Stats.Count("pvp", "battle_press");

		if (!IsPvpAvailable)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("unlock_pvp_flyup"), FlyupTextBehavior.DEFAULT, "FlyupText");
		}
		else
		{
			// Open the PVP popup!
			AttackPopup popup = ServiceLocator.UIManager.QueuePopup<AttackPopup>("PVPChooseArmyPopupNew", true, true);
			popup.Setup(null, null);
		}
	}

	public void OnOpenLeaderboard()
	{
		// Analytics
		ServiceLocator.Stats.Count("ui", "touch", "hud_leaderboard");

		PvpLeaderboardPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<PvpLeaderboardPopup>("PVPLeaderboardPopup", true, true);
		popup.Setup();
	}

	/// <summary>
	/// The localized text has macros applied before display.
	/// </summary>
	public void ShowHUDTip(string lockey)
	{
		HintTooltip.gameObject.SetActive(true);
		HintTooltip.Text.text = JB.Loc(lockey).ApplyMacros();
	}

	public void HideHUDTip()
	{
		HintTooltip.gameObject.SetActive(false);
	}

	/// <summary>
	/// Switches between the two map scenes; from any other scene it does nothing.
	/// </summary>
	public void OnOpenSubmenu()
	{
		BaseScene activeScene = ServiceLocator.SceneManager.GetActiveScene();
		
		if(activeScene is PvpMapScene)
		{
			ServiceLocator.SceneManager.ShowScene("MapScene");
		}
		else if(activeScene is MapScene)
		{
			ServiceLocator.SceneManager.ShowScene("PvpMapScene");
		}
	}

	public void OnPushNotifPermTest()
	{
	}

	public void PopulateAllianceSigil()
	{
	}

	#region Analytics

	/// <summary>
	/// Counts the tap, sends the support email, and records a raffle entry with a value of 2.
	/// </summary>
	public void OnFeedbackClick()
	{
		ServiceLocator.Stats.Count("ui", "touch", "hud_feedback");
		GameState.Player.SendSupportEmail();
		ServiceLocator.Raffle.RecordRaffleTicket("Gave feedback in game!", 2);
	}

	/// <summary>
	/// The test flag is set before the combat starts.
	/// </summary>
	public void OnTestClick()
	{
		ServiceLocator.CombatManager.IsTest = true;
		ServiceLocator.PvpManager.StartCombat("e_combat_test_01");
	}
	#endregion
}
