/*
 * Shows one hero from the player's roster in a popup and runs the actions on it: rig preview, name
 * and class crest, level, power, evolve stars and progress, gear slots, and train, rename,
 * promote, evolve, equip and sell. Init builds the browsing list and calls Setup, which reads
 * GameState.Player.Heroes[heroEntityId] and refreshes every panel; the arrow handlers call Setup
 * again with a neighbouring id. heroEntityId picks the hero for every method, and targetEquipment,
 * written by UpdateGearSlots, is read by CanPromote and OpenGearEquip, so gear slots must be
 * updated before either runs. Promote, evolve and equip each play an animated label through
 * ShowIntroFlyup, and its finish callback refreshes the UI and, for promote and evolve, queues a
 * transaction. clickEnabled blocks repeat clicks while promote or evolve is in progress, and
 * isOpen holds back interceptor clicks and later rig loads until OnOpen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HeroDetailsPopup : PopupBehavior
{
	/// <summary>
	/// Static handle to the popup last set up by Init; Cleanup sets it back to null.
	/// </summary>
	public static HeroDetailsPopup Instance;

	public GameObject LeftContainer;

	public GameObject CenterContainer;

	public GameObject RightContainer;

	public UIProgressBar CoinsBar;

	public UILabel CoinsValueLabel;

	public UIButton RenameButton;

	public UIInput RenameField;

	/// <summary>
	/// True from OnRenameClick until OnRenameSubmit, while the rename field replaces the name
	/// label.
	/// </summary>
	protected bool IsRenaming = false;

	/// <summary>
	/// Set when renaming starts so that the next click on either interceptor submits the name
	/// instead of closing the popup.
	/// </summary>
	protected bool IgnoreNextIntercepterClick = false;

	public UILabel LevelLabel;

	public UILabel NameLabel;

	public UISprite ClassIcon;

	public GameObject BlueStatusBanner;

	public GameObject RedStatusBanner;

	public UILabel StatusLabel;

	public UIButton LeftArrow;

	public UIButton RightArrow;

	public UIButton TrainButton;

	public UIButton SellButton;

	public UIButton PromoteButton;

	public GameObject PromoteButtonGlow;

	public UIButton EvolveButton;

	public UILabel LevelUpLabel;

	public UILabel PowerLabel;

	public UIParticleSystem LevelUpLabelEffect;

	public UISprite[] EvolveStars;

	public UIParticleSystem[] EvolveStarEffects;

	public GameObject EvolveIconRoot;

	public GameObject EvolveIcon;

	public GearEntry[] GearEntries;

	public GameObject[] GearSlotPfx;

	public GameObject HeroPromotePfx;

	public UIProgressBar BluePanelLeft;

	public UIProgressBar BluePanelRight;

	public UIProgressBar EvolveBar;

	public UILabel EvolveProgressLabel;

	public GameObject RigConcealer;

	public GameObject RigContainer;

	/// <summary>
	/// Click blocker turned on during rename, promote and evolve, and turned off when each of them
	/// finishes.
	/// </summary>
	public GameObject PromoteInterceptor;

	protected string heroEntityId;

	/// <summary>
	/// Equipment template id for each gear slot, by slot index: either the next equipment level's
	/// collection or a copy of the current equipment.
	/// </summary>
	protected List<string> targetEquipment;

	/// <summary>
	/// Ordered hero ids that the arrow buttons cycle through.
	/// </summary>
	protected List<string> heroes;

	/// <summary>
	/// Gates the train, promote, evolve, arrow and sell handlers; EnableClick sets it.
	/// </summary>
	protected bool clickEnabled;

	public GameObject FTUETapGuide;

	public UILabel FTUETapGuideLabel;

	public HeroDetailsSidebar SideBar;

	/// <summary>
	/// Refreshed after a successful rename, but only when it is not null.
	/// </summary>
	protected YourHeroesPopup parent;

	/// <summary>
	/// Instantiated character for the current hero; null until UpdateRig loads one, and destroyed
	/// by Setup and Close.
	/// </summary>
	protected GameObject rig;

	/// <summary>
	/// Cached first key of the hero's OnSell grants, used for the evolve icon and error text; Setup
	/// clears it so the next hero looks it up again.
	/// </summary>
	protected string evolveTokenName = null;

	/// <summary>
	/// Result of StatisticsComponent.CanSell, cached by UpdateBaseInfo and checked by OnSellClick.
	/// </summary>
	private bool canSell = true;

	/// <summary>
	/// Queue of stat flyups currently running; at most one exists, because each new one replaces
	/// the last through KillStatsPump.
	/// </summary>
	protected PumpQueue statsPump;

	public int FTUEPumpsRemaining = 5;

	/// <summary>
	/// Set by Init when the active UI hook script is the hero-levelling one.
	/// </summary>
	public bool IsInFTUEMode = false;

	/// <summary>
	/// Item template id from the latest OnGearEquip, kept until its stat pump finishes; the empty
	/// string means no pending item.
	/// </summary>
	private string gearJustEquipped = string.Empty;

	/// <summary>
	/// Set only by OnOpen; until then interceptor clicks are ignored and UpdateRig only runs its
	/// first load.
	/// </summary>
	protected bool isOpen = false;

	/// <summary>
	/// If no list is passed, every hero the player owns is listed, in the dictionary's enumeration
	/// order. Setup fills the panels, then the three containers are hidden. After 0.1 s
	/// UpdateRig(true) loads the rig; isFirst lets it skip the isOpen check, and its callback fades
	/// the containers back in so the content appears only once the rig is placed.
	/// </summary>
	public void Init(string entityId, List<string> heroList = null, bool refocus = false)
	{
		Instance = this;
		RefocusOnBuilding = refocus;
		if (heroList == null)
		{
			heroes = new List<string>();
			foreach (KeyValuePair<string, EntityPersistentData> hero in GameState.Player.Heroes)
			{
				heroes.Add(hero.Value.EntityId);
			}
		}
		else
		{
			heroes = heroList;
		}
		Setup(entityId);
		// The tap guide is shown only while this scripted tutorial step is active.
		if (ServiceLocator.UIHookManager.currentScriptEtID == "e_uxscript_level_hero")
		{
			IsInFTUEMode = true;
			FTUETapGuide.SetActive(true);
		}
		LeftContainer.SetActive(false);
		CenterContainer.SetActive(false);
		RightContainer.SetActive(false);
		ServiceLocator.CoroutineEngine.SetTimeout(0.1f, delegate
		{
			UpdateRig(true);
		});
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	/// <summary>
	/// The order of steps matters. The old rig is destroyed and nulled so that UpdateRig, reached
	/// through UpdateBaseInfo, loads the new hero's rig. evolveTokenName is cleared so that
	/// UpdateEvolve looks up this hero's token. UpdateGearSlots must run before anything reads
	/// targetEquipment. fullReset is true when the arrows switch heroes, so the old gear icons are
	/// rebuilt.
	/// </summary>
	public void Setup(string entityId, bool fullReset = false)
	{
		evolveTokenName = null;
		if (rig != null)
		{
			UnityEngine.Object.Destroy(rig);
			rig = null;
		}
		KillStatsPump();
		heroEntityId = entityId;
		SideBar.Setup(entityId);
		UpdateEvolve();
		EvolveBar.SyncDisplayValue();
		ClearPromoteFx();
		UpdateGearSlots(fullReset);
		UpdateBaseInfo();
		UpdateStatus();
		// Level comes from XP, truncated to int, through the growth curve.
		int xP = (int)GameState.Player.Heroes[heroEntityId].Stats.XP;
		int currentHeroLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(xP);
		LevelLabel.text = JB.LocWithParams("level_label", Hash.Create("level", currentHeroLevel.ToString()));
		SetupArrows();
		EnableClick(enable: true);
		PopulateCurrentCoins();
	}

	/// <summary>
	/// Power is cast to int, which truncates it, and shown with group separators; for example
	/// 12345.8 becomes 12345 and, in an English culture, displays as "12,345".
	/// </summary>
	public void RefreshPower()
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.Heroes[heroEntityId].EntityTemplateId);
		entityTemplateByName.GetComponent<StatisticsComponent>().GetAllStatsForDisplay(GameState.Player.Heroes[heroEntityId].Stats);
		int num = (int)entityTemplateByName.GetComponent<StatisticsComponent>().GetPower(GameState.Player.Heroes[heroEntityId]);
		PowerLabel.text = JB.LocWithParams("power_label", Hash.Create("power", num.ToString("N0")));
	}

	/// <summary>
	/// Before OnOpen, clicks are ignored. While a rename is pending, the first click submits the
	/// name and keeps the popup open; any other click closes it.
	/// </summary>
	public override void OnInterceptorClick()
	{
		if (!isOpen)
		{
			return;
		}
		if (IgnoreNextIntercepterClick)
		{
			IgnoreNextIntercepterClick = false;
			if (IsRenaming)
			{
				OnRenameSubmit();
			}
		}
		else
		{
			Close();
		}
	}

	/// <summary>
	/// Behaves like OnInterceptorClick, except that it never closes the popup.
	/// </summary>
	public void OnInnerInterceptorClick()
	{
		if (isOpen && IgnoreNextIntercepterClick)
		{
			IgnoreNextIntercepterClick = false;
			if (IsRenaming)
			{
				OnRenameSubmit();
			}
		}
	}

	/// <summary>
	/// The trimmed input must have at least 2 characters. For example, " A " trims to "A", length
	/// 1, which is rejected with an error flyup and leaves the stored name unchanged. A valid name
	/// is written to Stats.CustomName at once; the confirmation flyup, the RenameHeroTransaction
	/// and the parent refresh happen only when it differs from the old name. Whatever the outcome,
	/// the label comes back and is rebuilt.
	/// </summary>
	public void OnRenameSubmit()
	{
		IsRenaming = false;
		PromoteInterceptor.SetActive(false);
		IgnoreNextIntercepterClick = false;
		bool flag = true;
		string text = RenameField.value.Trim();
		EntityPersistentData entityPersistentData = GameState.Player.Heroes[heroEntityId];
		string customName = entityPersistentData.Stats.CustomName;
		if (text.Length < 2)
		{
			flag = false;
		}
		if (flag)
		{
			entityPersistentData.Stats.CustomName = text;
			if (customName != text)
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("hero_name_updated"));
				RenameHeroTransaction renameHeroTransaction = new RenameHeroTransaction(heroEntityId, text);
				renameHeroTransaction.queue();
				if (parent != null)
				{
					parent.RefreshPanels();
				}
			}
		}
		else
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("invalid_hero_name"), FlyupTextBehavior.ERROR, "FlyupText");
		}
		NameLabel.gameObject.SetActive(value: true);
		ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId);
		RenameField.gameObject.SetActive(value: false);
		// The label format is the hero's name label, " - ", then the localized class name.
		NameLabel.text = entityPersistentData.GetNameLabel() + " - " + JB.Loc(entityPersistentData.EntityTemplateId, "Classes");
	}

	/// <summary>
	/// Sets Name validation on every keystroke while renaming. When the value is a single
	/// character, that character is upper-cased, so a name typed from empty starts with a capital
	/// letter.
	/// </summary>
	public void OnTyping()
	{
		if (IsRenaming)
		{
			RenameField.validation = UIInput.Validation.Name;
			if (RenameField.value.Length == 1)
			{
				RenameField.value = RenameField.value.ToUpper();
			}
		}
	}

	public void PopulateCurrentCoins()
	{
		CoinsValueLabel.text = GameState.Player.GetResourceValue("e_resource_coin").ToString("N0");
		// Bar fill is coins divided by coin capacity; for example, 500 coins with capacity 2000
		// gives 0.25. SyncDisplayValue then snaps the bar to that value instead of animating to
		// it.
		CoinsBar.value = (float)(GameState.Player.GetResourceValue("e_resource_coin") / GameState.Player.GetResourceValue("e_resource_coin_capacity"));
		CoinsBar.SyncDisplayValue();
	}

	/// <summary>
	/// Refresh after outside state changes. It does not call UpdateEvolve, so the evolve bar and
	/// stars keep their last values.
	/// </summary>
	public override void OnSync()
	{
		UpdateGearSlots();
		UpdateBaseInfo();
		UpdateStatus();
		int xP = (int)GameState.Player.Heroes[heroEntityId].Stats.XP;
		int currentHeroLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(xP);
		LevelLabel.text = JB.LocWithParams("level_label", Hash.Create("level", currentHeroLevel.ToString()));
		PopulateCurrentCoins();
		RefreshPower();
	}

	public override void OnOpen()
	{
		isOpen = true;
	}

	/// <summary>
	/// When called again, it returns unless the popup is open. It loads only when the hero's
	/// template has an AssetComponent with a rig name and no rig exists yet, so the repeated calls
	/// from UpdateBaseInfo do nothing once a rig is in place. The concealer covers the area at full
	/// alpha while the character loads.
	/// </summary>
	public void UpdateRig(bool isFirst = false)
	{
		if (!isOpen && !isFirst)
		{
			return;
		}
		EntityPersistentData entityPersistentData = GameState.Player.Heroes[heroEntityId];
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId);
		if (entityTemplateByName.HasComponent<AssetComponent>())
		{
			AssetComponent component = entityTemplateByName.GetComponent<AssetComponent>();
			if (string.IsNullOrEmpty(component.Rig) || !(rig == null))
			{
				return;
			}
			RigConcealer.SetActive(value: true);
			RigConcealer.GetComponent<UIPanel>().alpha = 1f;
			JuiceboxCharacterController pririvanCharacterController = JuiceboxCharacterController.LoadCharacter(component);
			rig = pririvanCharacterController.gameObject;
			// Runs once the rig is ready. It parents the rig under RigContainer at the origin,
			// scales it to 0.85, and makes it render in front relative to the first evolve star.
			// On the first load it waits 0.15 s, hides the concealer and fades all three
			// containers in over 0.25 s; later loads just fade the concealer out over 0.25 s.
			rig.AddComponent<RigComponent>().Init(entityPersistentData, "TownIdle", delegate
			{
				gameObject.AddChild(rig);
				rig.transform.parent = RigContainer.transform;
				rig.transform.localPosition = Vector3.zero;
				rig.transform.localScale = new Vector3(0.85f, 0.85f, 1f);
				UItk2dObject uItk2dObject = rig.AddComponent<UItk2dObject>();
				uItk2dObject.m_target = EvolveStars[0];
				uItk2dObject.m_type = UItk2dObject.RenderType.FRONT;
				rig.GetComponent<RigComponent>().DoTownAnimation = true;
				if (isFirst)
				{
					ServiceLocator.CoroutineEngine.SetTimeout(0.15f, delegate
					{
						RigConcealer.GetComponent<UIPanel>().alpha = 0f;
						LeftContainer.SetActive(value: true);
						CenterContainer.SetActive(value: true);
						RightContainer.SetActive(value: true);
						TweenUtil.FadeIn(LeftContainer, 0.25f);
						TweenUtil.FadeIn(CenterContainer, 0.25f);
						TweenUtil.FadeIn(RightContainer, 0.25f);
					});
				}
				else
				{
					TweenUtil.FadeOut(RigConcealer, 0.25f);
				}
			});
		}
	}

	/// <summary>
	/// Swaps the name label for the input field, filled with the current name and selected. The
	/// interceptor flag makes the next outside click submit the name through the interceptor
	/// handlers.
	/// </summary>
	public void OnRenameClick()
	{
		NameLabel.gameObject.SetActive(value: false);
		EntityPersistentData entityPersistentData = GameState.Player.Heroes[heroEntityId];
		ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId);
		RenameField.value = entityPersistentData.GetNameLabel();
		RenameField.isSelected = true;
		RenameField.gameObject.SetActive(value: true);
		IsRenaming = true;
		IgnoreNextIntercepterClick = true;
		PromoteInterceptor.SetActive(value: true);
	}

	/// <summary>
	/// Calls UpdateRig first, which loads a rig only if none exists. The crest follows the primary
	/// attribute; any other value leaves the sprite unchanged. When the hero cannot be sold, the
	/// sell button is hidden and rename stays only for the initial hero or the story dark mage,
	/// moved to x = -1. Otherwise both buttons show, with rename at x = 35.
	/// </summary>
	public void UpdateBaseInfo(bool isNewLevel = false)
	{
		EntityPersistentData entityPersistentData = GameState.Player.Heroes[heroEntityId];
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId);
		StatisticsComponent component = entityTemplateByName.GetComponent<StatisticsComponent>();
		UpdateRig();
		NameLabel.text = entityPersistentData.GetNameLabel() + " - " + JB.Loc(entityPersistentData.EntityTemplateId, "Classes");
		switch (component.PrimaryAttribute)
		{
		case "Intellect":
			ClassIcon.spriteName = "ScrollCrest@sprite";
			break;
		case "Strength":
			ClassIcon.spriteName = "IronCrest@sprite";
			break;
		case "Agility":
			ClassIcon.spriteName = "RavensCrest@sprite";
			break;
		}
		// Train is enabled only when the map has a train point for this hero.
		TrainButton.isEnabled = CanTrain();
		canSell = component.CanSell(entityPersistentData);
		SellButton.isEnabled = canSell;
		if (!canSell)
		{
			SellButton.gameObject.SetActive(value: false);
			if (heroEntityId != GameState.Player.InitialHero && entityPersistentData.EntityTemplateId != "e_hero_story_firstdarkmage")
			{
				RenameButton.gameObject.SetActive(value: false);
			}
			else
			{
				RenameButton.gameObject.SetActive(value: true);
				RenameButton.gameObject.transform.localPosition = new Vector3(-1f, -237f, 10f);
			}
		}
		else
		{
			SellButton.gameObject.SetActive(value: true);
			RenameButton.gameObject.SetActive(value: true);
			RenameButton.gameObject.transform.localPosition = new Vector3(35f, -237f, 10f);
		}
		int xP = (int)entityPersistentData.Stats.XP;
		int currentHeroLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel(xP);
		// EvolveLevel is 1-based: level 1 reads AttributeEvolveLevels[0].
		AttributeEvolveLevel attributeEvolveLevel = component.AttributeEvolveLevels[(int)(entityPersistentData.Stats.EvolveLevel - 1L)];
	}

	public void UpdateStatus()
	{
		ServiceLocator.HeroManager.SetHeroStatusLabel(heroEntityId, StatusLabel, BlueStatusBanner, RedStatusBanner);
	}

	/// <summary>
	/// Random.Range with ints excludes 10, so it yields 0 to 9. Values 0 to 6 (7 in 10) play the
	/// attention animation, and 7 to 9 play a random idle. Nothing happens before the rig has
	/// loaded.
	/// </summary>
	public void OnHeroTap()
	{
		if (!(rig == null))
		{
			int num = UnityEngine.Random.Range(0, 10);
			if (num < 7)
			{
				rig.GetComponent<RigComponent>().PlayAttentionAnimation();
			}
			else
			{
				rig.GetComponent<RigComponent>().PlayRandomIdleAnimation();
			}
		}
	}

	/// <summary>
	/// With a train point, opens the TrainingPopup for that building and this hero, and resyncs
	/// this popup when it closes. Without one, the error names the house type the hero's primary
	/// attribute needs. TrainButton.isEnabled reflects CanTrain as of the last UpdateBaseInfo.
	/// </summary>
	public void OnTrainClick()
	{
		if (!clickEnabled)
		{
			return;
		}
		if (TrainButton.isEnabled)
		{
			EntityPersistentData trainPointForHero = GameState.Map.GetTrainPointForHero(heroEntityId);
			TrainingPopup obj = ServiceLocator.UIManager.OpenPopupImmediate<TrainingPopup>("TrainingPopup");
			TrainingPopup.Instance = obj;
			obj.OnClose = SyncPopup;
			obj.ShowBuilding(trainPointForHero.EntityTemplateId, heroEntityId);
			return;
		}
		string entityTemplateId = GameState.Player.Heroes[heroEntityId].EntityTemplateId;
		StatisticsComponent component = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId).GetComponent<StatisticsComponent>();
		string text = null;
		switch (component.PrimaryAttribute)
		{
		case "Intellect":
			text = "need_house_int";
			break;
		case "Strength":
			text = "need_house_str";
			break;
		case "Agility":
			text = "need_house_agi";
			break;
		}
		ServiceLocator.UIManager.ShowFlyupText(JB.Loc(text), FlyupTextBehavior.ERROR, "FlyupText");
	}

	public bool CanTrain()
	{
		return GameState.Map.GetTrainPointForHero(heroEntityId) != null;
	}

	/// <summary>
	/// A disabled button shows an error instead. Otherwise it blocks input with the interceptor,
	/// starts the gear and panel effects, plays the victory animation, turns clicks off, and shows
	/// the intro label, whose end calls finishPromoteHero.
	/// </summary>
	public void PromoteHero()
	{
		if (!clickEnabled)
		{
			return;
		}
		if (!PromoteButton.isEnabled)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("error_promote"), FlyupTextBehavior.ERROR, "FlyupText");
			return;
		}
		PromoteInterceptor.SetActive(value: true);
		StartPromoteAlpha();
		rig.GetComponent<RigComponent>().PlayVictoryAnimation();
		EnableClick(enable: false);
		ShowIntroFlyup(JB.Loc("promote_flyup"), finishPromoteHero);
		ServiceLocator.SoundManager.PlayClip("GM_Promote_Hero_Stinger_01");
	}

	/// <summary>
	/// Replaces any running pump with one that holds a single flyup. A trait with no target
	/// attribute shows the generic "ability enhanced" text; otherwise it shows "+" and ValueGrowth,
	/// then the friendly stat name. For example, a growth of 5 shows "+5 " followed by the name.
	/// </summary>
	public void PumpTraitStats(string entityTemplateId)
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		TraitComponent component = entityTemplateByName.GetComponent<TraitComponent>();
		KillStatsPump();
		statsPump = new PumpQueue();
		statsPump.Interval = 0.5f;
		statsPump.PostDelay = 0.15f;
		if (string.IsNullOrEmpty(component.TargetAttribute))
		{
			AddStatFlyup(JB.Loc("ability_enhanced"));
		}
		else
		{
			AddStatFlyup("+" + component.ValueGrowth + " " + StatisticsComponent.StatFriendlyName(component.TargetAttribute));
		}
		statsPump.Start();
	}

	/// <summary>
	/// Opens the success popup, then rebuilds the info and gear with fullReset so that the slot
	/// icons match the new target set. It refreshes the sidebar and power, re-enables clicks and
	/// queues the GearPromoteTransaction. The analytics and raffle entries read EquipmentLevel as
	/// it is after these steps, and the interceptor is released last.
	/// </summary>
	protected void finishPromoteHero()
	{
		PromoteSuccessPopup promoteSuccessPopup = ServiceLocator.UIManager.OpenPopupImmediate<PromoteSuccessPopup>("PromoteSuccessPopup");
		promoteSuccessPopup.Init(heroEntityId);
		UpdateBaseInfo();
		UpdateGearSlots(fullReset: true);
		SideBar.RefreshAll();
		RefreshPower();
		EnableClick(enable: true);
		GearPromoteTransaction gearPromoteTransaction = new GearPromoteTransaction(heroEntityId);
		gearPromoteTransaction.queue();
		EntityPersistentData entityPersistentData = GameState.Player.Heroes[heroEntityId];
		StatisticsData stats = entityPersistentData.Stats;
		int equipmentLevel = (int)entityPersistentData.Stats.EquipmentLevel;
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId);
		StatisticsComponent component = entityTemplateByName.GetComponent<StatisticsComponent>();
		ServiceLocator.Stats.Count("hero", "promote", entityPersistentData.EntityTemplateId, equipmentLevel.ToString(), component.Class, component.Sex);
		if (equipmentLevel == 1)
		{
			ServiceLocator.Raffle.RecordRaffleTicket("Promoted a hero to rank 2", 3);
		}
		if (equipmentLevel == 2)
		{
			ServiceLocator.Raffle.RecordRaffleTicket("Promoted a hero to rank 3", 10);
		}
		PromoteInterceptor.SetActive(value: false);
	}

	/// <summary>
	/// Turns on each gear slot effect and plays its alpha tween. It then tweens a value from 0 to 1
	/// over 0.15 s; iTween calls AlphaUpdate on each step and AlphaCallback at the end by method
	/// name, so those names must stay as they are.
	/// </summary>
	public void StartPromoteAlpha()
	{
		for (int i = 0; i < GearSlotPfx.Length; i++)
		{
			GearSlotPfx[i].SetActive(value: true);
			GearSlotPfx[i].GetComponent<TweenAlpha>().Play();
		}
		Hashtable hashtable = new Hashtable();
		hashtable["from"] = 0f;
		hashtable["to"] = 1f;
		hashtable["time"] = 0.15f;
		hashtable["OnUpdateTarget"] = base.gameObject;
		hashtable["OnUpdate"] = "AlphaUpdate";
		hashtable["OnCompleteTarget"] = base.gameObject;
		hashtable["OnComplete"] = "AlphaCallback";
		iTween.ValueTo(base.gameObject, hashtable);
	}

	/// <summary>
	/// Drives both blue panel bars with the tweened value, 0 to 1.
	/// </summary>
	protected void AlphaUpdate(float alpha)
	{
		BluePanelRight.value = alpha;
		BluePanelLeft.value = alpha;
	}

	/// <summary>
	/// Shows the promote effect, then clears every promote effect 1 s later.
	/// </summary>
	protected void AlphaCallback()
	{
		HeroPromotePfx.SetActive(value: true);
		ServiceLocator.CoroutineEngine.SetTimeout(1f, delegate
		{
			ClearPromoteFx();
		});
	}

	/// <summary>
	/// Sets the bars to 0 and syncs their display so they jump there without animating, then hides
	/// the slot and promote effects. Setup calls it too, so switching heroes during an effect
	/// resets the visuals.
	/// </summary>
	protected void ClearPromoteFx()
	{
		BluePanelRight.value = 0f;
		BluePanelLeft.value = 0f;
		for (int i = 0; i < GearSlotPfx.Length; i++)
		{
			GearSlotPfx[i].SetActive(value: false);
		}
		BluePanelLeft.SyncDisplayValue();
		BluePanelRight.SyncDisplayValue();
		HeroPromotePfx.SetActive(value: false);
	}

	/// <summary>
	/// A disabled button shows an error naming the token resource, which comes from evolveTokenName
	/// as cached by UpdateEvolve. Stars 0 to level-1 are already filled, so index EvolveLevel is
	/// the next star; at level 2 it fills EvolveStars[2], the third. After the 0.25 s slam, it
	/// plays the particle at that same index, then the intro label, whose end calls
	/// finishEvolveHero.
	/// </summary>
	public void EvolveHero()
	{
		if (!clickEnabled)
		{
			return;
		}
		if (!EvolveButton.isEnabled)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("error_evolve", Hash.Create("itemName", JB.Loc(evolveTokenName, "Resources"))), FlyupTextBehavior.ERROR, "FlyupText");
			return;
		}
		PromoteInterceptor.SetActive(value: true);
		EnableClick(enable: false);
		ServiceLocator.SoundManager.PlayClip("GM_Hero_Evolve_Stinger_01");
		EntityPersistentData heroData = GameState.Player.Heroes[heroEntityId];
		UISprite evolveStar = EvolveStars[(int)heroData.Stats.EvolveLevel];
		evolveStar.spriteName = "ImgStarFill@sprite";
		TweenUtil.Slam(evolveStar.gameObject, 5f, 0.25f);
		this.SetTimeout(0.25f, delegate
		{
			SideBar.TraitsPanel.UpdateLayout();
			rig.GetComponent<RigComponent>().PlayVictoryAnimation();
			UIParticleSystem uIParticleSystem = EvolveStarEffects[(int)heroData.Stats.EvolveLevel];
			uIParticleSystem.Play();
			ShowIntroFlyup(JB.Loc("evolve_flyup"), finishEvolveHero);
		});
	}

	/// <summary>
	/// Builds the shortfall for the current level's Evolve requirements and opens the
	/// out-of-resource prompt, with this popup and "OnClick" given as the callback target.
	/// </summary>
	public void EvolveHeroFail()
	{
		EntityPersistentData entityPersistentData = GameState.Player.Heroes[heroEntityId];
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId);
		StatisticsComponent component = entityTemplateByName.GetComponent<StatisticsComponent>();
		RequirementCollection requirements = component.AttributeEvolveLevels[(int)(entityPersistentData.Stats.EvolveLevel - 1L)].Requirements;
		Dictionary<string, int> consumeDeltas = requirements.GetConsumeDeltas("Evolve");
		ServiceLocator.UIManager.ShowOutOfResource(consumeDeltas, "evolve_hero", entityPersistentData.EntityTemplateId, this, "OnClick");
	}

	/// <summary>
	/// Processes the current level's Evolve requirements, opens the success popup, then
	/// UpdateEvolve refreshes the bar, stars and button. The EvolveHeroTransaction is queued after
	/// that. The analytics and raffle checks use EvolveLevel as read once these steps have run.
	/// </summary>
	protected void finishEvolveHero()
	{
		EntityPersistentData entityPersistentData = GameState.Player.Heroes[heroEntityId];
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId);
		StatisticsComponent component = entityTemplateByName.GetComponent<StatisticsComponent>();
		RequirementCollection requirements = component.AttributeEvolveLevels[(int)(entityPersistentData.Stats.EvolveLevel - 1L)].Requirements;
		requirements.Process("Evolve");
		EvolveSuccessPopup evolveSuccessPopup = ServiceLocator.UIManager.OpenPopupImmediate<EvolveSuccessPopup>("EvolveSuccessPopup");
		evolveSuccessPopup.Init(heroEntityId);
		UpdateEvolve();
		EnableClick(enable: true);
		PromoteInterceptor.SetActive(value: false);
		EvolveHeroTransaction evolveHeroTransaction = new EvolveHeroTransaction(heroEntityId);
		evolveHeroTransaction.queue();
		StatisticsData stats = entityPersistentData.Stats;
		int evolveLevel = (int)entityPersistentData.Stats.EvolveLevel;
		ServiceLocator.Stats.Count("hero", "evolve", entityPersistentData.EntityTemplateId, evolveLevel.ToString(), component.Class, component.Sex);
		if (evolveLevel == 2 && component.Class == "Rogue")
		{
			ServiceLocator.Raffle.RecordRaffleTicket("Got a 2 star rogue", 2);
		}
		if (evolveLevel == 3 && component.Class == "Fighter")
		{
			ServiceLocator.Raffle.RecordRaffleTicket("Got a 3 star fighter", 5);
		}
	}

	/// <summary>
	/// Reads the requirements for AttributeEvolveLevels[EvolveLevel - 1]. The bar and label show
	/// only the first consumed resource: have divided by need, capped at 1. For example, 30 of 50
	/// gives 0.6 and "30/50", while 80 of 50 gives a full bar and "80/50". Null requirements mean
	/// the top level, so the bar is empty and the label reads "max". Non-null requirements with no
	/// Evolve entry empty the bar but leave the label unchanged.
	/// </summary>
	protected void UpdateEvolve()
	{
		EntityPersistentData entityPersistentData = GameState.Player.Heroes[heroEntityId];
		int num = (int)entityPersistentData.Stats.EvolveLevel;
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId);
		RequirementCollection requirements = entityTemplateByName.GetComponent<StatisticsComponent>().AttributeEvolveLevels[num - 1].Requirements;
		if (requirements != null && requirements.HasRequirements("Evolve"))
		{
			Dictionary<string, int> consumeAmounts = requirements.GetConsumeAmounts("Evolve");
			foreach (KeyValuePair<string, int> item in consumeAmounts)
			{
				double resourceValue = GameState.Player.GetResourceValue(item.Key);
				double num2 = item.Value;
				EvolveBar.value = (float)Math.Min(1.0, resourceValue / num2);
				EvolveProgressLabel.text = (int)resourceValue + "/" + (int)num2;
				break;
			}
		}
		else
		{
			EvolveBar.value = 0f;
			if (requirements == null)
			{
				EvolveProgressLabel.text = JB.Loc("max_label_short");
			}
		}
		for (int i = 0; i < EvolveStars.Length; i++)
		{
			if (i < num)
			{
				EvolveStars[i].spriteName = "ImgStarFill@sprite";
			}
			else
			{
				EvolveStars[i].spriteName = "ImgStarEmpty@sprite";
			}
		}
		// Removes the previous token icon before requesting a new one.
		if (EvolveIcon != null)
		{
			UnityEngine.Object.Destroy(EvolveIcon);
			EvolveIcon = null;
		}
		// The token is the first key of the hero's OnSell grants, evaluated with the hero id. It
		// stays cached until Setup clears it.
		if (evolveTokenName == null)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["heroId"] = heroEntityId;
			Dictionary<string, double> grants = ServiceLocator.TriggerManager.GetGrants(entityTemplateByName.GetComponent<TriggerComponent>().GetTriggersByKey("OnSell"), dictionary);
			foreach (string key in grants.Keys)
			{
				evolveTokenName = key;
				break;
			}
		}
		GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(evolveTokenName);
		AssetComponent component = entityTemplateByName2.GetComponent<AssetComponent>();
		if (component != null)
		{
			// Loads asynchronously. When it arrives, the icon sits 40 units left of the root at
			// 0.4 scale, with widget depth 6.
			ServiceLocator.ResourceCache.Create(component.Icon, EvolveIconRoot, delegate(GameObject go)
			{
				if (go != null)
				{
					EvolveIcon = go;
					EvolveIconRoot.AddChild(EvolveIcon);
					EvolveIcon.transform.localPosition = new Vector3(-40f, 0f, 0f);
					EvolveIcon.transform.localScale = new Vector3(0.4f, 0.4f, 1f);
					UIWidget component3 = EvolveIcon.GetComponent<UIWidget>();
					component3.depth = 6;
				}
			}, false);
		}
		// Also refreshes power, sidebar stats and base info, so Setup's call to UpdateEvolve
		// already covers those.
		RefreshPower();
		SideBar.RefreshStats();
		UpdateBaseInfo();
		// Evolve is enabled only when Evolve requirements exist and their check passes.
		EvolveButton.isEnabled = requirements != null && requirements.HasRequirements("Evolve") && requirements.Check("Evolve").Success;
	}

	/// <summary>
	/// Called by name from the GearStatsPanel delegate with the item id and slot index. It records
	/// the item for PumpEquipStats, animates the slot, and refreshes the slots and info, which may
	/// enable promotion. The intro label's end starts the stat pump, and the analytics entry
	/// includes the item id.
	/// </summary>
	public void OnGearEquip(string equipEt, int slotIndex)
	{
		gearJustEquipped = equipEt;
		PlayEquipAnim(slotIndex);
		UpdateGearSlots();
		UpdateBaseInfo();
		ShowIntroFlyup(JB.Loc("equip_flyup"), PumpEquipStats);
		rig.GetComponent<RigComponent>().PlayEquipAnimation();
		EntityPersistentData entityPersistentData = GameState.Player.Heroes[heroEntityId];
		StatisticsData stats = entityPersistentData.Stats;
		int equipmentLevel = (int)entityPersistentData.Stats.EquipmentLevel;
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId);
		StatisticsComponent component = entityTemplateByName.GetComponent<StatisticsComponent>();
		ServiceLocator.Stats.Count("hero", "gear", entityPersistentData.EntityTemplateId, equipmentLevel.ToString(), component.Class, component.Sex, equipEt);
		ServiceLocator.SoundManager.PlayClip("GM_UI_Apply_Gear_01");
	}

	/// <summary>
	/// Does nothing when no item is recorded. Otherwise it makes one flyup per boost entry, shown
	/// 0.5 s apart; for example, a boost of 12 shows "+12 " followed by the stat's friendly name.
	/// When the pump completes, finishEquip clears the record.
	/// </summary>
	protected void PumpEquipStats()
	{
		if (!(gearJustEquipped == string.Empty))
		{
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(gearJustEquipped);
			ItemComponent component = entityTemplateByName.GetComponent<ItemComponent>();
			KillStatsPump();
			statsPump = new PumpQueue();
			statsPump.Interval = 0.5f;
			statsPump.OnCompleteCallback = finishEquip;
			statsPump.PostDelay = 0.15f;
			Dictionary<string, double> itemBoosts = component.GetItemBoosts();
			foreach (string key in itemBoosts.Keys)
			{
				AddStatFlyup("+" + itemBoosts[key] + " " + StatisticsComponent.StatFriendlyName(key));
			}
			statsPump.Start();
		}
	}

	protected void finishEquip()
	{
		gearJustEquipped = string.Empty;
	}

	/// <summary>
	/// statsPump must already exist. The flyup reuses LevelUpLabel's position tween: it starts at
	/// the tween's from point and rises by to.y minus from.y, under the label's parent.
	/// </summary>
	protected void AddStatFlyup(string text)
	{
		TweenPosition component = LevelUpLabel.gameObject.GetComponent<TweenPosition>();
		statsPump.AddMiniFlyupText(text, LevelUpLabel.gameObject.transform.parent.gameObject, component.from, default(Color), component.to.y - component.from.y);
	}

	public void UpdateGearSlots(bool fullReset = false)
	{
		EntityPersistentData entityPersistentData = GameState.Player.Heroes[heroEntityId];
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId);
		StatisticsComponent component = entityTemplateByName.GetComponent<StatisticsComponent>();
		List<string> list = new List<string>();
		// Copy of the current equipment, used as the target list when no higher level exists.
		list.AddRange(entityPersistentData.Stats.CurrentEquipment);
		// The promotion target is the equipment collection of the next level. At EquipmentLevel 1
		// the target is EquipmentLevels[2]. At the top level the current equipment is shown
		// instead, and promotion stays off.
		int num = (int)entityPersistentData.Stats.EquipmentLevel + 1;
		if (component.EquipmentLevels.Length > num)
		{
			string equipmentCollection = component.EquipmentLevels[num].EquipmentCollection;
			GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(equipmentCollection);
			CollectionComponent component2 = entityTemplateByName2.GetComponent<CollectionComponent>();
			targetEquipment = component2.Equipment;
		}
		else
		{
			targetEquipment = list;
		}
		// Loops over the target count, so GearEntries needs at least that many entries. With
		// fullReset, old icons are destroyed first so that SetupForEnchantment rebuilds them.
		for (int i = 0; i < targetEquipment.Count; i++)
		{
			if (fullReset && GearEntries[i].Icon != null)
			{
				UnityEngine.Object.Destroy(GearEntries[i].Icon);
				GearEntries[i].Icon = null;
			}
			GearEntries[i].SetupForEnchantment(entityPersistentData, i, targetEquipment[i]);
		}
		RefreshPower();
		SideBar.RefreshStats();
		// Promote is enabled only when a next equipment level exists and the equipped items match
		// its set.
		if (component.EquipmentLevels.Length > num && CanPromote())
		{
			PromoteButton.isEnabled = true;
			PromoteButtonGlow.SetActive(value: true);
		}
		else
		{
			PromoteButton.isEnabled = false;
			PromoteButtonGlow.SetActive(value: false);
		}
	}

	/// <summary>
	/// Compares target and equipped items as multisets, ignoring order and empty strings. Each
	/// target id is counted, and each equipped id is subtracted. For example, target [A, A, B] with
	/// equipped [B, A, A] gives true; equipped [A, B, ""] leaves A at 1 and gives false. It reads
	/// targetEquipment, so UpdateGearSlots must have run first.
	/// </summary>
	public bool CanPromote()
	{
		EntityPersistentData entityPersistentData = GameState.Player.Heroes[heroEntityId];
		List<string> currentEquipment = entityPersistentData.Stats.CurrentEquipment;
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		foreach (string targetEquipment in this.targetEquipment)
		{
			if (!string.IsNullOrEmpty(targetEquipment))
			{
				dictionary[targetEquipment] = 0;
			}
		}
		foreach (string targetEquipment2 in this.targetEquipment)
		{
			if (!string.IsNullOrEmpty(targetEquipment2))
			{
				dictionary[targetEquipment2]++;
			}
		}
		foreach (string item in currentEquipment)
		{
			if (!string.IsNullOrEmpty(item))
			{
				// An equipped item that is not in the target set means the sets cannot match.
				if (!dictionary.ContainsKey(item))
				{
					return false;
				}
				dictionary[item]--;
			}
		}
		foreach (KeyValuePair<string, int> item2 in dictionary)
		{
			if (item2.Value != 0)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Entry points for slot buttons one to six; they map to 0-based slot indices 0 to 5.
	/// </summary>
	public void OpenGearEquip1()
	{
		OpenGearEquip(0);
	}

	public void OpenGearEquip2()
	{
		OpenGearEquip(1);
	}

	public void OpenGearEquip3()
	{
		OpenGearEquip(2);
	}

	public void OpenGearEquip4()
	{
		OpenGearEquip(3);
	}

	public void OpenGearEquip5()
	{
		OpenGearEquip(4);
	}

	public void OpenGearEquip6()
	{
		OpenGearEquip(5);
	}

	/// <summary>
	/// Opens the stats panel at this popup's local position. The equip delegate calls OnGearEquip
	/// by name with the slot's item id and index as its two parameters in that order, and the
	/// second delegate calls SyncPopup.
	/// </summary>
	protected void OpenGearEquip(int slot)
	{
		string et = targetEquipment[slot];
		GearStatsPanel gearStatsPanel = ServiceLocator.UIManager.OpenPopupImmediate<GearStatsPanel>("GearStatsPanel");
		gearStatsPanel.transform.localPosition = new Vector3(base.transform.localPosition.x, base.transform.localPosition.y, base.transform.localPosition.z);
		EventDelegate ed = new EventDelegate();
		ed.target = this;
		ed.methodName = "OnGearEquip";
		ed.parameters[0].value = et;
		ed.parameters[1].value = slot;
		EventDelegate ed2 = new EventDelegate();
		ed2.target = this;
		ed2.methodName = "SyncPopup";
		gearStatsPanel.Init(et, heroEntityId, slot, ed, ed2);
	}

	public void PlayEquipAnim(int slot)
	{
		GearEntries[slot].PlayAnimation();
	}

	/// <summary>
	/// Wraps from the first hero to the last; with 3 heroes, index 0 goes to 2. An id missing from
	/// the list gives IndexOf -1, then -2, which also wraps to the last.
	/// </summary>
	public void OnLeftArrowClick()
	{
		if (clickEnabled)
		{
			int num = heroes.IndexOf(heroEntityId) - 1;
			if (num < 0)
			{
				num = heroes.Count - 1;
			}
			Setup(heroes[num], fullReset: true);
		}
	}

	/// <summary>
	/// Wraps from the last hero to the first. An id missing from the list gives -1 + 1 = 0, the
	/// first hero.
	/// </summary>
	public void OnRightArrowClick()
	{
		if (clickEnabled)
		{
			int num = heroes.IndexOf(heroEntityId) + 1;
			if (num == heroes.Count)
			{
				num = 0;
			}
			Setup(heroes[num], fullReset: true);
		}
	}

	/// <summary>
	/// Only hides the arrows, for a null or single-hero list; it never shows them.
	/// </summary>
	public void SetupArrows()
	{
		if (heroes == null || heroes.Count == 1)
		{
			LeftArrow.gameObject.SetActive(value: false);
			RightArrow.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Resets the label's alpha and position tweens, then plays the rise. When the position tween's
	/// duration has passed, it plays the effect and a pulse, waits 0.3 s, then fades over 0.3 s and
	/// calls onFinished when the fade ends. The callback therefore fires roughly the tween's
	/// duration plus 0.6 s after the call.
	/// </summary>
	protected void ShowIntroFlyup(string label, EventDelegate.Callback onFinished = null)
	{
		LevelUpLabelEffect.gameObject.SetActive(value: false);
		LevelUpLabel.gameObject.SetActive(value: true);
		LevelUpLabel.text = label;
		TweenAlpha component = LevelUpLabel.gameObject.GetComponent<TweenAlpha>();
		if (component != null)
		{
			component.ResetToBeginning();
		}
		TweenPosition component2 = LevelUpLabel.gameObject.GetComponent<TweenPosition>();
		component2.ResetToBeginning();
		component2.Play();
		ServiceLocator.CoroutineEngine.SetTimeout(component2.duration, delegate
		{
			LevelUpLabelEffect.Play();
			TweenUtil.Pulse(LevelUpLabel.gameObject);
			ServiceLocator.CoroutineEngine.SetTimeout(0.3f, delegate
			{
				TweenUtil.FadeOut(LevelUpLabel.gameObject, 0.3f, 0f, onFinished);
			});
		});
	}

	/// <summary>
	/// Checks run in this order: clicks enabled, sellable, then not on guild rental. The preview
	/// uses the first OnSell grant for the resource, amount and icon; with no grants, the amount
	/// stays 0. An available hero gets a confirmation popup whose sell button calls SellHero by
	/// name; otherwise an error flyup names the hero.
	/// </summary>
	public void OnSellClick()
	{
		if (!clickEnabled)
		{
			return;
		}
		if (!canSell)
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("cannot_sell_hero"), FlyupTextBehavior.ERROR, "FlyupText");
			return;
		}
		if (GameState.Player.GuildMembership != null && GameState.Player.GuildMembership.GuildHeroes != null && GameState.Player.GuildMembership.GuildHeroes.ContainsKey(heroEntityId))
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("cannot_sell_hero_guild_rental"), FlyupTextBehavior.ERROR, "FlyupText");
			return;
		}
		EntityPersistentData entityPersistentData = GameState.Player.Heroes[heroEntityId];
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId);
		string text = null;
		double num = 0.0;
		string icon = null;
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["heroId"] = heroEntityId;
		Dictionary<string, double> grants = ServiceLocator.TriggerManager.GetGrants(entityTemplateByName.GetComponent<TriggerComponent>().GetTriggersByKey("OnSell"), dictionary);
		foreach (string key in grants.Keys)
		{
			text = key;
			num = grants[key];
			GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(key);
			AssetComponent component = entityTemplateByName2.GetComponent<AssetComponent>();
			icon = component.Icon;
			break;
		}
		if (GameState.Player.IsHeroAvailable(heroEntityId))
		{
			OneButtonPopup oneButtonPopup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup");
			oneButtonPopup.SetupSell(JB.Loc("sell_hero_title"), JB.LocWithParams("sell_hero_desc", Hash.Create("hero", JB.Loc(entityPersistentData.EntityTemplateId, "Classes"), "amount", num.ToString(), "itemName", JB.Loc(text, "Resources"))), JB.Loc("sell_hero_desc2"), num, JB.Loc("button_label_keep_hero"), icon, JB.Loc("button_label_sell"), this, "SellHero");
		}
		else
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("hero_not_available", Hash.Create("hero", entityPersistentData.GetNameLabel())), FlyupTextBehavior.ERROR, "FlyupText");
		}
	}

	/// <summary>
	/// Destroys the running pump so its flyups stop; it is called before each new pump and on
	/// close.
	/// </summary>
	public void KillStatsPump()
	{
		if (statsPump != null)
		{
			statsPump.Destroy();
			statsPump = null;
		}
	}

	/// <summary>
	/// Evaluates the grants again and shows the flyup for the first one whose template has an
	/// AssetComponent. It then sells through HeroManager and closes, so nothing here reads the
	/// hero's data after the sale.
	/// </summary>
	public void SellHero()
	{
		EntityPersistentData entityPersistentData = GameState.Player.Heroes[heroEntityId];
		StatisticsData stats = entityPersistentData.Stats;
		int equipmentLevel = (int)entityPersistentData.Stats.EquipmentLevel;
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId);
		StatisticsComponent component = entityTemplateByName.GetComponent<StatisticsComponent>();
		ServiceLocator.Stats.Count("hero", "sell", entityPersistentData.EntityTemplateId, "hero_details", component.Class, component.Sex);
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["heroId"] = heroEntityId;
		Dictionary<string, double> grants = ServiceLocator.TriggerManager.GetGrants(entityTemplateByName.GetComponent<TriggerComponent>().GetTriggersByKey("OnSell"), dictionary);
		double amount = 0.0;
		string text = null;
		foreach (KeyValuePair<string, double> item in grants)
		{
			GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(item.Key);
			if (entityTemplateByName2.HasComponent<AssetComponent>())
			{
				text = item.Key;
				amount = item.Value;
				break;
			}
		}
		ServiceLocator.SoundManager.PlayClip("GM_ui_sell_hero_02");
		if (!string.IsNullOrEmpty(text))
		{
			ServiceLocator.UIManager.ShowResourceFlyup(text, amount);
		}
		ServiceLocator.HeroManager.SellHero(heroEntityId);
		Close();
	}

	/// <summary>
	/// Also called by Setup, finishPromoteHero and finishEvolveHero to re-enable input.
	/// </summary>
	public void EnableClick(bool enable)
	{
		clickEnabled = enable;
	}

	/// <summary>
	/// Destroys the rig, any open tooltip and the stat pump before the base close.
	/// </summary>
	public override void Close()
	{
		if (rig != null)
		{
			UnityEngine.Object.Destroy(rig);
		}
		if (Tooltip.instance != null && Tooltip.instance.gameObject != null)
		{
			UnityEngine.Object.Destroy(Tooltip.instance.gameObject);
			Tooltip.instance = null;
		}
		KillStatsPump();
		base.Close();
	}

	/// <summary>
	/// Clears the static instance so that it no longer refers to this popup.
	/// </summary>
	public override void Cleanup()
	{
		Instance = null;
		base.Cleanup();
	}
}
