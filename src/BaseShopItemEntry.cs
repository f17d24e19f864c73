using System;
using UnityEngine;

/// <summary>
/// Abstract class implementation of IShopItemEntry
/// </summary>
public abstract class BaseShopItemEntry : MonoBehaviour, IShopItemEntry
{
	#region member variables

	// Background Element
	public UISprite Background;

	// Icon Element
	public GameObject IconContainer;

	// Description Elements
	public UILabel ItemName;
	public UILabel ItemDescription;
	public UILabel ItemPrice;

	// Button Elements
	public UILabel BuyButtonLabel;
	public UISprite BuyButtonIcon;
	public UIButton BuyButton;

	public IPurchaseResult result;

	protected string entityId;
	protected IShopPopup shop;
	protected ShopItemConfigurationComponent sic;
	protected ShopComponent sc;

	private string _UIState;

	#endregion

	// interface members

	/// <summary>
	/// Abstract method to be implemented by child concrete class
	/// handles what to do when the buy button has been pressed.
	/// </summary>
	public abstract void OnStartPurchase(bool skipConfirm = false);

	/// <summary>
	/// Abstract method to be implemented by child concrete class
	/// handles what to do after server response has been completed.
	/// </summary>
	public abstract void OnPurchaseResults(IPurchaseResult result);

	/// <summary>
	/// Base initialize method that will init UI.
	/// By default this will implement Init in the IShopItemEntry interface.
	/// If this Init does not suit your shop item, implement your own Init method
	/// in the child class and DO NOT call the base.Init
	/// </summary>
	/// <param name="entityId"></param>
	public virtual void Init(string entityId, IShopPopup caller)
	{
		this.entityId = entityId;
		this.shop = caller;

		// Overridable method so child class can implement their own UI init.
		InitUI();
	}

	#region Child overridable methods
	/// <summary>
	/// Override this method in child class to implement your own play open behavior.
	/// </summary>
	public virtual void PlayOpenAnimation()
	{

	}

	/// <summary>
	/// Override this method in child class to implement your own complete open behavior
	/// </summary>
	public virtual void CompleteOpenAnimation()
	{

	}

	#endregion

	/// <summary>
	/// Override this to setup your own UI
	/// </summary>
	protected virtual void InitUI()
	{
		if(ItemName != null) {
			ItemName.text = JB.Loc(entityId + "_title");
		}
		if(ItemDescription != null) {
			ItemDescription.text = JB.Loc(entityId + "_desc");
		}
		
		// Set before icon loading so the async icon callback re-applies whichever state is current
		// by then, including locked.
		UIState = SHOP_ITEM_DEFAULT_STATE;
		
		// Load the icon for the item.
		GameObject te = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId, false);
		if(te != null){
			
			if(te.HasComponent<ShopItemConfigurationComponent>()) {
				this.sic = te.GetComponent<ShopItemConfigurationComponent>();
				if(sic != null && IconContainer != null && sic.icon != null && sic.icon != string.Empty) {
					ServiceLocator.ResourceCache.Create(sic.icon, IconContainer, go => {
						if(go != null) {
							IconContainer.AddChild(go);
							if(go.transform != null) {
								go.transform.localPosition = Vector3.zero;
								go.transform.localScale = Vector3.one;
							
								UITexture c = go.GetComponent<UITexture>();
								if(c != null) {
									c.depth = 2;
								}
							
								if(UIState != null) SetVisualState(UIState);
							}
						}
					}, false);
				}
			}
			
			if(te.HasComponent<ShopComponent>()) {
				this.sc = te.GetComponent<ShopComponent>();
				
				if(sc != null) {
					RequirementSet rs = sc.ShopRequirements.GetRequirementSetByName("Purchase");
					// The price label shows the last ConsumeResourceRequirement in the Purchase
					// set.
					foreach(Requirement req in rs.Requirements) {
						if(req.Type == "ConsumeResourceRequirement" && ItemPrice != null) {
							ItemPrice.text = req.Value.ToString("N0");
						}
						// Locked state is applied only when a Locked requirement set exists and
						// fails; it is rechecked for each requirement.
						if(sc.ShopRequirements.HasRequirements("Locked") && !sc.ShopRequirements.Check("Locked").Success) {
							UIState = SHOP_ITEM_LOCKED_STATE;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Override this to implement results
	/// </summary>
	public virtual void ShowResultsPopup()
	{
		
	}
	
	protected virtual int openItemAnimKey{
		get;
		set;
	}

	// animation states
	public const string SHOP_ITEM_DEFAULT_STATE = "SHOP_ITEM_DEFAULT_STATE";
	public const string SHOP_ITEM_COLLECT_STATE = "SHOP_ITEM_COLLECT_STATE";
	public const string SHOP_ITEM_LOCKED_STATE = "SHOP_ITEM_LOCKED_STATE";
	/// <summary>
	/// Empty string, so this state falls through to the default case in SetVisualState.
	/// </summary>
	public const string SHOP_ITEM_NOT_ENOUGH_RESOURCES_STATE = "";
	
	public string UIState
	{
		get { return _UIState; }
		// Every assignment re-applies the visuals, even when the value is unchanged.
		set {
			_UIState = value;
			SetVisualState(_UIState);
		}
	}
	
	protected virtual void SetVisualState(string newState)
	{
		// Unknown states, including null and the empty not-enough-resources value, show the
		// default state.
		switch(newState){
		case SHOP_ITEM_COLLECT_STATE:
			SetCollectItemState();
			break;
		case SHOP_ITEM_LOCKED_STATE:
			SetLockedState();
			break;
		default: // SHOP_ITEM_DEFAULT_STATE
			SetDefaultState();
			break;
		}
	}
	
	protected virtual void SetDefaultState()
	{
		if(BuyButton != null) {
			BuyButton.gameObject.SetActive(true);
		}
	}
	
	protected virtual void SetCollectItemState()
	{

	}
	
	protected virtual void SetLockedState(){
		if(ItemName != null) {
			ItemName.gameObject.SetActive(true);
		}
		if(ItemDescription != null) {
			ItemDescription.gameObject.SetActive(true);
		}
		LockItemsAndChildren(this.gameObject);
		if(IconContainer != null) {
			LockItemsAndChildren(IconContainer.gameObject);
		}
	}
	
	protected virtual void SetNotEnoughResourcesState()
	{
		var consumeDeltas = sc.ShopRequirements.GetConsumeDeltas("Purchase", null);
		ServiceLocator.UIManager.ShowOutOfResource(consumeDeltas, "Shop", "Purchase", this, null, null, false);
	}
	
	public void OnOutOfResourceConfirmed() {
	}
	
	protected virtual void OnAssetCreated(GameObject asset) {
		// Assets that load after the entry was locked are greyed to match.
		if(asset != null && UIState == SHOP_ITEM_LOCKED_STATE) {
			string msg = "Greying out " + asset.name + " " + asset.PrefabName();
			Debug.Log(msg);
			LockItemsAndChildren(asset);
		}
	}
	
	protected void Create(string iconName, GameObject Caller, int iconDepth = 2) {
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(iconName, true);
		// Templates with statistics are drawn as hero chiclets, with later chiclet assets passed
		// through the lock check; others load as plain icons.
		if(template != null && template.HasComponent<StatisticsComponent>()) {
			StatisticsComponent sc = template.GetComponent<StatisticsComponent>();
			GameObject obj = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
			HeroChiclet chiclet = obj.GetComponent<HeroChiclet>();
			chiclet.InitWithStatsComp(sc, true);
			Caller.AddChild(obj);
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			chiclet.OnAssetCreated = new HeroChiclet.OnAssetCreatedCallback(OnAssetCreated);
			OnAssetCreated(obj);
		} else {
			ServiceLocator.ResourceCache.Create(iconName, Caller, go => {
				if(go == null) return;
				Caller.AddChild(go);
				if(go.transform == null) return;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
			
				UITexture c = go.GetComponent<UITexture>();
				// Assumes the loaded icon has a UITexture; otherwise this throws.
				c.depth = iconDepth;
				OnAssetCreated(go);
			}, false);
		}
	}
	
	protected void UnLockItemsAndChildren(GameObject go) {
		var sps = go.GetComponentsInChildren<UISprite>();
		foreach(var sp in sps) {
			// Colour restore failures are ignored per widget so one bad widget does not stop the
			// rest.
			try {
				sp.DoColor();
			} catch (Exception) {
			}
		}
		var txs = go.GetComponentsInChildren<UITexture>();
		foreach(var tx in txs) {
			try {
				tx.DoColor();
			} catch (Exception) {
			}
		}
		var btns = go.GetComponentsInChildren<UIButton>();
		foreach(var btn in btns) {
			btn.isEnabled = true;
		}
		var pns = go.GetComponentsInChildren<UIPanel>();
		foreach(var p in pns) {
			p.enabled = true;
		}
	}
	
	protected void LockItemsAndChildren(GameObject go) {
		var sps = go.GetComponentsInChildren<UISprite>();
		foreach(var sp in sps) {
			try {
				// A child named "InfoButton" keeps its colour so it still reads as usable while
				// the entry is locked.
				if(sp.gameObject.name != "InfoButton") sp.Grayscale();
				else sp.DoColor();
			} catch (Exception) {
			}
		}
		var txs = go.GetComponentsInChildren<UITexture>();
		foreach(var tx in txs) {
			try {
				tx.Grayscale();
			} catch (Exception) {
			}
		}
		// Buttons and panels are disabled too, so a locked entry cannot be bought through any
		// child control.
		var btns = go.GetComponentsInChildren<UIButton>();
		foreach(var btn in btns) {
			btn.isEnabled = false;
		}
		var pns = go.GetComponentsInChildren<UIPanel>();
		foreach(var p in pns) {
			p.enabled = false;
		}
	}
}
