/*
 * Drives the lab popup for PVP units, which switches between a scrolling list of research options
 * and a detail view for one chosen research. Setup reads the building's saved research data and
 * its template's ResearchContainerComponent, and BeginRender shows the option list when no
 * research is in progress. Each PVPResearchItem calls back into OnResearchItemSelected, which
 * builds a temporary unit, its animated rig and a stat preview for the next level. From the detail
 * view the player either starts the research by paying its costs or rushes it with gems, which
 * starts and immediately completes it. The clickEnabled flag blocks further input once a start or
 * rush succeeds and the popup is about to close.
 */
using System.Collections.Generic;

using UnityEngine;

public class PVPResearchPopup : PopupBehavior
{
	public static PVPResearchPopup Instance;

	public UILabel TitleLabel;
	public UILabel DescriptionLabel;

	public UIGrid OptionGrid;
	public GameObject ScrollRoot;

	/// These are the different view states defined by object roots
	public GameObject CreatureDetailsGO;
	public GameObject ResearchOptionsGO;
	public GameObject DescriptionGO;

	/// The rig for the options go here
	/// Either a locked or current creature
	public GameObject CreatureRigAnchorGO;

	public UILabel CreatureTitle;
	public UILabel StrengthLabel;
	public UILabel NextStrengthLabel;
	public UILabel AgilityLabel;
	public UILabel NextAgilityLabel;
	public UILabel IntellectLabel;
	public UILabel NextIntellectLabel;
	public UILabel AbilityHeaderLabel;
	public UILabel AbilityDetailsLabel;

	public UILabel CurrentLevelLabel;
	public UILabel RushCostLabel;
	public UILabel InstantUpgradeLabel;
	public UILabel TimeToCompleteLabel;

	public UILabel Cost1Label;
	public GameObject Cost1Icon;
	public GameObject Cost1BG;
	public UILabel Cost2Label;
	public GameObject Cost2Icon;
	public GameObject Cost2BG;

	public GameObject UpgradeRootGO;
	public GameObject InstantUpgradeGO;
	public GameObject DividerGO;
	public GameObject UpgradeLockedGO;

	public GameObject FlyupPrefabGO;
	public UIProgressBar MaterialBar;
	public UILabel MaterialValue;

	public UIParticleSystem LevelUpGlow;

	/// <summary>
	/// BuildingData is the fixture's saved state and ResearchContainerData its research part;
	/// ResearchContainer is the template component that interprets it, so research queries pass
	/// ResearchContainerData to ResearchContainer.
	/// </summary>
	[System.NonSerialized]
	public EntityPersistentData BuildingData;
	[System.NonSerialized]
	public ResearchContainerData ResearchContainerData;
	[System.NonSerialized]
	public ResearchContainerComponent ResearchContainer;

	[System.NonSerialized]
	public List<PVPResearchItem> ResearchItems;
	[System.NonSerialized]
	public ResearchComponent SelectedResearch;
	/// <summary>
	/// A live entity created for each selection, destroyed when another research is selected or
	/// when CloseClicked runs.
	/// </summary>
	[System.NonSerialized]
	public GameObject SelectedUnit;
	/// <summary>
	/// The selected unit's visual, destroyed when the view returns to the options list.
	/// </summary>
	[System.NonSerialized]
	public GameObject Rig;
	/// <summary>
	/// The level the selected research would reach, InferLevel() + 1; it drives both the stat
	/// preview and the level label.
	/// </summary>
	[System.NonSerialized]
	public int NextLevel;

	[System.NonSerialized]
	public InteractionController Controller;
	/// <summary>
	/// Set true in Setup and false once a start or rush succeeds, so repeated clicks during the
	/// closing delay do nothing.
	/// </summary>
	protected bool clickEnabled;

	public void Setup(InteractionController ic)
	{
		HideHUD = true;

		BuildingData = ic.FixtureData;
		Controller = ic;
		clickEnabled = true;

		ResearchContainerData = BuildingData.Research;
		// The container component comes from the building's template, while its progress comes
		// from the fixture's saved data read above.
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(ic.EntityTemplateId, false);
		ResearchContainer = template.GetComponent<ResearchContainerComponent>();

		doSetup();
	}

	protected void doSetup()
	{
		ServiceLocator.UIManager.OnPopupReady(this);

		BeginRender();
	}

	public void BeginRender()
	{
		/// Check if research is already in progresss

		if (ResearchContainer.HasActiveResearch(ResearchContainerData))
		{
			// SHOW ACTIVE RESEARCH
			SetupActiveResearch();
		} else
		{
			/// No active research, show potential offerings

			SetupResearchOptions();
		}

		ServiceLocator.UIHookManager.PumpScriptedUI();
	}

	public void SetupActiveResearch()
	{

	}
	
	public void PopulateCurrentArchon()
	{
		// The bar is balance over capacity, e.g. 300 of 1200 gives 0.25; ForceUpdate redraws it
		// immediately rather than waiting for the bar's own update.
		MaterialValue.text = GameState.Player.GetResourceValue("e_resource_upgradematerials").ToString("N0");
		MaterialBar.value = (float)(GameState.Player.GetResourceValue("e_resource_upgradematerials")
		/ GameState.Player.GetResourceValue("e_resource_upgradematerials_capacity"));
		MaterialBar.ForceUpdate();
	}

	#region Button Callbacks
	public void OnBackClick()
	{
		if (!clickEnabled)
		{
			return;
		}

		SetupResearchOptions();
	}
				
	public void OnResearchItemSelected(ResearchComponent rsc)
	{
		DisplayResearch(rsc);
	}
	
	public void DisplayResearch(ResearchComponent rsc)
	{
		SelectedResearch = rsc;

		/// Cleanup the previous selected unit if it exists.
		if(SelectedUnit != null)
		{
			Destroy(SelectedUnit);
		}

		/// Create and render the starting state of the unti for the researchItem
		NextLevel = SelectedResearch.InferLevel() + 1;

		// The unit is created from the research's related template and initialized so RenderStats
		// can read its stats.
		SelectedUnit = ServiceLocator.EntityTemplates.createEntityByName(rsc.RelatedEntityTemplateId, false);
		SelectedUnit.GetData().Initialize(SelectedUnit);
		// The rig loads asynchronously and is only parented to the anchor once rigLoadedCallBack
		// runs.
		SetupRig();

		SetupPVPUnitDetails();
		SetupPVPUnitStats();
		
		SetupStartLockedState();

		// The view roots switch only after every label has been filled.
		CreatureDetailsGO.gameObject.SetActive(true);
		DescriptionGO.gameObject.SetActive(false);
		ResearchOptionsGO.gameObject.SetActive(false);

		PopulateCurrentArchon();
	}


	public int CalculateInstantUpgradeCost()
	{
		int cost = 0;
		int contractDurationSeconds = SelectedResearch.DurationSeconds;

		Dictionary<string, object> parameters = new Dictionary<string, object>();
		// The rush price is computed as if the whole duration remains, since nothing has been
		// started yet.
		parameters["timeRemaining"] = (int)contractDurationSeconds;

		/// Get the costs for the inprogress
		Dictionary<string, int> rushCosts = SelectedResearch.Requirements.GetConsumeAmounts("Rush", parameters);
		
		if(rushCosts.ContainsKey("e_resource_premium"))
		{
			cost = rushCosts["e_resource_premium"];
		}

		// Each up-front cost is converted to its gem price and added, e.g. a rush of 50 gems plus
		// a resource cost priced at 20 gems gives 70.
		Dictionary<string, int> investmentCosts = SelectedResearch.Requirements.GetConsumeAmounts("Costs", null);
		
		/// If there are upfront costs, they will include premium instead of eternal powere
		/// convert this to premium cost as a one time deal
		foreach(KeyValuePair<string, int> currencyAmount in investmentCosts)
		{
			cost += ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(currencyAmount.Key, currencyAmount.Value, false, false);
		}

		return cost;
	}

	public void SetupPVPUnitDetails()
	{
		CreatureTitle.text = JB.Loc(SelectedResearch.RelatedEntityTemplateId, "Resources");
		AbilityHeaderLabel.text = JB.Loc(SelectedResearch.RelatedEntityTemplateId + "_ability_title", "Resources");
		AbilityDetailsLabel.text = JB.Loc(SelectedResearch.RelatedEntityTemplateId + "_ability_desc", "Resources");
	}

	public void SetupPVPUnitStats()
	{
		RenderStats(SelectedUnit.GetData());
	}


	public void UpdateCombatValueLabel(float value)
	{
		StrengthLabel.text = JB.LocWithParams("train_popup_Strength_value", Hash.Create("value", (value).ToString("N0")));
	}

	public void UpdateAgilityValueLabel(float value)
	{
		AgilityLabel.text = JB.LocWithParams("train_popup_Agility_value", Hash.Create("value", (value).ToString("N0")));
	}

	public void UpdateIntellectValueLabel(float value)
	{
		IntellectLabel.text = JB.LocWithParams("train_popup_Intellect_value", Hash.Create("value", (value).ToString("N0")));
	}

	public void RenderStats(EntityPersistentData data)
	{
		// Stats are indexed by stat name, then "base"; a missing "Strength", "Intellect" or
		// "Agility" entry throws KeyNotFoundException.
		Dictionary<string, Dictionary<string, float>> stats = data.AllStats;
		UpdateCombatValueLabel(stats["Strength"]["base"]);
		UpdateIntellectValueLabel(stats["Intellect"]["base"]);
		UpdateAgilityValueLabel(stats["Agility"]["base"]);

		// A throwaway entity, initialized from SelectedUnit and given EvolveLevelOverride =
		// NextLevel, supplies the next level's stats; the difference becomes each "+" label, e.g.
		// Strength 120 now and 135 next shows "+15".
		GameObject nextLevelTemplate = ServiceLocator.EntityTemplates.createEntityByName(SelectedResearch.RelatedEntityTemplateId, false);
		nextLevelTemplate.GetData().Initialize(SelectedUnit);
		nextLevelTemplate.GetData().Stats.EvolveLevelOverride = NextLevel;
		Dictionary<string, Dictionary<string, float>> nextLevelStats = nextLevelTemplate.GetData().AllStats;

		float strGain = (nextLevelStats["Strength"]["base"] - stats["Strength"]["base"]);
		float intGain = (nextLevelStats["Intellect"]["base"] - stats["Intellect"]["base"]);
		float agiGain = (nextLevelStats["Agility"]["base"] - stats["Agility"]["base"]);

		NextStrengthLabel.text = "+" + strGain.ToString("N0");
		NextAgilityLabel.text = "+" + agiGain.ToString("N0");
		NextIntellectLabel.text = "+" + intGain.ToString("N0"); 

		// The preview entity is destroyed once its stats are read, so only SelectedUnit stays
		// alive.
		Destroy(nextLevelTemplate);
	}

	public void SetupStartLockedState()
	{
		if (SelectedResearch.IsLocked)
		{
			UpgradeRootGO.SetActive(false);
			InstantUpgradeGO.SetActive(false);
			DividerGO.SetActive(false);
			UpgradeLockedGO.SetActive(true);

			// The message comes from the research's "Locked" requirement.
			UpgradeLockedGO.GetComponent<UILabel>().text = SelectedResearch.Requirements.GetLocalizedMessage("Locked");
		} else
		{
			UpgradeRootGO.SetActive(true);
			InstantUpgradeGO.SetActive(true);
			DividerGO.SetActive(true);
			UpgradeLockedGO.SetActive(false);

			// Rush cost and duration are shown only for unlocked research, since locked research
			// hides the whole upgrade area.
			RushCostLabel.text = CalculateInstantUpgradeCost().ToString("N0");
			TimeToCompleteLabel.text = Util.FormatTime(SelectedResearch.DurationSeconds, true, false);

			SetupCosts();
		}

		// The level label is set in both branches and always shows the level that would be
		// reached.
		CurrentLevelLabel.text = JB.LocWithParams("research_upgrade_level", "Research", Hash.Create("level", NextLevel.ToString("N0")));
	}

	public void SetupCosts()
	{
		/// Add the first starting cost
		Dictionary<string, int> startCosts = SelectedResearch.Requirements.GetConsumeAmounts("Costs", null);

		// All cost boxes are hidden first so that a research with fewer costs does not keep boxes
		// left over from a previous selection.
		Cost1Label.gameObject.SetActive(false);
		Cost1BG.SetActive(false);
		Cost2Label.gameObject.SetActive(false);
		Cost2BG.SetActive(false);

		int costCount = 0;
		// Only the first two entries, in dictionary enumeration order, fill the two boxes.
		foreach (KeyValuePair<string, int> currencyAmount in startCosts)
		{
			/// Fill the open cost box
			if (costCount == 0)
			{
				Cost1Label.gameObject.SetActive(true);
				Cost1BG.SetActive(true);

				Cost1Label.text = currencyAmount.Value.ToString("N0");
				// The label is tinted when the player's balance is below the required amount.
				if (GameState.Player.GetResourceValue(currencyAmount.Key) < currencyAmount.Value)
				{
					Cost1Label.color = new Color(253f / 255f, 104f / 255f, 48f / 255f);
				}

				GameObject iconEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(currencyAmount.Key, false);
				if (iconEt != null)
				{
					AssetComponent ac = iconEt.GetComponent<AssetComponent>();
					if (ac != null)
					{
						ServiceLocator.ResourceCache.Create(ac.Icon, Cost1Icon, delegate(GameObject go) {
							Cost1Icon.AddChild(go);
							go.transform.localPosition = Vector3.zero;
							go.transform.localScale = Vector3.one;
							go.GetComponent<UIWidget>().depth = Cost1Label.depth;
						});
					} else
					{
						GameLog.warn("AssetComponent not found for " + currencyAmount.Key);
					}
				} else
				{
					GameLog.warn("Invalid cost resource " + currencyAmount.Key);
				}
			}

			/// Fill the open cost box
			if (costCount == 1)
			{
				Cost2Label.gameObject.SetActive(true);
				Cost2BG.SetActive(true);

				Cost2Label.text = currencyAmount.Value.ToString("N0");
				if (GameState.Player.GetResourceValue(currencyAmount.Key) < currencyAmount.Value)
				{
					Cost2Label.color = new Color(253f / 255f, 104f / 255f, 48f / 255f);
				}


				GameObject iconEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(currencyAmount.Key, false);
				if (iconEt != null)
				{
					AssetComponent ac = iconEt.GetComponent<AssetComponent>();
					if (ac != null)
					{
						ServiceLocator.ResourceCache.Create(ac.Icon, Cost2Icon, delegate(GameObject go) {
							Cost2Icon.AddChild(go);
							go.transform.localPosition = Vector3.zero;
							go.transform.localScale = Vector3.one;
							go.GetComponent<UIWidget>().depth = Cost2Label.depth;
						});
					} else
					{
						GameLog.warn("AssetComponent not found for " + currencyAmount.Key);
					}
				} else
				{
					GameLog.warn("Invalid cost resource " + currencyAmount.Key);
				}
			}

			// With three or more costs, the third pass finds costCount at 2 and stops before
			// incrementing, so costCount never exceeds 2.
			if (costCount > 1)
			{
				break;
			}

			costCount++;
		}

		// costCount ends at 1 only when there is exactly one cost (zero costs leave it at 0 with
		// every box hidden); then the single box is moved to fixed local positions.
		if (costCount == 1)
		{
			Cost1Label.transform.localPosition = new Vector3(291f, -176f);
			Cost1BG.transform.localPosition = new Vector3(638f, -9f);
		}
	}

	public void OnRushStartClick()
	{
		if (!clickEnabled)
		{
			return;
		}

		DoRush(false);
	}

	public void OnRushConfirmed()
	{
		DoRush(true);
	}

	public void DoRush(bool confirmed)
	{
		/// Unpack the costs
		Dictionary<string, int> startCosts = SelectedResearch.Requirements.GetConsumeDeltas("Costs", null);

		/// First check if the player can afford the entire rush
		bool canAfford = GameState.Player.CanPurchaseCurrencies(startCosts, true);
		// If the player cannot cover these currencies, the method does nothing.
		if (canAfford)
		{
			int diamondCost = CalculateInstantUpgradeCost();
			/// Then check if the player has enough gems
			if (diamondCost <= GameState.Player.GetResourceValue("e_resource_premium"))
			{
				if (!confirmed)
				{
					/// Fire a notice to get confirmation from the player

					int nextLevel = SelectedResearch.InferLevel() + 1;
					string researchName = JB.Loc(SelectedResearch.GetEntityTemplateId() + "_title", "Research") + " " + nextLevel;
					string body = JB.LocWithParams("rush_research_body", Hash.Create("researchName", researchName, "amount", diamondCost.ToString("N0")));

					// The confirmation calls back by method name, so renaming OnRushConfirmed
					// would break the confirmed path.
					ServiceLocator.UIManager.ConfirmPremiumPurchase(JB.Loc("rush_research_title"), body, diamondCost, this, "OnRushConfirmed");
				} else
				{
					/// Attempt to spend all of the resources
					/// directly insted of using the OutOfResourcePopup

					Dictionary<string, int> investmentCosts = SelectedResearch.Requirements.GetConsumeAmounts("Costs", null);
					
					/// Attempt to begin the research as if a normal user did
					if (GameState.Player.AttemptBulkCurrencyExchange(investmentCosts, "research_instant", SelectedResearch.GetEntityTemplateId()) && BeginResearch())
					{
						/// Find the research that was just started and complete it
						List<ResearchInProgress> inProgress = ResearchContainer.GetActiveResearch(ResearchContainerData);
						ResearchInProgress startedResearch = null;

						// If several in-progress entries share the template id, the last one found
						// is completed.
						foreach (ResearchInProgress ip in inProgress)
						{
							if (ip.EntityTemplateId == SelectedResearch.GetEntityTemplateId())
							{
								startedResearch = ip;
							}
						}

						if (startedResearch != null)
						{
							ServiceLocator.Stats.Purchase("e_resource_time_seconds", "e_resource_premium", diamondCost, startedResearch.Research.DurationSeconds, "research_instant");
							ServiceLocator.Stats.Count("building", "research_complete", BuildingData.EntityTemplateId, SelectedResearch.GetEntityTemplateId(), string.Empty, "instant");

							// Completion happens only after the purchase and completion stats are
							// recorded.
							ResearchContainer.CompleteResearch(startedResearch, true);
							clickEnabled = false;
							// Clicks stay disabled while, after one second, the building is
							// deselected if it is still selected and the popup closes.
							this.SetTimeout(1.0f, delegate() {
								if (Controller != null && Controller.IsFixtureSelected())
								{
									Controller.map.DeselectActiveFixture(true);
								}
								Close();
							});
						} else
						{
							GameLog.warn("FAILED TO FIND NEWLY STARTED RESARCH");
						}
					}
				}
			} else
			{
				// Too few gems opens the shop's gems tab, passing the research id as context.
				ShopPopup sp = ServiceLocator.UIManager.OpenPopupImmediate<ShopPopup>("ShopPopup", true, false);
				sp.Setup(ServiceLocator.UIManager.TownHUD, string.Empty, "Gems", new object[] { "research", SelectedResearch.GetEntityTemplateId() });
			}
		}
	}

	public void OnUpgradeStartClick()
	{
		if (!clickEnabled)
		{
			return;
		}

		// On success the popup closes after one second; on failure clicks stay enabled so the
		// player can retry.
		if (BeginResearch())
		{
			clickEnabled = false;
			this.SetTimeout(1.0f, Close);
		}
	}

	public bool BeginResearch()
	{
		Dictionary<string, int> startCosts = SelectedResearch.Requirements.GetConsumeDeltas("Costs", null);
		bool needCosts = false;

		foreach (KeyValuePair<string, int> currencyAmount in startCosts)
		{
			// Any positive delta means the player still lacks part of a start cost.
			if (currencyAmount.Value > 0)
			{
				needCosts = true;
				break;
			}
		}

		OutOfResourcePopupBehavior popup;
		if (needCosts)
		{
			// The out-of-resource popup is given OnUpgradeStartClick by name as its callback, so a
			// retry goes back through the click guard.
			popup = ServiceLocator.UIManager.ShowOutOfResource(startCosts, "research_begin", SelectedResearch.GetEntityTemplateId(), this, "OnUpgradeStartClick");
			if (popup != null)
			{
				// Records each resource bought through that popup against this research.
				popup.SpendCallback = delegate(string requiredResource, string paidResource, int gemCost, int quantityPurchased) {
					ServiceLocator.Stats.Purchase(requiredResource, paidResource, gemCost, quantityPurchased, "research", "resources", SelectedResearch.GetEntityTemplateId());
				};
			}
			// Returning false stops both OnUpgradeStartClick and DoRush from proceeding.
			return false;
		}
		
		LevelUpGlow.gameObject.SetActive(true);
		LevelUpGlow.Play();

		ServiceLocator.Stats.Count("building", "research_start", BuildingData.EntityTemplateId, SelectedResearch.GetEntityTemplateId());
		ServiceLocator.SoundManager.PlayClip("GM_Building_tap_laboratory_01");
		// The research starts first, and only then are the "Costs" requirements processed.
		SelectedResearch.BeginResearch(BuildingData);
		SelectedResearch.Requirements.Process("Costs");

		return true;
	}

	public void SetupRig()
	{
		// Get our Asset component for the Creature.
		AssetComponent playerAssetComponent = SelectedUnit.GetComponent<AssetComponent>();

		// The rig is loaded from the unit's AssetComponent and plays "TownIdle" once its
		// RigComponent finishes loading.
		JuiceboxCharacterController characterController = JuiceboxCharacterController.LoadCharacter(playerAssetComponent);
		Rig = characterController.gameObject;
		RigComponent rc = Rig.AddComponent<RigComponent>();
		rc.Init(SelectedUnit.GetData(), "TownIdle", rigLoadedCallBack);
	}

	public void rigLoadedCallBack()
	{
		Rig.GetComponent<RigComponent>().PlayDefaultAnimation();

		CreatureRigAnchorGO.AddChild(Rig);

		// Two specific templates sit 50 units lower in the anchor; every other unit sits at the
		// origin.
		if (SelectedUnit.GetEntityTemplateId() == "e_item_pvp_04" || SelectedUnit.GetEntityTemplateId() == "e_item_pvp_05")
		{
			Rig.transform.localPosition = new Vector3(0, -50, 0);
		} else
		{
			Rig.transform.localPosition = new Vector3(0, 0, 0);
		}

		Rig.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

		// Attaches UItk2dObject targeting CreatureTitle with the FRONT render type, tying the
		// rig's drawing to that label.
		UItk2dObject tk2dObject = Rig.AddComponent<UItk2dObject>();
		tk2dObject.m_target = CreatureTitle;
		tk2dObject.m_type = UItk2dObject.RenderType.FRONT;
	}

	/// We don't need a prepopulated list since the options are larger and won't be rarely accessed or compared
	/// this is the default state
	public void SetupResearchOptions()
	{
		CreatureDetailsGO.gameObject.SetActive(false);
		DescriptionGO.gameObject.SetActive(true);
		ResearchOptionsGO.gameObject.SetActive(true);

		if (Rig != null)
		{
			Destroy(Rig);
		}

		// A fresh list is built on every call, so ResearchItems only holds the tiles created by
		// this call.
		List<ResearchComponent> availableResearch = ResearchContainer.AvailableResearch;
		ResearchItems = new List<PVPResearchItem>();
		/// Remove past items
		foreach (Transform t in OptionGrid.GetChildList())
		{
			OptionGrid.RemoveChild(t);
			// DestroyImmediate removes the old tiles at once rather than at frame end, so the grid
			// holds only the new tiles when it repositions.
			DestroyImmediate(t.gameObject);
		}

		/// Render the current set of options
		foreach (ResearchComponent rsc in availableResearch)
		{
			AddResearchOption(rsc);
		}

		RefreshScrollPanel();
	}

	protected void AddResearchOption(ResearchComponent rsc)
	{
		GameObject LabItem = ServiceLocator.ResourceCache.FetchPrefabFromDisk("LabCreatureItem");
		// Each tile forwards drags to the scroll view on the grid's parent, so dragging a tile
		// scrolls the list.
		LabItem.GetComponent<UIDragScrollView>().scrollView = OptionGrid.transform.parent.gameObject.GetComponent<UIScrollView>();

		/// parent references will need to be filled so provide these as a callback
		LabItem.GetComponent<PVPResearchItem>().Init(rsc, this);

		// Tiles are named after the research template id.
		LabItem.name = rsc.GetEntityTemplateId();
		OptionGrid.AddChild(LabItem.transform);
		LabItem.transform.localScale = Vector3.one;

		ResearchItems.Add(LabItem.GetComponent<PVPResearchItem>());
	}

	public void RefreshScrollPanel()
	{
		/// Adjust the scroll panel to start at the top
		OptionGrid.transform.localPosition = new Vector3(-310, 260, 0);
		// The scroll panel is set one depth above the popup's own panel so the list draws over the
		// popup.
		OptionGrid.transform.parent.gameObject.GetComponent<UIPanel>().depth = gameObject.GetComponent<UIPanel>().depth + 1;

		// Reposition lays out the children added above starting from the reset position.
		OptionGrid.Reposition();
	}
	#endregion

	public override void Close()
	{
		Instance = null;

		// The HUD is resynced before the base close runs.
		ServiceLocator.UIManager.TownHUD.SyncHUD(false);

		base.Close();
	}

	public void CloseClicked()
	{
		if (SelectedUnit != null)
		{
			// Only the selected unit entity is destroyed here, before the regular close.
			Destroy(SelectedUnit);
		}
		Close();
	}
}
