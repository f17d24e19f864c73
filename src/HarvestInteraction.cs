/*
 * Lets the player collect a map fixture's accumulated resource into their stock, and keeps the
 * fixture's pick, collect button and visual state in step. Init caches the fixture's harvest data
 * and the template's HarvestComponent, which later calls read, so it must run first. Update runs
 * DoRealtimeUpdate every frame and calls UpdateInteraction at random 0.5 to 1 second intervals. A
 * collect goes OnCollectClick → Harvest, which clips the amount to storage room, grants it, stores
 * a new last-harvest time and queues a HarvestTransaction. The atCapacity flag set by Harvest
 * hides the pick until UpdateInteraction sees the stock below capacity again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using UIState = GameController.UIState;

public class HarvestInteraction : BaseInteraction {
	/// <summary>
	/// Collect button built in GetContextMenuButtons and replaced on each call. It stays null for
	/// passive harvests and before the menu opens, so every use checks it is non-null and active.
	/// </summary>
	protected GameObject ConBtn;
	protected HarvestData harvestData;
	protected HarvestComponent harvestComponent;
	/// <summary>
	/// Icon attached to the collect button by an asynchronous ResourceCache.Create callback, so it
	/// can still be null when UpdateInteraction runs. It is tinted white when there is something to
	/// collect and gray otherwise.
	/// </summary>
	private GameObject contextIcon;
	/// <summary>
	/// Set when Harvest finds storage full and cleared by UpdateInteraction once the stock is below
	/// capacity. While set, it blocks CanHarvest(true) and stops the pick from showing.
	/// </summary>
	private bool atCapacity = false;
	/// <summary>
	/// Server time, in seconds, of the last harvest that granted anything. UpdateInteraction waits
	/// more than 0.5 s past it before showing the pick again.
	/// </summary>
	private double lastHarvestClick = 0;

	/// <summary>
	/// Starts at MaxValue so Update never calls UpdateInteraction before Init sets a real time.
	/// </summary>
	private double nextUpdateTime = Double.MaxValue;

	public override void Init(InteractionController controller){
		base.Init(controller);
		
		this.harvestData = GameState.Map.Fixtures[Controller.EntityId].Harvest;
		this.harvestComponent = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId).GetComponent<HarvestComponent>();

		// The random 0.5 to 1 s delay keeps fixtures that initialise in the same frame from all
		// refreshing in the same frame.
		nextUpdateTime = ServiceLocator.time.clientAbsoluteTimeInSeconds + UnityEngine.Random.Range(0.5f, 1);
	}

	private void Update(){
		DoRealtimeUpdate();

		// For example, at client time 100.0 with a draw of 0.7, the next refresh happens on the
		// first frame after 100.7.
		if(ServiceLocator.time.clientAbsoluteTimeInSeconds > nextUpdateTime){
			nextUpdateTime = ServiceLocator.time.clientAbsoluteTimeInSeconds + UnityEngine.Random.Range(0.5f, 1);
			UpdateInteraction();
		}
	}

	/// <summary>
	/// Either refuses with an at-cap flyup and sets atCapacity, or grants up to the free storage
	/// room. On a grant it also updates the fixture's LastHarvestTime, stats, the transaction
	/// queue, the FX and the HUD. Nothing is granted when the computed value is zero or less.
	/// </summary>
	public void Harvest(){
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
		HarvestComponent harvestComponent = entityTemplate.GetComponent<HarvestComponent>();
		GameObject harvestResourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(harvestComponent.HarvestResource);
		ResourceComponent harvestResourceComponent = harvestResourceTemplate.GetComponent<ResourceComponent>();

		// Storage is full when a MaxQuantityResource is named and its value is no more than the
		// current stock; for example, 1000 room and 1000 held blocks the harvest. For coin,
		// upgrade materials and food, the "_newbie" message key is used when the matching storage
		// building is missing.
		if(!string.IsNullOrEmpty(harvestResourceComponent.MaxQuantityResource) &&
		   GameState.Player.GetResourceValue(harvestResourceComponent.MaxQuantityResource) <= GameState.Player.GetResourceValue(harvestComponent.HarvestResource)){

			//new player popups for full resource storage
			if(harvestComponent.HarvestResource == "e_resource_coin"){
				if (GameState.Map.HasBuilding("e_building_coinvault_base")){
					ServiceLocator.UIManager.ShowFlyupText (JB.Loc("error_at_cap_" + harvestComponent.HarvestResource), FlyupTextBehavior.ERROR, "FlyupText", 0f);
				} else {
					ServiceLocator.UIManager.ShowFlyupText (JB.Loc("error_at_cap_" + harvestComponent.HarvestResource + "_newbie"), FlyupTextBehavior.ERROR, "FlyupText", 0f);
				}
			} else if (harvestComponent.HarvestResource == "e_resource_upgradematerials"){
				if (GameState.Map.HasBuilding("e_building_upgradematerialvault_base")){
					ServiceLocator.UIManager.ShowFlyupText (JB.Loc("error_at_cap_" + harvestComponent.HarvestResource), FlyupTextBehavior.ERROR, "FlyupText", 0f);
				} else {
					ServiceLocator.UIManager.ShowFlyupText (JB.Loc("error_at_cap_" + harvestComponent.HarvestResource + "_newbie"), FlyupTextBehavior.ERROR, "FlyupText", 0f);
				}
			} else if (harvestComponent.HarvestResource == "e_resource_food"){
				if (GameState.Map.HasBuilding("e_building_foodcapacity_base")){
					ServiceLocator.UIManager.ShowFlyupText (JB.Loc("error_at_cap_" + harvestComponent.HarvestResource), FlyupTextBehavior.ERROR, "FlyupText", 0f);
				} else {
					ServiceLocator.UIManager.ShowFlyupText (JB.Loc("error_at_cap_" + harvestComponent.HarvestResource + "_newbie"), FlyupTextBehavior.ERROR, "FlyupText", 0f);
				}
			} else {
				ServiceLocator.UIManager.ShowFlyupText (JB.Loc("error_at_cap_" + harvestComponent.HarvestResource), FlyupTextBehavior.ERROR, "FlyupText", 0f);
			}

			// Returns without granting anything or touching LastHarvestTime, so the fixture keeps
			// its full amount for a later collect.
			ClearHarvestPick();
			UpdateInteraction();
			this.atCapacity = true;
			return;
		}

		double harvestValue = harvestComponent.GetCurrentHarvestValue(GameState.Map.Fixtures[Controller.EntityId]);
		
		// The new last-harvest time starts at now, in seconds, and is pulled back below when the
		// amount is clipped.
		double newLastHarvestTime = (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);
		
		//attempt to harvest component harvest capped by collector storage capacity
		if(GameState.Player.GetResourceValue(harvestResourceComponent.MaxQuantityResource) < GameState.Player.GetResourceValue(harvestComponent.HarvestResource) + harvestValue){
			//harvestValue is capped to only the amount we have room for, so we are resetting last harvest time so we don't "lose" the extra time
			double clippedHarvestAmount = harvestValue - (
					GameState.Player.GetResourceValue(harvestResourceComponent.MaxQuantityResource) - 
					GameState.Player.GetResourceValue(harvestComponent.HarvestResource));
			// With room 1000, stock 900 and a harvest value of 250, the clipped amount is 150 and
			// the granted value is 100.
			harvestValue = GameState.Player.GetResourceValue(harvestResourceComponent.MaxQuantityResource) - GameState.Player.GetResourceValue(harvestComponent.HarvestResource);
			
			// The clipped amount divided by the harvest rate (units a second) gives the production
			// time, in seconds, that goes back onto the new last harvest time. With a rate of 2 a
			// second, 150 clipped gives 75.
			double HarvestSecondsClipped = clippedHarvestAmount / harvestComponent.GetCurrentHarvestRate(GameState.Map.Fixtures[Controller.EntityId]);
			newLastHarvestTime -= HarvestSecondsClipped;
		}

		if(harvestValue > 0){
			// Recorded before the grant. UpdateInteraction uses it to keep the pick hidden for 0.5
			// s after a collect.
			lastHarvestClick = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
			ServiceLocator.Stats.Count("building", "harvest", Controller.EntityTemplateId, harvestComponent.HarvestResource, harvestValue.ToString());
			GameState.Player.GrantResource(harvestComponent.HarvestResource, harvestValue);
			ServiceLocator.EventManager.Track(harvestComponent.HarvestResource, (int)harvestValue, "Harvest");

			// Stores the possibly pulled-back time on the fixture, so the clipped production time
			// is not lost.
			GameState.Map.Fixtures[Controller.EntityId].Harvest.LastHarvestTime = newLastHarvestTime;
			// The counter key is "harvested_" plus the template's Inherits value, and it is only
			// bumped when that value is non-empty.
			if (!string.IsNullOrEmpty(entityTemplate.GetComponent<JuiceboxGameObjectComponent>().Inherits)) {
				GameState.Player.incrementCounter("harvested_" + entityTemplate.GetComponent<JuiceboxGameObjectComponent>().Inherits);
				GameLog.SessionLog("Harvested " + Controller.EntityTemplateId);
			}

			HarvestTransaction result = new HarvestTransaction(Controller.EntityId);
			result.queue();
			
			ClearHarvestPick();
			
			//Show the collect flyup and play the "Collection" FX.
			if (harvestResourceTemplate != null && harvestResourceTemplate.HasComponent<AssetComponent>()) {
				//If the Context Menu Collect button is displayed, position the collect flyup text
				//taking into account that there are two buttons (info and collect) next to the collector.
				int flyupTextOffset = 120;
				if (ConBtn != null && ConBtn.activeSelf && ConBtn.HasComponent<ContextMenuButton>()) {
					flyupTextOffset = 185;
				}
				if (harvestComponent.HarvestResource == "e_resource_coin") {
					// "N0" formats with no decimals and group separators, so 1234.5 shows as
					// "1,235" in an English culture. Coin alone moves its offset when the collect
					// button is showing; food and other resources use 110.
					ServiceLocator.UIManager.ShowGameboardFlyup(this.gameObject, harvestValue.ToString("N0"), new Color(1f, 0.9098039f, 0.1764706f), flyupTextOffset);
					ServiceLocator.SoundManager.PlayClip("GM_UI_Collect_Coins_02", this.gameObject.GetAudioPosition());
				} else if(harvestComponent.HarvestResource == "e_resource_food") {
					ServiceLocator.UIManager.ShowGameboardFlyup(this.gameObject, harvestValue.ToString("N0"), new Color(0.90588236f, 0.69411767f, 0f), 110);
					ServiceLocator.SoundManager.PlayClip("GM_UI_Collect_Food_01", this.gameObject.GetAudioPosition());
				} else {
					ServiceLocator.UIManager.ShowGameboardFlyup(this.gameObject, harvestValue.ToString("N0"), new Color(0.16470589f, 0.8156863f, 1f), 110);
					ServiceLocator.SoundManager.PlayClip("GM_UI_Collect_Mine_01", this.gameObject.GetAudioPosition());
				}

				// The FX is chosen by the fraction of HarvestCapacity collected. With capacity
				// 500, a grant of 450 (0.9) plays HarvestFull, 200 (0.4) plays HarvestHalf and 50
				// (0.1) plays HarvestLow.
				if((harvestValue/(double)harvestComponent.HarvestCapacity) >= 0.81){
					Controller.PlayFX(harvestResourceTemplate.GetComponent<AssetComponent>().HarvestFull, new Vector3(0, 50, -100));
				} else if((harvestValue/(double)harvestComponent.HarvestCapacity) >= 0.21){
					Controller.PlayFX(harvestResourceTemplate.GetComponent<AssetComponent>().HarvestHalf, new Vector3(0, 50, -100));
				} else {
					Controller.PlayFX(harvestResourceTemplate.GetComponent<AssetComponent>().HarvestLow, new Vector3(0, 50, -100));
				}
			}
			
			ServiceLocator.UIManager.TownHUD.SyncHUD();
			UpdateInteraction();

			//Do this with a delay in case player is opening a panel, because that makes the game jerky and we don't want to queue before the panel is open
			ServiceLocator.CoroutineEngine.SetTimeout(1.5f, DelayedQueueNotifs);
		}
	}

	public void DelayedQueueNotifs()
	{
		ServiceLocator.LocalNotifManager.ScheduleAllNotifs();
	}
	
	/// <summary>
	/// Refreshes the button overlay, clears atCapacity when there is room again, tints the context
	/// icon, shows or hides the pick and sets the fixture's visual state. It is called from Update,
	/// from Harvest and from the at-cap path.
	/// </summary>
	public override void UpdateInteraction() {
		if(ConBtn != null && ConBtn.activeSelf && ConBtn.HasComponent<ContextMenuButton>()){
			ConBtn.GetComponent<ContextMenuButton>().ShowOverlay(!HasResourcesToCollect());
		}

		// This is the only place atCapacity is cleared. It compares against GetResourceCapacity,
		// whereas Harvest's full check uses MaxQuantityResource.
		if(GameState.Player.GetResourceValue(harvestComponent.HarvestResource) < GameState.Player.GetResourceCapacity(harvestComponent.HarvestResource)){
			atCapacity = false;
			if(HarvestPick != null){
				HarvestPick.GetComponent<UIButton>().normalSprite = "GuitarPickBGStroke@sprite";
			}
		}

		if(contextIcon != null && contextIcon.HasComponent<UISprite>()){
			if(HasResourcesToCollect()){
				contextIcon.GetComponent<UISprite>().color = Color.white;
			} else {
				contextIcon.GetComponent<UISprite>().color = Color.gray;
			}
		}


		// Capacity is ignored here so the visual state keeps tracking accumulation while the
		// player's storage is full.
		if(CanHarvest(false)) {
			GameObject harvestResourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.harvestComponent.HarvestResource);
			AssetComponent assetComponent = harvestResourceTemplate.GetComponent<AssetComponent>();

			if(!atCapacity && ServiceLocator.time.projectedServerTimeInMilliseconds/1000d - this.lastHarvestClick > 0.5) {
				ShowHarvestPick(this.harvestComponent.HarvestResource, assetComponent.Icon);

				// The pick turns red when the stock is at or above capacity, and the sprite is
				// only assigned when it is not already red.
				if(HarvestPick != null && 
				   HarvestPick.GetComponent<UIButton>().normalSprite != "GuitarPickRedBGStroke@sprite" &&
				   GameState.Player.GetResourceValue(harvestComponent.HarvestResource) >= GameState.Player.GetResourceCapacity(harvestComponent.HarvestResource))
				{
					HarvestPick.GetComponent<UIButton>().normalSprite = "GuitarPickRedBGStroke@sprite";
				}
			}

			if (harvestResourceTemplate != null && harvestResourceTemplate.HasComponent<AssetComponent>()) {
				GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
				HarvestComponent harvestComponent = entityTemplate.GetComponent<HarvestComponent>();
				
				//show appropriate visual state
				double harvestValue = harvestComponent.GetCurrentHarvestValue(GameState.Map.Fixtures[Controller.EntityId], false);
				
				// With capacity 500: a value of 500 or more gives "Full", 420 (0.84) gives
				// "HalfFull" with HarvestFull FX, 10 gives "QuarterFull" and 0.5 gives "Default".
				if(harvestValue >= (double)harvestComponent.HarvestCapacity){
					Controller.SetVisualState("Full", false);
				} else if(harvestValue/(double)harvestComponent.HarvestCapacity >= 0.81){
					Controller.QueueFX(harvestResourceTemplate.GetComponent<AssetComponent>().HarvestFull);
					Controller.SetVisualState("HalfFull", false);
				} else if(harvestValue >= 1){
					Controller.QueueFX(harvestResourceTemplate.GetComponent<AssetComponent>().HarvestHalf);
					Controller.SetVisualState("QuarterFull", false);
				} else {
					Controller.QueueFX(harvestResourceTemplate.GetComponent<AssetComponent>().HarvestLow);
					Controller.SetVisualState("Default", false);
				}
			}
			
		} else {
			Controller.SetVisualState("Default", false);
		}
	}

	/// <summary>
	/// Returns false while the fixture is upgrading, when atCapacity is set and honorCapacity is
	/// true, or when there is nothing accumulated. Otherwise it needs more than MinHarvestTime × 60
	/// seconds since LastHarvestTime; for example, a MinHarvestTime of 2 needs more than 120 s.
	/// </summary>
	public bool CanHarvest(bool honorCapacity = true){
		if (Controller.IsUpgrading()){
			return false;
		}

		if(honorCapacity && this.atCapacity) {
			return false;
		}
		if(this.harvestComponent.GetCurrentHarvestValue(Controller.FixtureData, false) <= 0){
			return false;
		}
		return (ServiceLocator.time.projectedServerTimeInMilliseconds/1000d - this.harvestData.LastHarvestTime) > this.harvestComponent.MinHarvestTime*60;
	}

	/// <summary>
	/// Runs the same full-storage test as the start of Harvest, with no side effects. It returns
	/// false when the resource names no MaxQuantityResource.
	/// </summary>
	public bool AtHarvestCap(){
		GameObject harvestResourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.harvestComponent.HarvestResource);
		ResourceComponent harvestResourceComponent = harvestResourceTemplate.GetComponent<ResourceComponent>();
		
		if(!String.IsNullOrEmpty(harvestResourceComponent.MaxQuantityResource) &&
		   GameState.Player.GetResourceValue(harvestResourceComponent.MaxQuantityResource) <= GameState.Player.GetResourceValue(harvestComponent.HarvestResource)){
			return true;
		}
		return false;
	}

	/// <summary>
	/// Like CanHarvest, but with no capacity flag and no minimum-time check.
	/// </summary>
	public bool HasResourcesToCollect(){
		if (Controller.IsUpgrading()){
			return false;
		}
		if(this.harvestComponent.GetCurrentHarvestValue(Controller.FixtureData, false) <= 0){
			return false;
		}
		return true;
	}

	/// <summary>
	/// Reached by the method name passed to ContextMenuButton.Init. Harvest itself handles the
	/// full-storage case.
	/// </summary>
	public void OnCollectClick(){
		if(HasResourcesToCollect() == true){
			Harvest();
		}
	}

	//context menu stuff
	public override List<ContextMenuButton> GetContextMenuButtons() {
		// Returns an empty list for passive harvests, otherwise one collect button whose enabled
		// state comes from HasResourcesToCollect at build time.
		List<ContextMenuButton> buttons = new List<ContextMenuButton>();

		//No collect button for Forge Materials.
		if(!IsPassiveHarvest()){
			GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
			HarvestComponent harvestComponent = entityTemplate.GetComponent<HarvestComponent>();
			GameObject harvestResourceTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(harvestComponent.HarvestResource);
			AssetComponent assetComponent = harvestResourceTemplate.GetComponent<AssetComponent>();

			this.ConBtn = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton");
			ConBtn.GetComponent<ContextMenuButton>().Init(this, "OnCollectClick", JB.Loc("context_menu_collect"), this.HasResourcesToCollect());

			// The icon arrives later through this callback, which parents it above the button at
			// depth 2 and records it as contextIcon.
			ServiceLocator.ResourceCache.Create(assetComponent.Icon, ConBtn, delegate(GameObject icon) {
				ConBtn.AddChild(icon);
				icon.transform.localPosition = new Vector3(0, 0, -1);
				icon.transform.localScale = Vector3.one;
				icon.GetComponent<UIWidget>().depth = 2;

				this.contextIcon = icon;
			});
			buttons.Add(ConBtn.GetComponent<ContextMenuButton>());
		}

		return buttons;
	}

	//Determines if the harvest is collected passively, without a collect button.
	public bool IsPassiveHarvest() {
		// Only the forge-materials resource counts as passive, so it gets no collect button.
		return harvestComponent.HarvestResource == "e_resource_forge_materials";
	}
}
