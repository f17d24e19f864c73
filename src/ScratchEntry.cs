/*
 * Drives one tile of the scratch-card grid, shown either as an unopened chest or as a revealed
 * reward. For a chest, OnScratch checks the time window, pays the Purchase cost and starts the
 * opening animation. Once the animation is ready, OnOpenAnimationReady queues the roll
 * transaction. OnTreasureChestSuccess then logs stats, updates the player's scratch data, redraws
 * the tile as a reward and sets up the results popup. OnOpenAnimationComplete finishes the popup
 * only after the assets have loaded and the popup exists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ScratchEntry : MonoBehaviour {
	public GameObject IconContainer;
	public UILabel QuantityLabel;
	
	protected bool IsChest;
	protected bool Owned;
	protected string ScratchCardETID;
	protected int Index;
	protected ScratchCardPopup Parent;
	protected InboxItem Item;
	protected ShopResultsPopup OpenResultsPopup;
	protected OpenItemAnimationSequence AnimSequence;
	protected bool OpenAnimationComplete;
	protected bool AllAssetsLoaded;
	/// <summary>
	/// Stays "Basic" unless a parent with an active premium key icon is given. It labels the
	/// purchase stats.
	/// </summary>
	protected string ChestType = "Basic";

	public void InitAsInboxItem(ScratchCardPopup parent, string entityTemplateId, int scratchIndex, bool owned, InboxItem item) {
		IsChest = false;
		Owned = owned;
		ScratchCardETID = entityTemplateId;
		Index = scratchIndex;
		// Parent may be null, as when the info popup lists possible prizes, so ChestType keeps its
		// default there.
		if (parent != null) {
			Parent = parent;
			if (Parent.PremiumKeyIcon.activeSelf) {
				ChestType = "Premium";
			}
		}
		Item = item;
		gameObject.GetComponent<BoxCollider>().enabled = false;
		
		if (item.MessageType == "HeroGrant") {
			LoadHeroChiclet(item.Hero);
		} else if (item.MessageType == "ResourceGrant") {
			
			string resource = item.Args["Resource"] as string;
			double quantity = Convert.ToDouble(item.Args["Quantity"]);
			LoadItemIcon(resource, quantity);
		}
	}
	
	public void InitAsChest(ScratchCardPopup parent, string entityTemplateId, int scratchIndex, string assetName) {
		IsChest = true;
		ScratchCardETID = entityTemplateId;
		Index = scratchIndex;
		Parent = parent;
		
		// These three chest icons are single assets. Any other name loads as a _Base and a _Lid
		// asset, with the lid at depth 11 drawn over the base at 10.
		if (assetName == "icon:ChestBasic" || assetName == "icon:ChestPremium" || assetName == "icon:ChestUltimate") {
			ServiceLocator.ResourceCache.Create(assetName, IconContainer, go => {
				IconContainer.AddChild(go);
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				go.GetComponent<UIWidget>().depth = 10;
			}, false);
		} else {
			ServiceLocator.ResourceCache.Create(assetName + "_Base", IconContainer, go => {
				IconContainer.AddChild(go);
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				go.GetComponent<UIWidget>().depth = 10;
			}, false);
			
			ServiceLocator.ResourceCache.Create(assetName + "_Lid", IconContainer, go => {
				IconContainer.AddChild(go);
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				go.GetComponent<UIWidget>().depth = 11;
			}, false);
		}
	}
	
	protected void LoadItemIcon(string resourceETID, double quantity) {
		IconContainer.DestroyAllChildren();
		// Load icon
		GameObject resource = ServiceLocator.EntityTemplates.getEntityTemplateByName(resourceETID, false);
		AssetComponent ac = resource.GetComponent<AssetComponent>();
		// Created against this object, then parented under IconContainer when it arrives. The
		// quantity text is set only if the icon loads.
		ServiceLocator.ResourceCache.Create(ac.FramedIcon, gameObject, icon => {
			if (icon != null) {
				IconContainer.AddChild(icon);
				icon.transform.localPosition = Vector3.zero;				
				icon.transform.localScale = Vector3.one;
				icon.GetComponent<UIWidget>().keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
				icon.GetComponent<UIWidget>().SetWidth(100);
				// Draws the icon just above the quantity label, and greys it out for rewards the
				// player has not scratched.
				icon.GetComponent<UIWidget>().depth = QuantityLabel.GetComponent<UIWidget>().depth + 1;
				if (!Owned) {
					icon.GetComponent<UIWidget>().Grayscale();
				}
				QuantityLabel.text = "x" + quantity.ToString("N0");
			}			
		}, false);
	}
	
	protected void LoadHeroChiclet(EntityPersistentData data) {
		IconContainer.DestroyAllChildren();
		QuantityLabel.text = string.Empty;
		
		GameObject chicletObj = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
		IconContainer.AddChild(chicletObj);
		chicletObj.transform.localScale = Vector3.one;
		chicletObj.transform.localPosition = Vector3.zero;
		var chiclet = chicletObj.GetComponent<HeroChiclet>();
		chiclet.AtMaxLevel = false;
		chiclet.Init(data, true, true, Owned);
	}
	
	public void OnScratch() {
		// This is supposed to be a chest. Let's open it.
		if (!IsChest) {
			return;
		}
		
		// Past the window, the scratch is refused with an error flyup and nothing is spent.
		if (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d >= GameState.Player.ScratchCard.StartTime + 86400) {
			ServiceLocator.UIManager.ShowFlyupText("scratch_time_out", FlyupTextBehavior.ERROR, "FlyupText", 0f);
			return;
		}
		
		// Get resource costs
		GameObject st = ServiceLocator.EntityTemplates.getEntityTemplateByName(ScratchCardETID, false);
		ScratchCardComponent stc = st.GetComponent<ScratchCardComponent>();		
		
		if (stc.Requirements.Check("Purchase").Success) {
			var consumeAmounts = stc.Requirements.GetConsumeAmounts("Purchase", null);
			// Each cost resource is logged twice, under the card's ETID and as a chest open,
			// before Process consumes the cost.
			foreach (KeyValuePair<string, int> costSet in consumeAmounts) {
				ServiceLocator.Stats.Purchase(ScratchCardETID, costSet.Key, costSet.Value, 1, "scratch_card", ChestType, GameState.Player.PlayerId);
				ServiceLocator.Stats.Purchase("scratch_chest_open", costSet.Key, costSet.Value, 1, "scratch_card", ChestType, GameState.Player.PlayerId);
			}
			
			stc.Requirements.Process("Purchase");
			
			BeginOpen();
		} else {
			// If the cost can't be met, the out-of-resource popup gets this entry and the name
			// OnScratch. Any gem spend through it is logged with ChestType.
			var consumeDeltas = stc.Requirements.GetConsumeDeltas("Purchase", null);
			OutOfResourcePopupBehavior popup = ServiceLocator.UIManager.ShowOutOfResource(consumeDeltas, "scratch", "chest", this, "OnScratch", null, false);
			popup.SpendCallback = delegate(string requiredResource, string paidResource, int gemCost, int quantityPurchased) {
				ServiceLocator.Stats.Purchase(requiredResource, paidResource, gemCost, quantityPurchased, ChestType, GameState.Player.PlayerId);
			};
		}
	}
	
	public void BeginOpen() {
		// Check the name of the item prefab
		GameObject st = ServiceLocator.EntityTemplates.getEntityTemplateByName(ScratchCardETID, false);
		ShopItemConfigurationComponent sic = st.GetComponent<ShopItemConfigurationComponent>();
		
		// Retrieve it
		AnimSequence = sic.GetAnimationSequence();
		// The animation is placed in the parent's container, so Parent must be set. StartAnim gets
		// the names of the two callbacks below.
		Parent.AnimSequenceContainer.AddChild(AnimSequence.gameObject);
		AnimSequence.transform.localPosition = Vector3.zero;
		AnimSequence.transform.localScale = Vector3.one;
		AnimSequence.StartAnim(this, sic, "OnOpenAnimationComplete", "OnOpenAnimationReady");		
	}
	
	public void OnOpenAnimationReady() {
		// This is called once the animation is ready to go, retrieve the item and open it
		var request = new ScratchCardRollTransaction(ScratchCardETID, Index);
		request.SuccessCallback = OnTreasureChestSuccess;
		request.queue();		
	}
	
	public void OnOpenAnimationComplete() {
		OpenAnimationComplete = true;
		
		// are we totally done?
		if (OpenAnimationComplete && AllAssetsLoaded && OpenResultsPopup != null) {
			OpenResultsPopup.CompleteInit();
			GameObject.Destroy(AnimSequence.gameObject);
			// After the last try, the parent rebuilds its grid, which shows the refresh button and
			// replaces every tile.
			if (GameState.Player.ScratchCard.Scratches >= MasterTuningComponent.Instance.BaseScratches) {
				Parent.InitPanel();
			}
		}
	}
	
	public void OnAllAssetsLoaded() {
		AllAssetsLoaded = true;
		// are we totally done?
		if (AnimSequence != null) {
			// Lets the animation proceed now that the results popup is ready.
			AnimSequence.CompleteAnim();
		}
	}
	
	public void OnTreasureChestSuccess(BaseTransaction bxact) {
		// Get results
		var srt = (bxact as ScratchCardRollTransaction);

		// Play results animation
		GameObject scratchCard = ServiceLocator.EntityTemplates.getEntityTemplateByName(ScratchCardETID, false);
		ShopComponent sc = scratchCard.GetComponent<ShopComponent>();
		ShopItemConfigurationComponent sic = scratchCard.GetComponent<ShopItemConfigurationComponent>();

		ShopResultsPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<ShopResultsPopup>(sic.resultsPopupPrefabName, true, false);
		OpenResultsPopup = popup;
		Dictionary<string, object> loadParams = new Dictionary<string, object>();
		loadParams["ShopComponent"] = sc;
		loadParams["PurchasedItems"] = srt.PurchaseResults.Items;
		loadParams["PurchasedItemsRaw"] = ((IPurchaseHeroesResult)srt.PurchaseResults).ItemsRaw;
		loadParams["GrantedHeroes"] = ((IPurchaseHeroesResult)srt.PurchaseResults).Heroes;
		
		// LET"S START STATS THIS
		var reward = GameState.Player.ScratchCard.RolledRewards[Index];
		if (reward.MessageType == "ResourceGrant") {
			string resource = reward.Args["Resource"] as string;
			int quantity = Convert.ToInt32(reward.Args["Quantity"]);
			ServiceLocator.Stats.Purchase(resource, ScratchCardETID, 1, quantity, GameState.Player.ScratchCard.Scratches.ToString(), ChestType);	
		} else if (reward.MessageType == "HeroGrant") {
			ServiceLocator.Stats.Purchase(reward.Hero.EntityTemplateId, ScratchCardETID, 1, 1, GameState.Player.ScratchCard.Scratches.ToString(), ChestType, reward.Hero.Stats.EvolveLevel.ToString(), reward.Hero.Stats.EquipmentLevel.ToString());
		}
		
		// The slot is written at position Scratches before the increment. With 1 scratch done,
		// this sets ScratchedIndices[1] and Scratches becomes 2. InitAsInboxItem then redraws the
		// tile as owned.
		GameState.Player.ScratchCard.ScratchedIndices[GameState.Player.ScratchCard.Scratches] = Index; 	// save to player data
		GameState.Player.ScratchCard.Scratches++;												// increment number scratched
		IsChest = false;
		InitAsInboxItem(Parent, ScratchCardETID, Index, true, GameState.Player.ScratchCard.RolledRewards[Index]);	// initialize chest	
		Parent.InitText();	// update scratches label
		
		// Setup gets OnAllAssetsLoaded as the callback name that continues the opening.
		popup.Setup(null, loadParams, "OnAllAssetsLoaded", this);
	}
}
