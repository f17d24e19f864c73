/*
 * Shows the hero that comes out of a recruitment or processing building, a claimed quest or a
 * grant, and lets the player name, place, sell or rush that hero. One of the three setup methods
 * sets Hero, buildingType and isComplete. It then calls SetupHeropanel, which runs Refresh to
 * build the mode-specific labels and buttons, adds the icons and sell preview, and activates the
 * popup through SetupProfile. SetupTrait and OnPopupReady follow. Button handlers lead either to
 * handleComplete, the OnSellClick→SellHero confirmation, or the rush callback chain. While
 * processing is shown unfinished, Update polls the building and claims the hero once it finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RecruitSuccessPopup : PopupBehavior
{
	protected const int LABEL_ROOT_X = 50;

	protected const string RECRUITMENT = "recruitment";

	protected const string PROCESSING = "processing";

	protected const string QUEST = "quest";

	protected const string GRANT = "grant";

	/// <summary>
	/// Selects which branch Refresh, CanSell, SetupHeropanel, SellHero and handleComplete take; the
	/// setup methods assign one of the four literal values that match the constants above.
	/// </summary>
	public string buildingType = "recruitment";

	protected bool isAnimationComplete;

	/// <summary>
	/// True when the building has finished its work, and always true for quest and grant claims;
	/// OnProcessClick uses it to choose between completing and rushing.
	/// </summary>
	protected bool isComplete;

	protected bool isQuestRush;

	/// <summary>
	/// Set at the start of SellHero so that Update does not also claim a hero that is being sold.
	/// </summary>
	protected bool didSell;

	/// <summary>
	/// Set by Refresh when it shows the unfinished processing state; Update clears it after it
	/// claims once, so the claim is not repeated on later frames.
	/// </summary>
	protected bool shouldCheckRush;

	protected string questId;

	protected QuestDetailsPopup parentPopup;

	protected InteractionController Controller;

	protected string HeroEntityId;

	protected EntityPersistentData Hero;

	protected EntityPersistentData BuildingData;

	public GameObject LabelRoot;

	public UISprite[] LabelIcons;

	public UISprite AttributeIcon;

	public GameObject[] StarSprites;

	public UILabel TitleText;

	public UILabel DetailsText;

	public UILabel LeftInfoText;

	public UILabel RightInfoText;

	public UILabel SellButtonText;

	public UIButton ProcessButton;

	public UILabel ProcessButtonText;

	public GameObject ProfileRoot;

	public HeroPortrait HeroPortrait;

	public GameObject SellRoot;

	public GameObject SellIconContainer;

	public UISprite BorderSprite;

	public UISprite BackgroundColorSprite;

	public GameObject StrIcon;

	public GameObject AgiIcon;

	public GameObject IntIcon;

	public GameObject EmptyIcon;

	public GameObject RushRoot;

	public UILabel RushText;

	public UILabel FinishText;

	public GameObject PopulationRoot;

	public UILabel PopulationText;

	public UILabel PopulationMaxText;

	public HeroChiclet HeroChiclet;

	public UIInput NameField;

	public UISprite BuildingSprite;

	public GameObject HighlightArrow;

	public GameObject TraitRoot;

	public UILabel TraitName;

	public UILabel TraitDescription;

	public GameObject TraitIconContainer;

	public GameObject CloseButton;

	public void Setup(InteractionController controller, string buildingId)
	{
		// Kept inactive until SetupProfile activates it at the end of SetupHeropanel, so the
		// player never sees the popup half filled.
		gameObject.SetActive(false);
		Controller = controller;
		BuildingData = GameState.Map.Fixtures[buildingId];
		// A non-null Processing block selects processing mode; otherwise the building is treated
		// as a recruitment building and its Recruitment block must be present.
		if (BuildingData.Processing != null)
		{
			buildingType = "processing";
			// Only the first resident and the first start time are used.
			Hero = BuildingData.Processing.Residents[0];
			isComplete = !Controller.gameObject.GetComponent<ProcessingInteraction>().isProcessing();
			// The rush display is set up only once the ProcessingFinished counter has reached
			// FreeHeroRushes; below that, getRushCost returns 0 and the rush is free.
			if (RushRoot != null && GameState.Player.GetCounterValue("ProcessingFinished") >= MasterTuningComponent.Instance.FreeHeroRushes)
			{
				RushDisplay component = RushRoot.GetComponent<RushDisplay>();
				GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
				// Finish time in seconds is the hero's OathTime plus the slot's start time.
				// Example: a start of 1000 and an OathTime of 60 give 1060; a server time of
				// 1030000 ms is 1030 s, which leaves 30 seconds.
				double num = (double)entityTemplateByName.GetComponent<StatisticsComponent>().OathTime + BuildingData.Processing.ProcessingStartTime[0];
				double time = num - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
				GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
				component.Init(time, entityTemplateByName2.GetComponent<ProcessingComponent>().ProcessingRequirements, -1);
				// When the rush display reports that the rush became free, the popup is rebuilt
				// through Refresh.
				component.OnFreeCallback = Refresh;
			}
		}
		else
		{
			Hero = BuildingData.Recruitment.HeroResult;
			isComplete = !Controller.gameObject.GetComponent<RecruitmentInteraction>().isRecruiting();
		}
		// For the first dark mage the close button is hidden, and OnInterceptorClick also ignores
		// outside clicks, so the popup can only be left through its action buttons.
		if ((bool)CloseButton && Hero != null && Hero.EntityTemplateId == GameConstants.FIRST_DARK_MAGE)
		{
			CloseButton.SetActive(false);
		}
		// Hero and buildingType must already be set here: SetupHeropanel and SetupTrait read them,
		// and OnPopupReady comes last, once the UI is filled.
		SetupHeropanel();
		SetupTrait();
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	/// <summary>
	/// Quest mode is always complete. Hero becomes the last non-null value met while enumerating
	/// HeroResults; if there is none, Hero keeps its previous value.
	/// </summary>
	public void SetupQuestClaim(string questId, bool isRush, QuestDetailsPopup qdp)
	{
		buildingType = "quest";
		ServiceLocator.SoundManager.PlayClip("HB Title_Up_Bonus Stinger v1");
		isComplete = true;
		isQuestRush = isRush;
		parentPopup = qdp;
		this.questId = questId;
		string entityTemplateId = GameState.Player.Quests[questId].EntityTemplateId;
		ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		if (GameState.Player.Quests[questId].Quest.HeroResults != null)
		{
			foreach (KeyValuePair<string, EntityPersistentData> heroResult in GameState.Player.Quests[questId].Quest.HeroResults)
			{
				if (heroResult.Value != null)
				{
					Hero = heroResult.Value;
				}
			}
		}
		SetupHeropanel();
		SetupTrait();
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	/// <summary>
	/// Grant mode shows the given hero as already complete; CanSell refuses it and handleComplete
	/// only closes and shows a delayed inbox notice.
	/// </summary>
	public void SetupGrantClaim(EntityPersistentData heroData)
	{
		buildingType = "grant";
		ServiceLocator.SoundManager.PlayClip("HB Title_Up_Bonus Stinger v1");
		isComplete = true;
		Hero = heroData;
		SetupHeropanel();
		SetupTrait();
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public void ShakeCamera()
	{
		(ServiceLocator.SceneManager.GetActiveScene() as MapScene).ShakeCamera(20f, 0.5f);
	}

	/// <summary>
	/// With a custom tween the base completion runs at once; otherwise it is delayed by 2 seconds.
	/// Update waits on isOpenAnimComplete, so an auto-claim cannot happen during that delay.
	/// </summary>
	public override void OnOpenAnimComplete()
	{
		if (TweenStyle == OpenTween.Custom)
		{
			base.OnOpenAnimComplete();
		}
		else
		{
			this.SetTimeout(2f, delegate
			{
				base.OnOpenAnimComplete();
			});
		}
	}

	/// <summary>
	/// The claim fires only in processing mode, after the open animation, when the hero was not
	/// sold, Refresh asked for checking, and the building reports processing has stopped. The popup
	/// closes before the claim is sent.
	/// </summary>
	public void Update()
	{
		if (isOpenAnimComplete && shouldCheckRush && BuildingData.Processing != null && !didSell && !Controller.gameObject.GetComponent<ProcessingInteraction>().isProcessing())
		{
			shouldCheckRush = false;
			Close();
			ServiceLocator.RecruitmentManager.ClaimProcessedHero(Controller, Controller.EntityId, true);
		}
	}

	/// <summary>
	/// Selling is refused when the hero's template forbids it, in quest or grant mode, or while
	/// RecruitFinished is still low. Example with FreeHeroRushes 3: recruitment mode needs
	/// RecruitFinished of at least 3, and processing mode needs RecruitFinished minus one to be at
	/// least 3, so at least 4.
	/// </summary>
	public bool CanSell()
	{
		Debug.Log("RecruitFinished " + GameState.Player.GetCounterValue("RecruitFinished"));
		StatisticsComponent component = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId).GetComponent<StatisticsComponent>();
		if (!component.CanSell(Hero) || buildingType == "quest" || buildingType == "grant" || (buildingType == "processing" && GameState.Player.GetCounterValue("RecruitFinished") - 1.0 < (double)MasterTuningComponent.Instance.FreeHeroRushes) || (buildingType == "recruitment" && GameState.Player.GetCounterValue("RecruitFinished") < (double)MasterTuningComponent.Instance.FreeHeroRushes))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Hides the sell option and moves the process button to a fixed x position, keeping its y and
	/// z; nothing here re-shows the sell option.
	/// </summary>
	protected void UpdateSellButton()
	{
		if (!CanSell())
		{
			SellRoot.SetActive(false);
			ProcessButton.transform.localPosition = new Vector3(80f, ProcessButton.transform.localPosition.y, ProcessButton.transform.localPosition.z);
		}
	}

	/// <summary>
	/// Builds the text and buttons for the current state. A grant gets a fixed title. A hero with
	/// neither a custom name nor a localized class name key gets the completed or still-processing
	/// layout. Any other hero gets the naming and placing layout. Scripted UI is pumped and
	/// population labels are refreshed after every branch.
	/// </summary>
	public void Refresh()
	{
		StatisticsComponent component = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId).GetComponent<StatisticsComponent>();
		UpdateSellButton();
		if (buildingType == "grant")
		{
			TitleText.text = JB.LocWithParams("recruitment_success_title", Hash.Create("class", JB.Loc(Hero.EntityTemplateId, "Classes")));
			TitleText.applyGradient = true;
			TitleText.gradientTop = Color.yellow;
			TitleText.gradientBottom = new Color(1f, 0.5f, 0f);
			DetailsText.text = JB.Loc("shop_sent_to_inbox");
			ProcessButtonText.text = JB.Loc("button_label_ok");
			ServiceLocator.SoundManager.PlayClip("PortalStinger", 0.6f);
		}
		else if (string.IsNullOrEmpty(Hero.Stats.CustomName) && !JB.HasKey(Hero.EntityTemplateId + "_name", "Classes"))
		{
			if (isComplete)
			{
				ProcessButton.gameObject.SetActive(true);
				if (buildingType == "processing")
				{
					TitleText.gameObject.SetActive(false);
					// A random full name for the hero's sex is taken from the naming template and
					// put into the editable field as a suggestion.
					GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_character_names");
					string randomFullName = entityTemplateByName.GetComponent<HeroNamingComponent>().GetRandomFullName(component.Sex);
					NameField.value = randomFullName;
					NameField.gameObject.SetActive(true);
					DetailsText.text = JB.LocWithParams("hero_swore_oath", Hash.Create("class", JB.Loc(Hero.EntityTemplateId, "Classes"), "buildingName", component.HouseName));
					ProcessButtonText.text = JB.Loc("button_label_place");
					// Placing is possible only when population has room; see populationHasRoom.
					ProcessButton.isEnabled = populationHasRoom();
					showHeroChiclet();
					setBackgroundColor();
					if (ServiceLocator.UIHookManager.IsRunningHook())
					{
						ServiceLocator.UIHookManager.SpotlightedUI = TitleText.gameObject;
					}
					// The story hero gets the generated name as a fixed title instead of an
					// editable field.
					if (Hero.EntityTemplateId == "e_hero_story_firstdarkmage")
					{
						TitleText.text = randomFullName;
						TitleText.gameObject.SetActive(true);
						NameField.gameObject.SetActive(false);
						NameField.ForceDeselect();
					}
				}
				else
				{
					TitleText.text = JB.LocWithParams("recruitment_success_title", Hash.Create("class", JB.Loc(Hero.EntityTemplateId, "Classes")));
					TitleText.applyGradient = true;
					TitleText.gradientTop = Color.yellow;
					TitleText.gradientBottom = new Color(1f, 0.5f, 0f);
					DetailsText.text = JB.LocWithParams("recruitment_success_desc", Hash.Create("class", JB.Loc(Hero.EntityTemplateId, "Classes")));
					ProcessButtonText.text = JB.Loc("button_label_take_oath");
					ServiceLocator.SoundManager.PlayClip("PortalStinger", 0.6f);
				}
			}
			else
			{
				// Still-processing layout: the process button is hidden, a sell option may be
				// shown, and the rush cost is displayed.
				TitleText.text = JB.Loc("recruitment_processing_title");
				DetailsText.text = JB.LocWithParams("recruitment_processing_desc", Hash.Create("class", JB.Loc(Hero.EntityTemplateId, "Classes")));
				ProcessButton.gameObject.SetActive(false);
				if (EmptyIcon != null)
				{
					EmptyIcon.SetActive(true);
				}
				SellRoot.SetActive(CanSell());
				UpdateRushLabels();
				RushRoot.transform.localPosition = new Vector3(157f, RushRoot.transform.localPosition.y, RushRoot.transform.localPosition.z);
				RushRoot.SetActive(true);
				// Turns on Update's polling, so the hero is claimed as soon as processing ends.
				shouldCheckRush = true;
			}
		}
		else
		{
			ProcessButton.gameObject.SetActive(true);
			// An empty custom name is filled from the localized class name key. This writes into
			// the hero data, so later checks treat the hero as named.
			if (string.IsNullOrEmpty(Hero.Stats.CustomName))
			{
				Hero.Stats.CustomName = JB.Loc(Hero.EntityTemplateId + "_name", "Classes");
			}
			// The default is the strength training building; a train point on the map takes
			// priority, otherwise the building follows the hero's primary attribute (Intellect or
			// Agility).
			EntityPersistentData trainPointForEntityTemplateId = GameState.Map.GetTrainPointForEntityTemplateId(Hero.EntityTemplateId);
			string text = "e_building_house_str_train_01";
			if (trainPointForEntityTemplateId != null)
			{
				text = trainPointForEntityTemplateId.EntityTemplateId;
			}
			else
			{
				GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
				StatisticsComponent component2 = entityTemplateByName2.GetComponent<StatisticsComponent>();
				if (component2.PrimaryAttribute == "Intellect")
				{
					text = "e_building_house_int_train_01";
				}
				if (component2.PrimaryAttribute == "Agility")
				{
					text = "e_building_house_agi_train_01";
				}
			}
			string text2 = JB.Loc(text + "_title", "Buildings");
			// Story heroes show their name as a fixed title, and the field is also disabled below;
			// other heroes get an editable field that starts with the current name.
			if (component.StoryHero)
			{
				TitleText.text = Hero.Stats.CustomName;
			}
			else
			{
				TitleText.gameObject.SetActive(false);
				NameField.value = Hero.Stats.CustomName;
				NameField.gameObject.SetActive(true);
			}
			setBackgroundColor();
			DetailsText.text = JB.LocWithParams("hero_swore_oath", Hash.Create("class", JB.Loc(Hero.EntityTemplateId, "Classes"), "buildingName", component.HouseName));
			showHeroChiclet();
			ProcessButton.isEnabled = populationHasRoom();
			ProcessButtonText.text = JB.Loc("button_label_place");
			if (HighlightArrow != null)
			{
				HighlightArrow.SetActive(false);
			}
			if (component.StoryHero && NameField != null)
			{
				NameField.enabled = false;
			}
		}
		// Scripted UI is advanced only while the process button is visible.
		if (ProcessButton.gameObject.activeSelf)
		{
			ServiceLocator.UIHookManager.PumpScriptedUI();
		}
		refreshPopulationLabels();
	}

	/// <summary>
	/// A zero cost appends the localized free label to FinishText and hides the display's cost icon
	/// and text; a positive cost is written as a number into RushText.
	/// </summary>
	protected void UpdateRushLabels()
	{
		if (getRushCost() <= 0)
		{
			RushDisplay component = RushRoot.GetComponent<RushDisplay>();
			if (component != null)
			{
				string text = JB.Loc("free_label");
				if (FinishText != null)
				{
					FinishText.text = FinishText.text + " " + text;
				}
				if ((bool)component.Icon)
				{
					component.Icon.SetActive(false);
				}
				if ((bool)component.Text && (bool)component.Text.gameObject)
				{
					component.Text.gameObject.SetActive(false);
				}
			}
		}
		else
		{
			RushText.text = getRushCost().ToString();
		}
	}

	/// <summary>
	/// Returns early when there is no background sprite. Otherwise the border is set to the
	/// attribute colour, the background to a translucent copy of it, and the matching attribute
	/// icon is shown. An attribute other than the three listed changes nothing.
	/// </summary>
	protected void setBackgroundColor()
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
		StatisticsComponent component = entityTemplateByName.GetComponent<StatisticsComponent>();
		if (!(BackgroundColorSprite != null))
		{
			return;
		}
		switch (component.PrimaryAttribute)
		{
		case "Intellect":
			BorderSprite.color = new Color(0.11372549f, 0.7411765f, 0.7921569f, 1f);
			BackgroundColorSprite.color = new Color(0.11372549f, 0.7411765f, 0.7921569f, 0.27058825f);
			IntIcon.SetActive(true);
			break;
		case "Strength":
			BorderSprite.color = new Color(0.78431374f, 0.21960784f, 0.10980392f, 1f);
			BackgroundColorSprite.color = new Color(0.78431374f, 0.21960784f, 0.10980392f, 0.27058825f);
			StrIcon.SetActive(true);
			break;
		case "Agility":
			BorderSprite.color = new Color(0.28235295f, 0.61960787f, 0.3137255f, 1f);
			BackgroundColorSprite.color = new Color(0.28235295f, 0.61960787f, 0.3137255f, 0.27058825f);
			AgiIcon.SetActive(true);
			break;
		}
	}

	protected void refreshPopulationLabels()
	{
		// In processing mode the hero is not yet in Heroes, so it is counted as one more. Example:
		// 9 heroes, a maximum of 10 and processing mode show "10/10".
		int num = ((buildingType == "processing") ? 1 : 0);
		int num2 = GameState.Player.Heroes.Count + num;
		double counterValue = GameState.Player.GetCounterValue("PopulationMax");
		PopulationText.text = num2 + "/" + counterValue;
		// The warning appears when the count is over the maximum, or in recruitment mode when it
		// equals the maximum. In processing mode 10/10 shows no warning, while recruitment mode
		// with 10 of 10 does. Nothing here hides the warning once it is shown.
		if ((float)num2 > counterValue || ((!(buildingType != "recruitment")) && counterValue == (double)num2))
		{
			PopulationMaxText.text = JB.Loc("recruitment_max_heroes");
			PopulationMaxText.gameObject.SetActive(true);
			PopulationText.color = new Color(0.8666667f, 0.11372549f, 0.11372549f);
		}
	}

	/// <summary>
	/// Strictly below the maximum: 9 heroes with a maximum of 10 gives true, and 10 gives false.
	/// </summary>
	protected bool populationHasRoom()
	{
		return (float)GameState.Player.Heroes.Count < GameState.Player.GetCounterValue("PopulationMax");
	}

	/// <summary>
	/// Returns 0 unless the building is processing. Otherwise the remaining seconds, truncated to
	/// an int, are passed as timeRemaining to the Rush requirements. The result is 0 while
	/// ProcessingFinished is below FreeHeroRushes; after that it is the premium resource amount, or
	/// 0 when the requirements contain none.
	/// </summary>
	protected int getRushCost()
	{
		if (Controller.gameObject.GetComponent<ProcessingInteraction>().isProcessing())
		{
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
			GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
			double num = (double)entityTemplateByName2.GetComponent<StatisticsComponent>().OathTime + BuildingData.Processing.ProcessingStartTime[0];
			Dictionary<string, object> stateVars = new Dictionary<string, object>
			{
				{
					"timeRemaining",
					(int)(num - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d)
				}
			};
			Dictionary<string, int> consumeAmounts = entityTemplateByName.GetComponent<ProcessingComponent>().ProcessingRequirements.GetConsumeAmounts("Rush", stateVars);
			if (GameState.Player.GetCounterValue("ProcessingFinished") < (double)MasterTuningComponent.Instance.FreeHeroRushes)
			{
				return 0;
			}
			if (consumeAmounts.ContainsKey("e_resource_premium"))
			{
				return consumeAmounts["e_resource_premium"];
			}
		}
		return 0;
	}

	protected void showHeroChiclet()
	{
	}

	/// <summary>
	/// Refresh runs first because it decides whether NameField is visible. A visible field either
	/// gets the hook spotlight on the process button or is selected with the keyboard held back.
	/// Building modes then get a sell reward preview, and SetupProfile comes last because it
	/// activates the popup.
	/// </summary>
	protected void SetupHeropanel()
	{
		Refresh();
		if ((bool)NameField && NameField.gameObject.activeSelf)
		{
			if (ServiceLocator.UIHookManager.HandleRecruitedHero())
			{
				ProcessButton.AttachSpotlightArrow(1, false, 1, 0);
				ServiceLocator.UIHookManager.SpotlightedUI = ProcessButton.gameObject;
			}
			else
			{
				NameField.suppressKeyboard = true;
				NameField.suppressDeselect = true;
				NameField.ForceSelect();
			}
		}
		setStatsIcons();
		if (buildingType != "quest" && buildingType != "grant")
		{
			SellButtonText.text = JB.Loc("button_label_sell");
			RightInfoText.gameObject.SetActive(false);
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
			Dictionary<string, object> parameters = new Dictionary<string, object>
			{
				{ "heroId", Hero.EntityId },
				{ "buildingId", BuildingData.EntityId }
			};
			Dictionary<string, double> grants = ServiceLocator.TriggerManager.GetGrants(entityTemplateByName.GetComponent<TriggerComponent>().GetTriggersByKey("OnSell"), parameters);
			// Each sell grant that has an asset adds its icon, but LeftInfoText is overwritten on
			// every pass and ends with the last grant's amount.
			foreach (KeyValuePair<string, double> item in grants)
			{
				GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(item.Key);
				if (entityTemplateByName2.HasComponent<AssetComponent>())
				{
					AssetComponent component = entityTemplateByName2.GetComponent<AssetComponent>();
					ServiceLocator.ResourceCache.Create(component.Icon, SellIconContainer, delegate(GameObject go)
					{
						SellIconContainer.AddChild(go);
						go.transform.localPosition = Vector3.zero;
						go.transform.localScale = Vector3.one;
					}, false);
				}
				LeftInfoText.text = item.Value.ToString("N0");
			}
		}
		SetupProfile();
	}

	public void onIntroAnimationComplete()
	{
		isAnimationComplete = true;
	}

	/// <summary>
	/// Both branches activate the popup; a template without a Profile falls back to enabling the
	/// profile root's own sprite instead of the portrait.
	/// </summary>
	protected void SetupProfile()
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
		AssetComponent component = entityTemplateByName.GetComponent<AssetComponent>();
		if (component.Profile == null)
		{
			ProfileRoot.GetComponent<UISprite>().enabled = true;
			gameObject.SetActive(true);
		}
		else
		{
			HeroPortrait.Init(Hero, true);
			gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Only the first trait that has a CombatType is shown; the break stops the search after it.
	/// Popups without a TraitRoot skip traits entirely.
	/// </summary>
	protected void SetupTrait()
	{
		if (!(TraitRoot != null))
		{
			return;
		}
		StatisticsComponent component = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId).GetComponent<StatisticsComponent>();
		List<string> allTraits = component.GetAllTraits();
		foreach (string item in allTraits)
		{
			GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(item);
			TraitComponent component2 = entityTemplateByName.GetComponent<TraitComponent>();
			if (!string.IsNullOrEmpty(component2.CombatType))
			{
				AssetComponent component3 = entityTemplateByName.GetComponent<AssetComponent>();
				ServiceLocator.ResourceCache.Create(component3.Icon, TraitIconContainer, delegate(GameObject go)
				{
					TraitIconContainer.AddChild(go);
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;
					UIWidget component4 = go.GetComponent<UIWidget>();
					// The spawned trait icon is given draw depth 2.
					component4.depth = 2;
				}, false);
				TraitName.text = JB.Loc(item, "Traits");
				TraitDescription.text = JB.Loc(item + "_desc", "Traits");
				break;
			}
		}
	}

	protected string GetGender()
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
		return entityTemplateByName.GetComponent<StatisticsComponent>().Sex;
	}

	protected string GetClass()
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
		return entityTemplateByName.GetComponent<StatisticsComponent>().Class;
	}

	/// <summary>
	/// Missing or empty ids give "none", so the stats calls in SellHero and handleComplete always
	/// get a value for each recruitment slot.
	/// </summary>
	protected string GetHeroEntityTemplateId(string heroId)
	{
		if (string.IsNullOrEmpty(heroId) || !GameState.Player.Heroes.ContainsKey(heroId))
		{
			return "none";
		}
		return GameState.Player.Heroes[heroId].EntityTemplateId;
	}

	public void setStatsIcons()
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
		if (!(entityTemplateByName == null) && entityTemplateByName.HasComponent<StatisticsComponent>())
		{
			StatisticsComponent component = entityTemplateByName.GetComponent<StatisticsComponent>();
			// Labels fill the last slots of LabelIcons. Example: 4 slots and 2 labels use slots 2
			// and 3. LabelIcons must have at least as many slots as there are labels.
			int num = LabelIcons.Length - component.Labels.Count;
			for (int i = 0; i < component.Labels.Count; i++)
			{
				LabelIcons[num].spriteName = StatisticsComponent.mapLabelToIcon(component.Labels[i]);
				LabelIcons[num].gameObject.SetActive(true);
				num++;
			}
			// The root starts at LABEL_ROOT_X and moves 10 units per extra label: 1 label gives 50
			// and 3 labels give 70.
			int x = 50 + 10 * (component.Labels.Count - 1);
			LabelRoot.transform.localPosition = new Vector3(x, 270f, 0f);
			// One star per evolve level, so StarSprites needs at least EvolveLevel entries.
			for (int j = 0; j < Hero.Stats.EvolveLevel; j++)
			{
				StarSprites[j].SetActive(true);
			}
			if (component.PrimaryAttribute != null)
			{
				AttributeIcon.spriteName = "IconAttribute" + component.PrimaryAttribute + "@sprite";
			}
		}
	}

	/// <summary>
	/// Outside clicks close the popup except for the first dark mage.
	/// </summary>
	public override void OnInterceptorClick()
	{
		if (Hero == null || Hero.EntityTemplateId != GameConstants.FIRST_DARK_MAGE)
		{
			base.OnInterceptorClick();
		}
	}

	/// <summary>
	/// The first sell grant that has an asset supplies the resource, amount and icon for the
	/// confirmation popup. Confirming calls SellHero on this popup by name; if no such grant
	/// exists, the amount shows 0.
	/// </summary>
	public void OnSellClick()
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
		string text = null;
		double result = 0.0;
		string text2 = null;
		Dictionary<string, object> parameters = new Dictionary<string, object>
		{
			{ "heroId", Hero.EntityId },
			{ "buildingId", BuildingData.EntityId }
		};
		Dictionary<string, double> grants = ServiceLocator.TriggerManager.GetGrants(entityTemplateByName.GetComponent<TriggerComponent>().GetTriggersByKey("OnSell"), parameters);
		foreach (KeyValuePair<string, double> item in grants)
		{
			GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(item.Key);
			if (entityTemplateByName2.HasComponent<AssetComponent>())
			{
				result = item.Value;
				text = item.Key;
				AssetComponent component = entityTemplateByName2.GetComponent<AssetComponent>();
				text2 = component.Icon;
				break;
			}
		}
		OneButtonPopup oneButtonPopup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
		oneButtonPopup.SetupSell(JB.Loc("sell_hero_title"), JB.LocWithParams("sell_hero_desc", Hash.Create("hero", JB.Loc(Hero.EntityTemplateId, "Classes"), "amount", result.ToString(), "itemName", JB.Loc(text, "Resources"))), JB.Loc("sell_hero_desc2"), result, JB.Loc("button_label_keep_hero"), text2, JB.Loc("button_label_sell"), this, "SellHero");
	}

	/// <summary>
	/// didSell is set before anything else so that Update cannot claim the hero while the sale goes
	/// through. The grant is looked up again only to show the resource flyup; RefocusOnBuilding is
	/// cleared before Close.
	/// </summary>
	public void SellHero()
	{
		didSell = true;
		if (buildingType == "recruitment")
		{
			ServiceLocator.Stats.Count("hero", "grant", Hero.EntityTemplateId, BuildingData.EntityTemplateId, GetClass(), GetGender());
			ServiceLocator.Stats.Count("building", "summon_collect", BuildingData.EntityTemplateId, "sell", GetHeroEntityTemplateId(BuildingData.Recruitment.Hero0), GetHeroEntityTemplateId(BuildingData.Recruitment.Hero1));
			PromptToSendAgain(BuildingData.Recruitment.Hero0, BuildingData.Recruitment.Hero1);
		}
		else
		{
			ServiceLocator.Stats.Count("hero", "sell", Hero.EntityTemplateId, "oathstone", GetClass(), GetGender());
			ServiceLocator.Stats.Count("building", "oathstone_collect", BuildingData.EntityTemplateId, "sell", Hero.EntityTemplateId, GetGender());
		}
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId);
		double amount = 0.0;
		Dictionary<string, object> parameters = new Dictionary<string, object>
		{
			{ "heroId", Hero.EntityId },
			{ "buildingId", BuildingData.EntityId }
		};
		Dictionary<string, double> grants = ServiceLocator.TriggerManager.GetGrants(entityTemplateByName.GetComponent<TriggerComponent>().GetTriggersByKey("OnSell"), parameters);
		string text = null;
		foreach (KeyValuePair<string, double> item in grants)
		{
			GameObject entityTemplateByName2 = ServiceLocator.EntityTemplates.getEntityTemplateByName(item.Key);
			if (entityTemplateByName2.HasComponent<AssetComponent>())
			{
				amount = item.Value;
				text = item.Key;
				break;
			}
		}
		if (!string.IsNullOrEmpty(text))
		{
			ServiceLocator.UIManager.ShowResourceFlyup(text, amount, 0f);
		}
		ServiceLocator.SoundManager.PlayClip("GM_ui_sell_hero_02");
		ServiceLocator.RecruitmentManager.SellRecruit(BuildingData.EntityId, Hero.EntityId);
		RefocusOnBuilding = false;
		ServiceLocator.LocalNotifManager.ScheduleAllNotifs();
		Close();
	}

	/// <summary>
	/// When complete, processing mode requires a name unless the hero is a story hero, and submits
	/// it first. Rush mode is flagged while RecruitFinished is between 1 and FreeHeroRushes; with
	/// FreeHeroRushes 3, values 1 to 3 qualify. An unfinished building goes to the rush chain
	/// instead.
	/// </summary>
	public void OnProcessClick()
	{
		if (isComplete)
		{
			if (buildingType == "processing")
			{
				StatisticsComponent component = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId).GetComponent<StatisticsComponent>();
				if (string.IsNullOrEmpty(NameField.value) && !component.StoryHero)
				{
					ServiceLocator.UIManager.ShowFlyupText(JB.Loc("screenname_enter"), FlyupTextBehavior.DEFAULT, "FlyupText");
					if (ProcessButton.GetSpotlightClicks() > 0)
					{
						ProcessButton.AddSpotlightClick();
					}
					return;
				}
				OnSubmitName();
			}
			ServiceLocator.LocalNotifManager.ScheduleAllNotifs();
			if (GameState.Player.GetCounterValue("RecruitFinished") - 1.0 < (double)MasterTuningComponent.Instance.FreeHeroRushes && GameState.Player.GetCounterValue("RecruitFinished") > 0.0)
			{
				ServiceLocator.RecruitmentManager.IsProcessingRushMode = true;
			}
			handleComplete();
		}
		else
		{
			if (GameState.Player.GetCounterValue("RecruitFinished") - 1.0 < (double)MasterTuningComponent.Instance.FreeHeroRushes && GameState.Player.GetCounterValue("RecruitFinished") > 0.0)
			{
				ServiceLocator.RecruitmentManager.IsProcessingRushMode = true;
			}
			OnRush();
		}
	}

	/// <summary>
	/// Rush chain: ProcessingInteraction calls back OnRushProcessingConfirmed by name, then
	/// RushProcessingConfirmed calls back OnRushComplete, which closes the popup.
	/// </summary>
	protected void OnRush()
	{
		Controller.gameObject.GetComponent<ProcessingInteraction>().OnRush(this, "OnRushProcessingConfirmed");
	}

	public void OnRushProcessingConfirmed()
	{
		Controller.gameObject.GetComponent<ProcessingInteraction>().RushProcessingConfirmed(this, "OnRushComplete");
	}

	public void OnRushComplete()
	{
		Close();
	}

	/// <summary>
	/// SetupHeropanel selects the field with the keyboard held back; the first press releases that
	/// and selects again so the keyboard can appear.
	/// </summary>
	public void OnInputPress()
	{
		if (NameField.suppressKeyboard)
		{
			NameField.suppressKeyboard = false;
			NameField.suppressDeselect = false;
			NameField.ForceSelect();
		}
	}

	/// <summary>
	/// Only a value of exactly one character is upper-cased, which capitalizes the first letter
	/// typed; longer values are left as they are.
	/// </summary>
	public void OnTyping()
	{
		if (NameField.gameObject.activeSelf && NameField.value.Length == 1)
		{
			NameField.value = NameField.value.ToUpper();
		}
	}

	/// <summary>
	/// Only a non-story hero with a non-empty, changed name is renamed. Refresh runs before the
	/// server call so that the popup switches to the named layout.
	/// </summary>
	public void OnSubmitName()
	{
		StatisticsComponent component = ServiceLocator.EntityTemplates.getEntityTemplateByName(Hero.EntityTemplateId).GetComponent<StatisticsComponent>();
		if (!component.StoryHero && !string.IsNullOrEmpty(NameField.value) && Hero.Stats.CustomName != NameField.value)
		{
			ProcessButton.isEnabled = populationHasRoom();
			Hero.Stats.CustomName = NameField.value;
			Refresh();
			ServiceLocator.RecruitmentManager.NameHero(BuildingData.EntityId, Hero.EntityId, Hero.Stats.CustomName);
		}
	}

	public void PromptToSendAgain(string hero1, string hero2)
	{
		if (GameState.Player.CanSeeRecruitAgainExperience)
		{
		}
	}

	/// <summary>
	/// flag marks the branches that end by closing the popup; the population-full and unnamed
	/// branches leave it open so the player can act.
	/// </summary>
	protected void handleComplete()
	{
		bool flag = false;
		if (buildingType == "recruitment")
		{
			if (Hero.EntityTemplateId == "e_hero_bard_male")
			{
				ServiceLocator.Raffle.RecordRaffleTicket("Summoned a male bard", 10);
			}
			if (Hero.EntityTemplateId == "e_hero_captain_female")
			{
				ServiceLocator.Raffle.RecordRaffleTicket("Summoned a female captain", 10);
			}
			ServiceLocator.Stats.Count("hero", "grant", Hero.EntityTemplateId, BuildingData.EntityTemplateId, GetClass(), GetGender());
			ServiceLocator.Stats.Count("building", "summon_collect", BuildingData.EntityTemplateId, "oath", GetHeroEntityTemplateId(BuildingData.Recruitment.Hero0), GetHeroEntityTemplateId(BuildingData.Recruitment.Hero1));
			// The recruitment slot ids are read before StartHeroProcessingFlow so that the
			// follow-up prompt gets the ids as they were.
			string hero = BuildingData.Recruitment.Hero0;
			string hero2 = BuildingData.Recruitment.Hero1;
			if (ServiceLocator.RecruitmentManager.StartHeroProcessingFlow(BuildingData.EntityId, Hero.EntityId))
			{
				PromptToSendAgain(hero, hero2);
			}
			flag = true;
		}
		else if (buildingType == "quest")
		{
			if (isQuestRush)
			{
				bool didRerollHero = false;
				ServiceLocator.QuestManager.RushQuest(questId, true, true, parentPopup, out didRerollHero);
			}
			else
			{
				ServiceLocator.QuestManager.CompleteQuest(questId, true, true, parentPopup);
			}
			// The quest details popup, when present, is closed after the quest is completed or
			// rushed.
			if (parentPopup != null)
			{
				parentPopup.CloseAfterRecruitSuccess();
			}
			ServiceLocator.Stats.Count("hero", "grant", Hero.EntityTemplateId, questId, GetClass(), GetGender());
			flag = true;
		}
		else if (buildingType == "grant")
		{
			flag = true;
			// The inbox notice is shown 0.35 seconds later, after this popup has closed; the
			// delegate still reads Hero at that time.
			ServiceLocator.CoroutineEngine.SetTimeout(0.35f, delegate
			{
				string text = JB.LocWithParams("inbox_defer", Hash.Create("item", JB.Loc(Hero.EntityTemplateId, "Classes")));
				ServiceLocator.UIManager.ShowFlyupText(text, FlyupTextBehavior.DEFAULT, "FlyupText");
				ServiceLocator.SoundManager.PlayClip("GM_collect_generic_item_01");
			});
		}
		else if (!string.IsNullOrEmpty(Hero.Stats.CustomName))
		{
			if (!populationHasRoom())
			{
				ServiceLocator.UIManager.ShowFlyupText(JB.Loc("recruitment_max_heroes"), FlyupTextBehavior.ERROR, "FlyupText");
			}
			else
			{
				NameField.ForceDeselect();
				ServiceLocator.Stats.Count("building", "oathstone_collect", BuildingData.EntityTemplateId, "accept", Hero.EntityTemplateId, GetGender());
				ServiceLocator.RecruitmentManager.AcceptHero(BuildingData.EntityId);
				if (buildingType == "processing")
				{
					ServiceLocator.UIHookManager.TryEndOnRecruitedHero(gameObject, 0f);
				}
				flag = true;
			}
		}
		else
		{
			// A hero without a name cannot be collected; the player is told to choose one.
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("collect_hero_player_choose"), FlyupTextBehavior.ERROR, "FlyupText");
		}
		if (flag)
		{
			RefocusOnBuilding = false;
			Close();
		}
	}
}
