/*
 * Runs a map fixture's upgrade on the client. It offers the upgrade, starts a timed upgrade, shows
 * the construction fence and progress chiclet, and completes the upgrade when the timer ends, by a
 * rush, or instantly for premium currency. Init binds the fixture's entity template, its
 * UpgradeComponent and the persisted UpgradeData. UpdateInteraction then polls, treating a live
 * fence object as the sign that an upgrade is on screen: once the controller stops reporting
 * upgrading while the fence exists, FinishUpgrade runs. Each completion path queues a server
 * transaction, swaps the fixture to the next template through UpgradeFixture and plays the
 * completion animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UpgradeInteraction : BaseInteraction
{
	//-----------------------------------------------------
	// Begin Inspector Properties
	//-----------------------------------------------------
	protected GameObject UpgradeFixtureAsset;
	/// <summary>
	/// Created lazily by SetUpgradePrompt(true) and destroyed and nulled by
	/// SetUpgradePrompt(false); UpdateInteraction repositions it on every update while it is
	/// non-null.
	/// </summary>
	public GameObject UpgradePrompt;
	//-----------------------------------------------------
	// End Inspector Properties
	//-----------------------------------------------------
	protected UpgradeComponent upgradeComponent;
	/// <summary>
	/// The same UpgradeData object held on the fixture's persistent record, so writing
	/// UpgradeCompleteTime here updates GameState directly.
	/// </summary>
	protected UpgradeData upgradeData;
	/// <summary>
	/// Template looked up once in Init; UpdatePromptPosition and ShowUpgradeTreatment read its
	/// AssetComponent offsets from it.
	/// </summary>
	protected GameObject baseEt;
	/// <summary>
	/// Set by RushUpgrade and InstantUpgrade; FinishUpgrade reads it to skip the "time" completion
	/// stat and then resets it to false.
	/// </summary>
	protected bool DidRush = false;
	/// <summary>
	/// Set by CancelConfirmed and cleared only by StartUpgrade; while it is true, UpdateInteraction
	/// returns at once.
	/// </summary>
	protected bool DidCancel = false;

	//-----------------------------------------------------
	// Public
	//-----------------------------------------------------
	public override void Init(InteractionController controller)
	{
		base.Init (controller);

		// The template's UpgradeComponent supplies the requirements, the upgrade time, the target
		// template id and the Cancellable/AutoUpgrade flags used by every method below.
		this.baseEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.Controller.EntityTemplateId, false);
		this.upgradeComponent = this.baseEt.GetComponent<UpgradeComponent>();
		// Reads the persisted upgrade record for this fixture. When it is missing, the block below
		// writes a level-0 record into GameState and rebinds to it, so later code never sees null
		// here.
		this.upgradeData = GameState.Map.Fixtures[this.Controller.EntityId].Upgrade;
		if (this.upgradeData == null) // This is a hack to support old active upgrading saves.
		{
			GameState.Map.Fixtures[this.Controller.EntityId].Upgrade = new UpgradeData();
			GameState.Map.Fixtures[this.Controller.EntityId].Upgrade.UpgradeLevel = 0;
			// Links the new record back to the EntityPersistentData that owns it.
			GameState.Map.Fixtures[this.Controller.EntityId].Upgrade.Data = GameState.Map.Fixtures[this.Controller.EntityId];
			this.upgradeData = GameState.Map.Fixtures[this.Controller.EntityId].Upgrade;
		}
		
		// An UpgradeCompleteTime of 0 means no upgrade has been started, so AutoUpgrade fixtures
		// try to begin one on their own. StartUpgrade can still refuse and show a builders or
		// resources prompt instead.
		if (this.upgradeComponent.AutoUpgrade && this.upgradeData.UpgradeCompleteTime == 0)
		{
			StartUpgrade();
		}
	}

	/// <summary>
	/// Builds the menu for the current state. While upgrading it adds a Rush button (only if "Rush"
	/// requirements exist) and a Cancel button (only if Cancellable). Otherwise it adds a single
	/// Upgrade button. Each button is given the name of the method it invokes on this object.
	/// </summary>
	public override List<ContextMenuButton> GetContextMenuButtons()
	{
		List<ContextMenuButton> buttons = new List<ContextMenuButton>();

		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.Controller.EntityTemplateId, false);

		if (this.Controller.IsUpgrading())
		{
			if (this.upgradeComponent.UpgradeRequirements.HasRequirements("Rush"))
			{
				GameObject rushButtonPrefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
				// The rush button uses InitRush instead of Init. Its icon is parented to the
				// button and given depth 2 so it draws above the button.
				rushButtonPrefab.GetComponent<ContextMenuButton>().InitRush(this, "PromptRush", JB.Loc("context_menu_rush"), true);
				GameObject rushIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconRush");
				rushButtonPrefab.AddChild(rushIcon);
				rushIcon.transform.localPosition = Vector3.zero;
				rushIcon.transform.localScale = Vector3.one;
				rushIcon.GetComponent<UIWidget>().depth = 2;
				RushDisplay rd = rushIcon.GetComponent<RushDisplay>();
				// When the rush display reports the rush as free, the controller swaps in the
				// free-rush icon.
				rd.OnFreeCallback = delegate() { Controller.SetupFreeRushIcon(rushIcon); };
				// Stored completion time is in seconds and server time in milliseconds. For
				// example, a completion of 1000 at a server time of 940000 ms leaves 60 seconds.
				double timeRemaining = this.upgradeData.UpgradeCompleteTime - ((double) ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0);
				rd.Init(timeRemaining, this.upgradeComponent.UpgradeRequirements, -1);
				buttons.Add(rushButtonPrefab.GetComponent<ContextMenuButton>());
			}
			
			if (this.upgradeComponent.Cancellable)
			{
				GameObject cancelButtonPrefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
				cancelButtonPrefab.GetComponent<ContextMenuButton>().Init(this, "PromptCancel", JB.Loc("context_menu_cancel"), true);
				
				GameObject cancelIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconCancelUpgrade");
				cancelButtonPrefab.AddChild(cancelIcon);
				cancelIcon.transform.localPosition = Vector3.zero;
				cancelIcon.transform.localScale = Vector3.one;
				cancelIcon.GetComponent<UIWidget>().depth = 2;
				
				buttons.Add(cancelButtonPrefab.GetComponent<ContextMenuButton>());
			}
		}
		else if (!this.Controller.IsUpgrading())
		{
			GameObject upgradeButtonPrefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
			upgradeButtonPrefab.GetComponent<ContextMenuButton>().Init(this, "PromptUpgrade", JB.Loc("context_menu_upgrade"), true);

			GameObject upgradeIcon = null;
			// Only this exact template id gets the question icon; every other fixture gets the
			// upgrade icon.
			if (this.Controller.EntityTemplateId == "e_building_inn_00")
			{
				upgradeIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconQuestion");
			}
			else
			{
				upgradeIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconUpgrade");
			}
			upgradeButtonPrefab.AddChild(upgradeIcon);
			// Offset by (-1, 1) rather than zero, unlike the rush and cancel icons.
			upgradeIcon.transform.localPosition = new Vector3(-1, 1, 0);
			upgradeIcon.transform.localScale = Vector3.one;
			upgradeIcon.GetComponent<UIWidget>().depth = 2;
			
			// When CanUpgrade fails, the button is still added but gets an overlay; PromptUpgrade
			// then shows the failure text if it is tapped.
			upgradeButtonPrefab.GetComponent<ContextMenuButton>().ShowOverlay(!this.Controller.CanUpgrade());
			
			buttons.Add(upgradeButtonPrefab.GetComponent<ContextMenuButton>());
		}

		return buttons;
	}

	/// <summary>
	/// Branch order sets the priority. An active upgrade comes first, then completion detection
	/// (the fence exists but the fixture is no longer upgrading), then the "Visible" and "Locked"
	/// requirement states. The prompt is repositioned at the end of every update not skipped by a
	/// cancel.
	/// </summary>
	public override void UpdateInteraction()
	{
		// After a cancel, every update is skipped until a new upgrade starts, so the fence and
		// chiclet are not rebuilt from stale upgrade state.
		if (this.DidCancel)
		{
			return;
		}
		// Reactivated each update so that a failing "Visible" check below hides the fixture only
		// while it keeps failing.
		base.gameObject.SetActive(true);

		if (this.Controller.IsUpgrading())
		{
			// Chiclet and fence are rebuilt whenever they are missing during an upgrade, for
			// example after loading a save mid-upgrade.
			if (this.ContextMenuRoot == null)
			{
				this.setupChiclet();
			}
			if (this.UpgradeFixtureAsset == null)
			{
				this.ShowUpgradeTreatment();
			}
		}
		else if (this.UpgradeFixtureAsset != null)
		{
			// Done with upgrade.
			this.FinishUpgrade();
		}
		else if (upgradeComponent.UpgradeRequirements.HasRequirements("Visible") && !upgradeComponent.UpgradeRequirements.Check("Visible").Success)
		{
			// Only reached when not upgrading and no fence remains, so an in-progress upgrade is
			// never hidden here.
			base.gameObject.SetActive(false);
		}
		else if (upgradeComponent.UpgradeRequirements.HasRequirements("Locked"))
		{
			// A satisfied "Locked" requirement shows a small dark "Collect" pick unless the
			// fixture is selected; an unsatisfied one clears the pick.
			if (upgradeComponent.UpgradeRequirements.Check("Locked").Success)
			{
				if (this.Controller.IsFixtureSelected())
				{
					this.ClearGuitarPick();
				}
				else if (this.ContextMenuRoot == null)
				{
					this.ShowContextMenu(true);
					// ShowContextMenu can leave ContextMenuRoot null, so the pick is styled only
					// when one was built.
					if (this.ContextMenuRoot != null)
					{
						this.SetActionText("ContextMenuIconBuild", "Collect");
						ChicletGuitarPick chiclet = ChicGuitarPick.GetComponent<ChicletGuitarPick>();
						chiclet.SetAsSmallPick(chiclet.DarkBackgroundColor);
						chiclet.PlusIcon.SetActive(false);
						chiclet.IconRoot.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
						chiclet.IconRoot.transform.localPosition = new Vector3(-1f, 7f, 0f);
					}
				}
			}
			else
			{
				ClearGuitarPick();
			}
		}

		// Upgrade Prompt
		if(this.UpgradePrompt != null)
		{
			this.UpdatePromptPosition();
		}
	}

	/// <summary>
	/// Idempotent. Showing creates the prompt once, hiding destroys and nulls it, and repeated
	/// calls in either direction do nothing.
	/// </summary>
	public void SetUpgradePrompt(bool active)
	{
		if (active == true)
		{
			// Show Upgrade Prompt
			if (this.UpgradePrompt == null)
			{
				this.UpgradePrompt = ServiceLocator.ResourceCache.FetchPrefabFromDisk("UpgradePrompt");
				this.Controller.AddGameboardUI(this.UpgradePrompt);
				// Puts the prompt and all its children on layer 0.
				this.UpgradePrompt.SetLayerRecursively(0);
				this.UpdatePromptPosition();
			}
		}
		else
		{
			// Hide Upgrade Prompt
			if (this.UpgradePrompt != null)
			{
				GameObject.Destroy(this.UpgradePrompt);
				this.UpgradePrompt = null;
			}
		}
	}

	/// <summary>
	/// Places the prompt from the renderer's height: y = -height/2 + 20 + offsetY. For a height of
	/// 100 and no offsets, y is -50 + 20 = -30. Requires UpgradePrompt to be non-null and a
	/// Renderer on this object.
	/// </summary>
	protected void UpdatePromptPosition()
	{
		float offsetY = 0;
		float offsetX = 0;
		
		// The template's AssetComponent offsets are used only when present and non-zero; otherwise
		// they stay 0.
		if(this.baseEt.HasComponent<AssetComponent>() && this.baseEt.GetComponent<AssetComponent>().UpgradePromptOffsetX != 0)
		{
			offsetX = this.baseEt.GetComponent<AssetComponent>().UpgradePromptOffsetX;
		}
		
		if(this.baseEt.HasComponent<AssetComponent>() && this.baseEt.GetComponent<AssetComponent>().UpgradePromptOffsetY != 0)
		{
			offsetY = this.baseEt.GetComponent<AssetComponent>().UpgradePromptOffsetY;
		}

		float sizePart = this.gameObject.GetComponent<Renderer>().bounds.size.y / (-2f);
		float yPos = sizePart + 20f + offsetY;
		// The offset is added to this fixture's world position, with z set to -10 relative to it.
		this.UpgradePrompt.transform.position = this.transform.position + new Vector3(offsetX, yPos, -10);
		this.UpgradePrompt.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// The prompt is shown only when the "Upgrade" requirement passes, the fixture is not locked,
	/// not upgrading, FTUE is done, no other building is selected and the level is above 0. The
	/// empty branches leave the prompt as it is. While restarting, even the base refresh is
	/// skipped.
	/// </summary>
	public override void RefreshInteraction()
	{
		if (GameState.IsRestarting) return;

		if(this.upgradeComponent.UpgradeRequirements.Check("Upgrade").Success)
		{
			if (this.upgradeComponent.UpgradeRequirements.HasRequirements("Locked") && !this.upgradeComponent.UpgradeRequirements.Check("Locked").Success)
			{
			}
			else if (this.Controller.IsUpgrading())
			{
			}
			else if (!GameState.Player.HasCompletedFTUE)
			{
			}
			else if (this.Controller.IsAnotherBuildingSelected())
			{
			}
			else 
			{
				// A level-0 fixture never shows the prompt, even when it could upgrade.
				if (Controller.FixtureData.Upgrade.UpgradeLevel == 0)
				{
					SetUpgradePrompt(false);
				}
				else 
				{
					SetUpgradePrompt(true);
				}
			}
		}
		else 
		{
			SetUpgradePrompt(false);
		}

		
		base.RefreshInteraction ();
	}

	private void OnDestroy()
	{
		// Destroys the prompt that was attached through AddGameboardUI when this component is
		// destroyed.
		this.SetUpgradePrompt(false);
	}

	public override void UpdateMoveState()
	{
		base.UpdateMoveState();

		// Hide Upgrade Prompt
		this.SetUpgradePrompt(false);
	}

	/// <summary>
	/// Offers a refund of half of each "Upgrade" consume amount, rounded down. For example, 75 coin
	/// refunds 37, and 1 material refunds 0. The popup variant depends on which refunds are above
	/// zero. When both are 0, no popup opens and the cancel cannot be confirmed. Confirming calls
	/// CancelConfirmed by name.
	/// </summary>
	public void PromptCancel()
	{
		if (!this.upgradeComponent.Cancellable)
		{
			return;
		}

		Dictionary<string, int> amounts = this.upgradeComponent.UpgradeRequirements.GetConsumeAmounts("Upgrade");
		int coinAmount = 0;
		int matsAmount = 0;
		if (amounts.ContainsKey("e_resource_coin"))
		{
			coinAmount = (int) Mathf.Floor((float) amounts["e_resource_coin"] / 2f);
		}
		if (amounts.ContainsKey("e_resource_upgradematerials"))
		{
			matsAmount = (int) Mathf.Floor((float) amounts["e_resource_upgradematerials"] / 2f);
		}

		if (coinAmount > 0 && matsAmount > 0)
		{
			OneButtonPopup sellPopup = (OneButtonPopup) ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup");
			sellPopup.SetupSell(JB.Loc("cancel_upgrade_title"),
			                    JB.Loc("cancel_upgrade_body"),
			                    string.Empty,
			                    coinAmount,
			                    "e_resource_coin",
			                    matsAmount,
			                    "e_resource_upgradematerials",
			                    JB.Loc("cancel_upgrade_keep_going_button_label"),
			                    JB.Loc("cancel_upgrade_button_label"),
			                    this,
			                    "CancelConfirmed");
		}
		else if (coinAmount > 0)
		{
			OneButtonPopup sellPopup = (OneButtonPopup) ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup");
			sellPopup.SetupSell(JB.Loc("cancel_upgrade_title"),
			                    JB.Loc("cancel_upgrade_body"),
			                    string.Empty,
			                    coinAmount,
			                    JB.Loc("cancel_upgrade_keep_going_button_label"),
			                    "e_resource_coin",
			                    JB.Loc("cancel_upgrade_button_label"),
			                    this,
			                    "CancelConfirmed");
		}
		else if (matsAmount > 0)
		{
			OneButtonPopup sellPopup = (OneButtonPopup) ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup");
			sellPopup.SetupSell(JB.Loc("cancel_upgrade_title"),
			                    JB.Loc("cancel_upgrade_body"),
			                    string.Empty,
			                    matsAmount,
			                    JB.Loc("cancel_upgrade_keep_going_button_label"),
			                    "e_resource_upgradematerials",
			                    JB.Loc("cancel_upgrade_button_label"),
			                    this,
			                    "CancelConfirmed");
		}
	}

	public void CancelConfirmed()
	{
		// Set first so that UpdateInteraction stops rebuilding the chiclet and fence from the
		// upgrade state while the cancel takes effect.
		this.DidCancel = true;
		
		// The server transaction is queued before the local UpgradeData is reset by CancelUpgrade.
		CancelUpgradeTransaction cancelQrt = new CancelUpgradeTransaction(Controller.EntityId);
		cancelQrt.queue();
		this.upgradeComponent.CancelUpgrade(this.upgradeData);

		// Cancel progress bar, delete fence
		ChicletGuitarPick chiclet = ChicGuitarPick.GetComponent<ChicletGuitarPick>();
		chiclet.ClearProgressBar();
		this.HideUpgradeTreament();
		
		this.Controller.RefreshChildInteractions();
		
		// Deselects the fixture and resyncs the HUD, passing false to SyncHUD.
		this.Map.DeselectActiveFixture(true);

		ServiceLocator.UIManager.TownHUD.SyncHUD(false);

	}

	/// <summary>
	/// A guildhall upgrade with no screen name first records a milestone and queues the naming
	/// popup, then continues. If the upgrade is not allowed, it shows the failure text and stops.
	/// Otherwise the popup type comes from the first matching test in the chain below, so a
	/// template matching several tests gets the earliest one. Templates matching none fall back by
	/// their inherited base.
	/// </summary>
	public void PromptUpgrade()
	{
		// Hack to catch when a user upgrades a guidhall for the first time
		if (this.Controller.EntityTemplateId.Contains("guildhall") && string.IsNullOrEmpty(GameState.Player.ScreenName))
		{
			JB.Milestone("narrative", "town", "upgrade_guildhall");
			AccountNamingPopup accountNamingPopup = (AccountNamingPopup) ServiceLocator.UIManager.QueuePopup<AccountNamingPopup>("NamingPopup", true, true);
			accountNamingPopup.Setup();
		}
		
		if (!this.Controller.CanUpgrade())
		{
			ServiceLocator.UIManager.ShowFlyupText(this.Controller.GetUpgradeFailureText(), FlyupTextBehavior.ERROR);
			return;
		}

		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.Controller.EntityTemplateId, false);
		Dictionary<string, int> amounts = this.upgradeComponent.UpgradeRequirements.GetConsumeAmounts("Upgrade");
		UpgradePopup upgradePopupPrefab = null;
		if (et.HasComponent<CauldronComponent>())
		{
			upgradePopupPrefab = (CauldronUpgradePopup) ServiceLocator.UIManager.QueuePopup<CauldronUpgradePopup>("CauldronUpgradePopup", true, false);
		}
		else if (et.HasComponent<EventStateComponent>())
		{
			upgradePopupPrefab = (EventStateUpgradePopup) ServiceLocator.UIManager.QueuePopup<EventStateUpgradePopup>("EventStateUpgradePopup", true, false);
		}
		else if (this.Controller.EntityTemplateId.Contains("guildhall"))
		{
			upgradePopupPrefab = (GuildHallUpgradePopup) ServiceLocator.UIManager.QueuePopup<GuildHallUpgradePopup>("GuildHallUpgradePopup", true, false);
		}
		else if (et.HasComponent<HeroTrainComponent>())
		{
			upgradePopupPrefab = (QuartersUpgradePopup) ServiceLocator.UIManager.QueuePopup<QuartersUpgradePopup>("QuartersUpgradePopup", true, false);
		}
		else if (et.HasComponent<HarvestComponent>())
		{
			HarvestComponent harvestComponenet =  et.GetComponent<HarvestComponent>();

			// Coin harvesters use the gold mine prefab; all other harvesters use the materials
			// prefab, and both share the same popup class.
			if (harvestComponenet.HarvestResource == "e_resource_coin")
			{
				upgradePopupPrefab = (MaterialsGenUpgradePopup) ServiceLocator.UIManager.QueuePopup<MaterialsGenUpgradePopup>("GoldMineUpgradePopup", true, false);
			}
			else
			{
				upgradePopupPrefab = (MaterialsGenUpgradePopup) ServiceLocator.UIManager.QueuePopup<MaterialsGenUpgradePopup>("MaterialsGenUpgradePopup", true, false);
			}
		}
		else if (et.HasComponent<StoreFrontComponent>())
		{
			upgradePopupPrefab = (StatueWorkshopUpgradePopup) ServiceLocator.UIManager.QueuePopup<StatueWorkshopUpgradePopup>("StatueWorkshopUpgradePopup", true, false);
		}
		else if (et.HasComponent<ResearchContainerComponent>())
		{
			upgradePopupPrefab = (LabUpgradePopup) ServiceLocator.UIManager.QueuePopup<LabUpgradePopup>("LabUpgradePopup", true, false);
		}
		else if (et.HasComponent<HospitalComponent>())
		{
			upgradePopupPrefab = (HospitalUpgradePopup) ServiceLocator.UIManager.QueuePopup<HospitalUpgradePopup>("HospitalUpgradePopup", true, false);
		}
		else if (et.HasComponent<PvpCraftingComponent>())
		{
			upgradePopupPrefab = (BarracksUpgradePopup) ServiceLocator.UIManager.QueuePopup<BarracksUpgradePopup>("WarCollegeUpgradePopup", true, false);
		}
		else if (et.HasComponent<CombatAIComponent>() || et.HasComponent<PvpUnitComponent>())
		{
			upgradePopupPrefab = (DefenseUpgradePopup) ServiceLocator.UIManager.QueuePopup<DefenseUpgradePopup>("GatehouseUpgradePopup", true, false);
		}
		else if (et.GetSeriesId() == "e_building_upgradematerialvault")
		{
			upgradePopupPrefab = (WarehouseUpgradePopup) ServiceLocator.UIManager.QueuePopup<WarehouseUpgradePopup>("WarehouseUpgradePopup", true, false);
		}
		else if (et.GetSeriesId() == "e_building_coinvault")
		{
			upgradePopupPrefab = (CoinVaultUpgradePopup) ServiceLocator.UIManager.QueuePopup<CoinVaultUpgradePopup>("CoinVaultUpgradePopup", true, false);
		}
		else if (et.GetSeriesId() == "e_building_foodcapacity")
		{
			upgradePopupPrefab = (FoodVaultUpgradePopup) ServiceLocator.UIManager.QueuePopup<FoodVaultUpgradePopup>("FoodVaultUpgradePopup", true, false);
		}
		else if (et.HasComponent<BuildingEnergyComponent>())
		{
			upgradePopupPrefab = (ForgeUpgradePopup) ServiceLocator.UIManager.QueuePopup<ForgeUpgradePopup>("ForgeUpgradePopup", true, false);
		}
		else if (et.HasComponent<EnchantmentComponent>())
		{
			upgradePopupPrefab = (EnchantmentUpgradePopup) ServiceLocator.UIManager.QueuePopup<EnchantmentUpgradePopup>("EnchantmentUpgradePopup", true, false);
		}
		else if (et.GetEntityTemplateId() == "e_building_recruitment_00")
		{
			// Matched by exact template id, unlike the series and component tests above it.
			upgradePopupPrefab = (RecruitUpgradePopup) ServiceLocator.UIManager.QueuePopup<RecruitUpgradePopup>("InitialRecruitUpgradePopup", true, false);
		}
		else
		{
			switch (et.Inherits())
			{
				case "e_building_armysize_base":
				{
					upgradePopupPrefab = (GarrisonUpgradePopup) ServiceLocator.UIManager.QueuePopup<GarrisonUpgradePopup>("GarrisonUpgradePopup", true, false);
					break;
				}
				default:
				{
					upgradePopupPrefab = (RecruitUpgradePopup) ServiceLocator.UIManager.QueuePopup<RecruitUpgradePopup>("RecruitUpgradePopup", true, false);
					break;
				}
			}
		}
		// Every branch assigns a popup, so Init always receives the "Upgrade" consume amounts, the
		// template, the live upgrade record and this interaction.
		upgradePopupPrefab.Init(amounts, et, this.upgradeData, this);
	}

	/// <summary>
	/// The progress bar starts at completion minus UpgradeTime and runs for UpgradeTime. For
	/// example, a completion at 5000 with an UpgradeTime of 600 gives a start of 4400.
	/// </summary>
	protected void setupChiclet()
	{
		this.ShowContextMenu(true);
		if (this.ContextMenuRoot != null)
		{
			this.SetProgressBar(this.upgradeData.UpgradeCompleteTime - this.upgradeComponent.UpgradeTime, this.upgradeComponent.UpgradeTime, false);
		}
	}

	/// <summary>
	/// Chooses the fence sprite and position from the renderer bounds. By default it uses fence01
	/// at (0, -height/4, -10). Defense fixtures pick a sprite and offset by their template's YSize.
	/// The template's fence offsets are then added, and the sprite is parented to the footprint
	/// when there is one.
	/// </summary>
	public void ShowUpgradeTreatment()
	{
		string spriteName = "update_fence01";
		Vector3 pos = new Vector3(
			0,
			-this.gameObject.GetComponent<Renderer>().bounds.size.y / 4,
			-10
		);
		if (this.Controller.isDefense)
		{
			GameObject baseEt = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.Controller.EntityTemplateId, false);
			FixtureComponent fixtureComponent = baseEt.GetComponent<FixtureComponent>();
			// For example, a width of 130 and a height of 100 with YSize 3 gives fence02 at (-40,
			// -40): 130/3.25 = 40 and 100/2.5 = 40.
			if (fixtureComponent.YSize >= 3)
			{
				spriteName = "update_fence02";
				float xPos = -this.gameObject.GetComponent<Renderer>().bounds.size.x / 3.25f;
				float yPos = -this.gameObject.GetComponent<Renderer>().bounds.size.y / 2.5f;
				pos = new Vector3(
					xPos,
					yPos,
					-10
				);
			}
			else if (fixtureComponent.YSize <= 2)
			{
				spriteName = "update_fence03";
				float xPos = -this.gameObject.GetComponent<Renderer>().bounds.size.x / 3.25f;
				float yPos = -this.gameObject.GetComponent<Renderer>().bounds.size.y / 2.75f;
				pos = new Vector3(
					xPos,
					yPos,
					-10
				);
			}
			else
			{
				float xPos = -this.gameObject.GetComponent<Renderer>().bounds.size.x / 5.5f;
				float yPos = -this.gameObject.GetComponent<Renderer>().bounds.size.y / 3f;
				pos = new Vector3(
					xPos,
					yPos,
					-10
				);
			}
		}

		AssetComponent assetComponent = this.baseEt.GetComponent<AssetComponent>();

		if (assetComponent != null)
		{
			// Per-template offsets are added after the size-based placement, so they shift every
			// case equally.
			pos.x += assetComponent.FenceOffsetX;
			pos.y += assetComponent.FenceOffsetY;
		}

		// An existing fence is reused and only re-sprited and re-placed, so repeated calls never
		// stack fences.
		if (this.UpgradeFixtureAsset == null)
		{
			this.UpgradeFixtureAsset = ServiceLocator.ResourceCache.FetchPrefabFromDisk("update_fence01");
		}
		this.UpgradeFixtureAsset.SetActive(true);
		this.UpgradeFixtureAsset.GetComponent<tk2dSprite>().SetSprite(spriteName);
		this.UpgradeFixtureAsset.transform.parent = (this.Controller.Footprint != null) ? this.Controller.Footprint.transform : this.gameObject.transform;
		this.UpgradeFixtureAsset.transform.localPosition = pos;
		this.UpgradeFixtureAsset.transform.localScale = Vector3.one;

		// For these fixtures the fence is created but left inactive, so UpgradeFixtureAsset stays
		// non-null and completion is still detected.
		if (this.Controller.EntityTemplateId == "e_building_recruitment_00" || this.upgradeComponent.IgnoreUpgradeSkipFence)
		{
			this.UpgradeFixtureAsset.SetActive(false);
		}
		else
		{
			this.UpgradeFixtureAsset.SetActive(true);
		}
	}

	public void HideUpgradeTreament()
	{
		// Makes repeated calls harmless. Nulling the field is what lets UpdateInteraction rebuild
		// the fence, or stop detecting completion.
		if (this.UpgradeFixtureAsset == null)
		{
			return;
		}
		GameObject.Destroy(this.UpgradeFixtureAsset);
		this.UpgradeFixtureAsset = null;
	}

	/// <summary>
	/// Returns true only when an upgrade actually began. It is also named as a callback for the
	/// rush and out-of-resource prompts, so resolving a shortfall there retries it.
	/// </summary>
	public bool StartUpgrade()
	{
		if(this.upgradeComponent.UpgradeRequirements.Check("Upgrade").Success)
		{
			// All builders are busy when the upgrading count reaches the builder resource. For
			// example, with 2 builders and 2 fixtures upgrading, the scene's rush prompt opens
			// instead.
			if (GameState.Map.CurrentlyUpgradingCount >= GameState.Player.GetResourceValue("e_resource_builders"))
			{
				MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;

				scene.PromptRush(this, "StartUpgrade");
				

				return false;
			}

			// Check if this building is a cauldron, if so, cancel or stop production.
			CauldronInteraction cauldron = this.gameObject.GetComponent<CauldronInteraction>();
			// A cauldron's production is cancelled if it is running, or claimed if it is
			// claimable, before the upgrade consumes resources.
			if (cauldron != null)
			{
				if (cauldron.IsProducing())
				{
					cauldron.CancelProduction();
				}
				else if (cauldron.CanClaimProduction())
				{
					cauldron.ClaimCauldron();
				}
			}

			// Resources are consumed before the completion time is stored. That time is the
			// current server seconds plus UpgradeTime: 1,000,000 ms with an UpgradeTime of 600
			// gives 1600.
			this.upgradeComponent.UpgradeRequirements.Process("Upgrade");
			this.upgradeData.UpgradeCompleteTime = ((double) ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0) + this.upgradeComponent.UpgradeTime;

			PvpCraftingInteraction crafting = this.gameObject.GetComponent<PvpCraftingInteraction>();
			if (crafting != null)
			{
				crafting.StartUpgrade(this.upgradeComponent.UpgradeTime);
			}
			
			UpgradeFixtureStartTransaction qrt = new UpgradeFixtureStartTransaction(Controller.EntityId);
			qrt.queue();

			ServiceLocator.Stats.Count("building", "upgrade_start", this.Controller.EntityTemplateId);

			// Clears any earlier cancel so UpdateInteraction resumes, then resets selection and
			// builds the chiclet and fence at once instead of waiting for the next update.
			this.DidCancel = false;
			// Cancel any existing Interactions.
			this.Controller.CancelInteraction();
			SelectFixture(false);
			this.setupChiclet();
			this.ShowUpgradeTreatment();
			this.SetUpgradePrompt(false);

			ServiceLocator.SoundManager.PlayClip("GM_UI_Building_Construction_Started_01");
			// Notifications are rescheduled because a new completion time now exists.
			ServiceLocator.LocalNotifManager.ScheduleAllNotifs();
			return true;
		}
		else
		{
			//loop through upgrade requirements, find one whose completion would allow upgrade to proceed and prompt with rush popup
			Dictionary<string, int> amounts = this.upgradeComponent.UpgradeRequirements.GetConsumeDeltas("Upgrade");
			bool pendingRes = false;
			foreach (KeyValuePair<string, int> kvp in amounts)
			{
				if (kvp.Value > 0)
				{
					pendingRes = true;
					break;
				}
			}
			
			if(pendingRes && GameState.Map.CurrentlyUpgradingCount >= GameState.Player.GetResourceValue("e_resource_builders"))
			{
				ServiceLocator.UIManager.ShowOutOfResource(amounts,
				                                           "upgrade",
				                                           this.Controller.EntityTemplateId,
				                                           this,
				                                           "StartUpgrade",
				                                           null,
				                                           true
				                                           );
			}
			else if(pendingRes)
			{
				ServiceLocator.UIManager.ShowOutOfResource(amounts,
				                                           "upgrade",
				                                           this.Controller.EntityTemplateId,
				                                           this,
				                                           "StartUpgrade",
				                                           null
				                                           );
			}
			else
			{
				//pop error
				ServiceLocator.UIManager.ShowFlyupText(this.upgradeComponent.UpgradeRequirements.GetLocalizedMessage("Upgrade"), FlyupTextBehavior.ERROR);
			}
		}
		return false;
	}

	/// <summary>
	/// Completes a timed upgrade when UpdateInteraction sees the timer end. The "time" completion
	/// stat is counted only if the last completion was not a rush, and DidRush is reset either way.
	/// With an upgrade record present, it notifies quests and events, queues the completion
	/// transaction, swaps the fixture to the target template and then runs the milestone,
	/// animation, trigger and UI syncs.
	/// </summary>
	public void FinishUpgrade()
	{
		this.HideUpgradeTreament();
		this.Controller.CancelInteraction();

		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.Controller.EntityTemplateId, false);
		if (!this.DidRush)
		{
			ServiceLocator.Stats.Count("building", "upgrade_complete", this.Controller.EntityTemplateId, "time");
		}
		this.DidRush = false;
		string newTemplate = this.upgradeComponent.UpgradeEntityTemplateId;
		GameObject et_new = ServiceLocator.EntityTemplates.getEntityTemplateByName(newTemplate, false);

		if (this.upgradeData != null)
		{
			ServiceLocator.QuestManager.HandleRequirementHook("UpgradeBuildingRequirement", this.Controller.EntityTemplateId, 1);
			ServiceLocator.EventManager.Track("do_building_upgrade", 1);
			
			UpgradeFixtureCompleteTransaction qrt = new UpgradeFixtureCompleteTransaction(Controller.EntityId);
			qrt.queue();
		
			// The fixture's stored grid position is where the replacement template is placed.
			FixtureData rgfd = GameState.Map.Fixtures[this.Controller.EntityId].Fixture ;
			Map.UpgradeFixture(rgfd.XPos, rgfd.YPos, newTemplate, this.Controller.EntityId, this.Controller);
				
			// Raffle tickets are recorded only for these three target templates.
			if (newTemplate == "e_building_research_pvp_01")
			{
				ServiceLocator.Raffle.RecordRaffleTicket("Built a lab!", 3);
			}

			if (newTemplate == "e_building_guildhall_05")
			{
				ServiceLocator.Raffle.RecordRaffleTicket("Built a level 5 guild hall", 5);
			}

			if (newTemplate == "e_building_forge_01")
			{
				ServiceLocator.Raffle.RecordRaffleTicket("Built a crypt", 3);
			}

			JB.BuildingUpgradeMilestone(newTemplate);
			// Passed the old template, whose AutoUpgrade flag decides whether the flyup says
			// "built" or "upgraded".
			this.ShowUpgradeCompleteAnim(et);
			ServiceLocator.TriggerManager.HandleTrigger(et, "OnUpgradeComplete", null);
			ServiceLocator.QuestManager.RecalculateNumberOfAvailableQuests();

			ServiceLocator.UIManager.TownHUD.SyncHUD();
			ServiceLocator.UIManager.SyncPopup();
		}
	}
	
	/// <summary>
	/// Remaining seconds are truncated to an int. If the rush requirement allows a speed rush for
	/// that time, it rushes at once with no popup. Otherwise the value is clamped to 0 only after
	/// that check and used to price the rush. Confirming the popup calls RushUpgrade.
	/// </summary>
	public void PromptRush()
	{
		int remainingTime = (int)(this.upgradeData.UpgradeCompleteTime - ((double) ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0));

		// try to rush all the way, if we can do that let's not show a rush popup
		if(this.upgradeComponent.UpgradeRequirements.IsSpeedRush(remainingTime))
		{
			this.RushUpgrade();
			return;
		}

		if (remainingTime < 0)
		{
			remainingTime = 0;
		}

		var dict = new Dictionary<string, object>();
		dict["timeRemaining"] = remainingTime;
		int premiumAmount = 0;
		Dictionary<string, int> amounts = this.upgradeComponent.UpgradeRequirements.GetConsumeAmounts("Rush", dict);
		if (amounts.ContainsKey("e_resource_premium"))
		{
			premiumAmount = amounts["e_resource_premium"];
		}

		ServiceLocator.Stats.Count("ui", "rush_prompt", "upgrade", this.Controller.EntityTemplateId);
		RushPopup popup = (RushPopup) ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup", true, false);
		string itemTitleLoc = JB.Loc(this.Controller.EntityTemplateId + "_title", "Buildings");
		// The premium amount is formatted with "N0" (group separators, no decimals) according to
		// the current culture.
		string descText = JB.LocWithParams("rush_upgrade_body", 
		                                   Hash.Create (new object[] { "buildingName", itemTitleLoc,
                                                         "amount",  premiumAmount.ToString("N0")
                                                           }));

		popup.Setup(JB.Loc("rush_upgrade_title"),
		            descText,
		            "OK",
		            this,
		            "RushUpgrade",
		            remainingTime,
		            this.upgradeComponent.UpgradeRequirements
		            );
	}

	/// <summary>
	/// The particle effect gets an auto-destruct component and the given start delay, at this
	/// fixture's position. The level shown is read from the persisted record when the flyup is
	/// built; AutoUpgrade templates get the "built" text without a level.
	/// </summary>
	protected void ShowUpgradeCompleteAnim( GameObject et, float delay = 0)
	{
		GameObject rushAnim = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Fx/UIAnims/BuildAnimComplete");
		rushAnim.AddComponent<ParticleSystemAutoDestruct>();
		rushAnim.GetComponent<ParticleSystem>().startDelay = delay;
		ServiceLocator.GameboardUIRoot.AddChild(rushAnim);
		rushAnim.transform.position = this.transform.position;
		rushAnim.GetComponent<ParticleSystem>().Play();

		string itemTitleLoc = JB.Loc(this.Controller.EntityTemplateId + "_title", "Buildings");
		string level = GameState.Map.Fixtures[Controller.EntityId].Upgrade.UpgradeLevel.ToString();
		string messageString = ( et.GetComponent<UpgradeComponent>().AutoUpgrade ) ?  JB.LocWithParams("built_flyup", Hash.Create(new object[] { "building", itemTitleLoc })) : JB.LocWithParams("upgraded_flyup", Hash.Create(new object[] { "building", itemTitleLoc, "level", level} ));
		ServiceLocator.UIManager.ShowFlyupText( messageString , FlyupTextBehavior.DEFAULT);
		ServiceLocator.SoundManager.PlayClip("GM_UI_Building_Construction_Complete_02");

	}

	/// <summary>
	/// With no upgrade record it only cancels the interaction. Otherwise the "Rush" requirement is
	/// checked against the truncated, unclamped remaining seconds. On success it consumes the rush,
	/// records the stats, queues the rush transaction with false, swaps the template and clears the
	/// fence and menu. On failure the out-of-resource popup retries RushUpgrade.
	/// </summary>
	public void RushUpgrade()
	{
		this.ClearGuitarPick();
		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.Controller.EntityTemplateId, false);

		string newTemplate = this.upgradeComponent.UpgradeEntityTemplateId;
		GameObject et_new = ServiceLocator.EntityTemplates.getEntityTemplateByName(newTemplate, false);

		if (this.upgradeData != null)
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict["timeRemaining"] = (int)(this.upgradeData.UpgradeCompleteTime - ((double) ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0));
			if (this.upgradeComponent.UpgradeRequirements.Check("Rush", null, dict).Success)
			{
				ServiceLocator.SoundManager.Rush();
				ServiceLocator.Stats.Count("ui", "rush_complete", "upgrade", this.Controller.EntityTemplateId);
				this.upgradeComponent.UpgradeRequirements.Process("Rush", null, dict);
				
				ServiceLocator.QuestManager.HandleRequirementHook("UpgradeBuildingRequirement", this.Controller.EntityTemplateId, 1);
				ServiceLocator.EventManager.Track("do_building_upgrade", 1);
				
				EntityPersistentData entityData = GameState.Map.Fixtures[this.Controller.EntityId];
				Dictionary<string, int> amts = this.upgradeComponent.UpgradeRequirements.GetConsumeAmounts("Rush", dict);
				// A premium cost above 0 counts as "rush" and a cost of 0 counts as "free_rush";
				// both set DidRush. Without a premium entry, only an error is logged and the
				// transaction still runs.
				if (amts.ContainsKey("e_resource_premium"))
				{
					if (amts["e_resource_premium"] > 0)
					{
						ServiceLocator.Stats.Count("building", "upgrade_complete", this.Controller.EntityTemplateId, "rush");
						this.DidRush = true;
					}
					else
					{
						ServiceLocator.Stats.Count("building", "upgrade_complete", this.Controller.EntityTemplateId, "free_rush");
						this.DidRush = true;
					}
					ServiceLocator.Stats.Purchase("e_resource_time_seconds",
					                              "e_resource_premium",
					                              amts["e_resource_premium"],
					                              (int)dict["timeRemaining"],
					                              "building",
					                              "rush",
					                              this.Controller.EntityTemplateId,
					                              "level_" + entityData.Upgrade.UpgradeLevel
					                              );
				}
				else
				{
					GameLog.error("Quest " + this.Controller.EntityTemplateId +" rushed for a non gem value");
				}
				
				UpgradeFixtureRushTransaction qrt = new UpgradeFixtureRushTransaction(Controller.EntityId, false);
				qrt.queue();

				PvpCraftingInteraction crafting = this.gameObject.GetComponent<PvpCraftingInteraction>();
				if (crafting != null)
				{
					// Remaining time is recomputed from the server clock at this point rather than
					// taken from dict.
					crafting.RushUpgrade(this.upgradeData.UpgradeCompleteTime - ((double) ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0));
				}

				MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;

				FixtureData rgfd = entityData.Fixture;
				
				JB.BuildingUpgradeMilestone(newTemplate);

				scene.UpgradeFixture(rgfd.XPos, rgfd.YPos, newTemplate, this.Controller.EntityId, this.Controller);
				
				// A 0.5 second delay on the completion effect, matching InstantUpgrade; the timed
				// path uses none.
				this.ShowUpgradeCompleteAnim(et, 0.5f);
				ServiceLocator.TriggerManager.HandleTrigger(et, "OnUpgradeComplete", null);
				
				this.HideUpgradeTreament();

				DestroyContextMenuRoot();
				ServiceLocator.UIManager.TownHUD.SyncHUD();
				ServiceLocator.LocalNotifManager.ScheduleAllNotifs();

			}
			else
			{
				ServiceLocator.Stats.Count("ui", "rush_fail", "upgrade", this.Controller.EntityTemplateId);
				Dictionary<string, int> d = this.upgradeComponent.UpgradeRequirements.GetConsumeDeltas("Rush", dict);
				ServiceLocator.UIManager.ShowOutOfResource(d,
				                                           "upgrade",
				                                           this.Controller.EntityTemplateId,
				                                           this,
				                                           "RushUpgrade"
				                                           );
			}
		}
		else
		{
			this.Controller.CancelInteraction();
		}
	}

	/// <summary>
	/// Buys both the materials and the full build time with premium currency. It stops silently
	/// when CanPurchaseUpgradeMaterials refuses. It opens the out-of-premium popup when the balance
	/// is below the cost. Otherwise the cost is removed by granting its negative, the rush
	/// transaction is queued with true, and the fixture swaps templates at once.
	/// </summary>
	public void InstantUpgrade()
	{
		if (!CanPurchaseUpgradeMaterials())
		{
			return;
		}

		int cost = CalculateInstantUpgradeCost();
		
		if (GameState.Player.GetResourceValue("e_resource_premium") < cost)
		{
			OutOfPremiumPopup instantUpgradePopup = (OutOfPremiumPopup) ServiceLocator.UIManager.OpenPopupImmediate<OutOfPremiumPopup>("OutOfPremiumPopup");
			instantUpgradePopup.Setup(JB.Loc("oor_pop_header"), JB.Loc("oor_pop_body"), JB.Loc("oor_pop_button"));
			return;
		}
		
		// Remove the cost.
		GameState.Player.GrantResource("e_resource_premium", (double) (-1*cost));
		
		ServiceLocator.QuestManager.HandleRequirementHook("UpgradeBuildingRequirement", this.Controller.EntityTemplateId, 1);
		ServiceLocator.EventManager.Track("do_building_upgrade", 1);

		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.Controller.EntityTemplateId, false);
		string newTemplate = this.upgradeComponent.UpgradeEntityTemplateId;
		GameObject et_new = ServiceLocator.EntityTemplates.getEntityTemplateByName(newTemplate, false);
		
		UpgradeFixtureRushTransaction qrt = new UpgradeFixtureRushTransaction(Controller.EntityId, true);
		qrt.queue();

		MapScene scene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;

		EntityPersistentData entityData = GameState.Map.Fixtures[this.Controller.EntityId];

		// Logged as buying the full UpgradeTime, since no upgrade time has elapsed.
		ServiceLocator.Stats.Purchase("e_resource_time_seconds",
		                              "e_resource_premium",
		                              cost,
		                              (int)this.upgradeComponent.UpgradeTime,
		                              "building",
		                              "instant_upgrade",
		                              this.Controller.EntityTemplateId,
		                              "level_" + entityData.Upgrade.UpgradeLevel
		                              );
		
		FixtureData rgfd = entityData.Fixture ;
		
		scene.UpgradeFixture(rgfd.XPos, rgfd.YPos, newTemplate, this.Controller.EntityId, this.Controller);
		
		this.ShowUpgradeCompleteAnim(et, 0.5f);
		ServiceLocator.TriggerManager.HandleTrigger(et, "OnUpgradeComplete", null);
		
		this.HideUpgradeTreament();
		DestroyContextMenuRoot();
		this.SetUpgradePrompt(false);

		ServiceLocator.SoundManager.Rush();
		ServiceLocator.Stats.Count("building", "upgrade_complete", this.Controller.EntityTemplateId, "instant");
		// Set so that a later FinishUpgrade skips the "time" stat.
		this.DidRush = true;

		ServiceLocator.UIManager.TownHUD.SyncHUD();
		ServiceLocator.LocalNotifManager.ScheduleAllNotifs();
	}

	/// <summary>
	/// Passes the "Upgrade" consume deltas, with true, to the player's currency purchase check.
	/// </summary>
	public bool CanPurchaseUpgradeMaterials()
	{
		Dictionary<string, int> amounts = this.upgradeComponent.UpgradeRequirements.GetConsumeDeltas("Upgrade");
		return GameState.Player.CanPurchaseCurrencies(amounts, true);
	}

	/// <summary>
	/// Sums the rush cost for the full UpgradeTime and the gem cost of each full "Upgrade" consume
	/// amount. For example, a 40-gem rush plus coin priced at 10 gems and materials at 5 gives 55.
	/// When the rush has no premium entry, only the resource costs count.
	/// </summary>
	public int CalculateInstantUpgradeCost()
	{
		int cost = 0;
		int remainingTime = (int) this.upgradeComponent.UpgradeTime;
		var dict = new Dictionary<string, object>();
		dict["timeRemaining"] = remainingTime;
		Dictionary<string, int> amounts = this.upgradeComponent.UpgradeRequirements.GetConsumeAmounts("Rush", dict);
		if(amounts.ContainsKey("e_resource_premium"))
		{
			cost = amounts["e_resource_premium"];
		}
		Dictionary<string, int> costAmounts = this.upgradeComponent.UpgradeRequirements.GetConsumeAmounts("Upgrade");
		foreach (KeyValuePair<string, int> pair in costAmounts)
		{
			cost += ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(pair.Key, pair.Value);
		}
		return cost;
	}

	public override Vector3 GetDescriptionPosition()
	{
		Vector3 pos = base.GetDescriptionPosition();
		// When not upgrading, the description uses this fixture's own position; during an upgrade
		// the base position is kept.
		if(!Controller.IsUpgrading())
			pos = this.gameObject.transform.position;
		return pos;
	}
}
