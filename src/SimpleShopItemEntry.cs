/*
 * Drives one shop item tile through its buy, free-regen, locked and collect states, runs purchases
 * and free claims through the shop manager, and hands each result to an open animation and a
 * results popup. A purchase goes from OnStartPurchase to either a confirm popup or
 * OnPurchaseConfirmed, then to OnPurchaseResults, which switches to the collect state.
 * SetCollectItemState builds the results popup from the stored result. The shop animation is
 * handed ShowResultsPopup by name, and the results popup is handed CompleteOpenAnimation by name.
 * Update refreshes the regen counters once a second, and UpdateTimerData picks the free or default
 * state from them.
 */
using UnityEngine;
using System.Collections.Generic;

public class SimpleShopItemEntry : BaseShopItemEntry, IRegenItemEntry, IEventsInterceptor
{
	/// <summary>
	/// UI state for an item with free regen claims available; SetVisualState routes it to
	/// SetRegenItemState and passes every other state to the base class.
	/// </summary>
	public const string SHOP_ITEM_FREE_STATE = "SHOP_ITEM_FREE_STATE";
	/// <summary>
	/// Keys for ShopPopup's open-item animation; subclasses choose one by overriding
	/// openItemAnimKey.
	/// </summary>
	public const int OPEN_ANIM_STANDARD = 0;
	public const int OPEN_ANIM_PREMIUM = 1;
	public const int OPEN_ANIM_ULTIMATE = 2;
	public const int OPEN_ANIM_CUSTOM = 3;
	public UnityEngine.GameObject Tooltip;
	public UILabel TooltipText;
	public UIButton InfoButton;
	public UIParticleSystem ParticleFx;
	/// <summary>
	/// Kept out of serialization; records whether the tooltip was last faded in, so HideTooltip and
	/// ShowTooltip fade only on a change.
	/// </summary>
	[System.NonSerialized]
	public bool IsVisible;
	
	// Free Items Stuff
	public UILabel FreeButtonLabel;
	public UIButton FreeButton;
	public UILabel FreeTimerTxt;
	public UILabel ErrorTimerTxt;
	public UILabel FreeItemsRemainingTxt;
	
	/// <summary>
	/// Seconds between regen refreshes in Update.
	/// </summary>
	protected const float TIMEOUT = 1f;
	
	protected float TimerCounter = 0f;
	/// <summary>
	/// Seconds until the next regen item, from the manager's milliseconds divided by 1000 with
	/// integer division, so 1999 ms gives 1.
	/// </summary>
	protected int timeLeft     = 0;
	protected int regenAmount  = 0;
	protected int totalRegenAmount = 0;
	protected int regenAmountBeforeReset = 0;
	
	protected string amtTxt;
	protected string totalAmtTxt;
	
	/// <summary>
	/// Cached on first need in SetDefaultState; it stays null if the template has no
	/// ResourceComponent, so the lookup runs again next time.
	/// </summary>
	protected ResourceComponent rc;
	/// <summary>
	/// Results popup built in SetCollectItemState; ShowResultsPopup uses it, so the collect state
	/// must have run first.
	/// </summary>
	protected ShopResultsPopup sp;
	
	protected override int openItemAnimKey
	{
		get { return OPEN_ANIM_STANDARD; }
	}
	
	/// <summary>
	/// The tooltip starts hidden, and regen data is read at once unless the item is locked, so the
	/// tile opens in the free or default state without waiting for the first Update tick.
	/// </summary>
	public override void Init(string entityId, IShopPopup caller)
	{
		base.Init(entityId, caller);
		InitTooltip ();
		// if there is tooltip text - put it in the label
		if (this.TooltipText != null)
		{
			this.TooltipText.text = JB.Loc (entityId + "_tooltip");
		}
		if (UIState != SHOP_ITEM_LOCKED_STATE)
		{
			UpdateTimerData();
		}
	}
	
	protected void InitResultsPopup()
	{
		// Fills the popup with the shop component and the last result's items, raw items and
		// heroes. The result is cast to IPurchaseHeroesResult, so it has to implement that
		// interface.
		sp = ServiceLocator.UIManager.OpenPopupImmediate<ShopResultsPopup> (sic.resultsPopupPrefabName, true, false);
		
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("ShopComponent", sc);
		data.Add("PurchasedItems", result.Items);
		data.Add("PurchasedItemsRaw", ((IPurchaseHeroesResult)result).ItemsRaw);
		data.Add("GrantedHeroes", ((IPurchaseHeroesResult)result).Heroes);
		
		if(sp != null)
			sp.Setup(this, data, "CompleteOpenAnimation");
	}
	
	void OnDisable()
	{
		// Leaves IsVisible false, so the tooltip is hidden when the tile is enabled again.
		HideTooltip();
	}
	
	public override void ShowResultsPopup()
	{
		// Runs only for a successful result: it activates the popup built in SetCollectItemState
		// and tells the shop to hide its open-item animations.
		if (result != null && result.Successful)
		{
			sp.gameObject.SetActive(true);
			sp.CompleteInit();
			
			if (shop != null)
			{
				if (shop is ShopPopup)
					((ShopPopup)shop).HideOpenItemAnims();
			}
		}
	}
	
	public override void PlayOpenAnimation()
	{
		if (shop != null)
		{
			if (shop is ShopPopup)
				((ShopPopup)shop).StartOpenItemAnim(openItemAnimKey, this, sic, "ShowResultsPopup");
		}
	}
	
	public override void CompleteOpenAnimation()
	{
		if (shop != null)
		{
			if (shop is ShopPopup)
				((ShopPopup)shop).CompleteOpenItemAnim(openItemAnimKey);
		}
	}
	
	public virtual void ShowConfirmPopup()
	{
		// The dialog shows the item title and the shop manager's purchase cost; confirming calls
		// OnPurchaseConfirmed on this object by name through the EventDelegate.
		string title = JB.Loc (entityId + "_confirm_title");
		string body = JB.LocWithParams("shop_confirm_body", Hash.Create(
			new object[]{"item", JB.Loc(entityId + "_title")}));
		
		EventDelegate purchase = new EventDelegate();
		purchase.target = this;
		purchase.methodName = "OnPurchaseConfirmed";
		
		var popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup", true, false);
		popup.SetupBuy(title, body, ServiceLocator.ShopManager.GetPurchaseCost(sc.GetEntityTemplateId()).ToString("N0"), purchase, "e_resource_premium");
	}
	
	public virtual void ShowOutOfResourcePopup()
	{
		// Passes the purchase requirement's resource deltas and names OnStartPurchase as the
		// method to call back after the out-of-resource flow.
		var resources = sc.ShopRequirements.GetConsumeDeltas("Purchase");
		ServiceLocator.UIManager.ShowOutOfResource(resources, "shop", entityId, this, "OnStartPurchase");
	}
	
	public void InitTooltip()
	{
		if ((this.Tooltip == null))
			return;
		this.IsVisible = false;
		// A zero-length fade hides the tooltip at once.
		TweenUtil.FadeOut(this.Tooltip, 0, 0);
	}
	
	public void HideTooltip()
	{
		if ((this.Tooltip == null))
			return;
		if (IsVisible == true)
		{
			this.IsVisible = false;
			TweenUtil.FadeOut(this.Tooltip, 0, 0);
		}
	}
	
	public virtual void ShowTooltip()
	{
		// Hides every tooltip in the shop first, so only this one can be showing.
		HideTooltips();
		
		if ((this.Tooltip == null))
			return;
		if (IsVisible == false)
		{
			this.IsVisible = true;
			TweenUtil.FadeIn(this.Tooltip, 0.25f, 0);
		}
	}

	public virtual void HideTooltips()
	{
		((ShopPopup)shop).HideTooltips();
	}

	/// <summary>
	/// Adds up frame time and refreshes regen data once per second; locked items skip this. The
	/// counter is reset to zero rather than reduced, so time past the full second is dropped.
	/// </summary>
	void Update()
	{
		if (UIState != SHOP_ITEM_LOCKED_STATE)
		{
			TimerCounter += Time.deltaTime;
			if (TimerCounter >= TIMEOUT)
			{
				UpdateTimerData ();
				TimerCounter = 0f;
			}
		}
	}
	
	/// <summary>
	/// Leaves the state alone for items without a regenerating ResourceComponent. Otherwise it
	/// caches the counters and picks the state: regenAmount 2 gives SHOP_ITEM_FREE_STATE, and 0
	/// gives the default state.
	/// </summary>
	protected virtual void UpdateTimerData()
	{
		if (!IsRegenerating())
			return;
		
		timeLeft = TimeLeftUntilNextRegenItem () / 1000; 
		regenAmount = GetRemainingAmountOfRegenItems ();
		regenAmountBeforeReset = GetNumberOfRegenLeftForDay();
		totalRegenAmount = GetMaxAmountOfRegenItems ();
		
		
		amtTxt = regenAmount.ToString ();
		totalAmtTxt =  totalRegenAmount.ToString ();

		if (regenAmount > 0)
		{
			UIState = SHOP_ITEM_FREE_STATE;
		}
		else
		{
			UIState = SHOP_ITEM_DEFAULT_STATE; 
		}
	}
	
	protected override void SetVisualState(string newState)
	{
		switch (newState)
		{
		case SHOP_ITEM_FREE_STATE:
			SetRegenItemState();
			break;
		default:
			base.SetVisualState(newState);
			break;
		}
	}
	
	protected override void SetCollectItemState()
	{
		base.SetCollectItemState ();
		// Builds the results popup each time the tile enters the collect state, so the popup holds
		// the result stored just before.
		InitResultsPopup();
	}
	
	protected override void SetDefaultState()
	{
		// Hides the free-claim UI, then shows either a countdown to the next regen item or, when
		// none runs, a possible error text.
		base.SetDefaultState();
		
		if (ParticleFx != null)
			ParticleFx.gameObject.SetActive (true);
		
		// Setup Free Items UI
		if (FreeButton != null)
			FreeButton.gameObject.SetActive (false);
		if (FreeButtonLabel != null)
			FreeButtonLabel.gameObject.SetActive (false);
		if (ErrorTimerTxt != null)
			ErrorTimerTxt.gameObject.SetActive (false);
		if (FreeItemsRemainingTxt != null)
			FreeItemsRemainingTxt.gameObject.SetActive (false);
		
		// Show timer if clicking item will produce an error
		if (timeLeft > 0)
		{
			if (FreeTimerTxt != null)
			{
				FreeTimerTxt.gameObject.SetActive (true);
				FreeTimerTxt.text = JB.LocWithParams("e_shop_free_item_text2", 
				                                     Hash.Create("time", Util.FormatTime(timeLeft)));
			}
		}
		else
		{
			// With no countdown running, the error text appears only when the resource has limited
			// regen and the shop manager reports no daily resets left; it names the next reset
			// time and the player's time zone.
			if (FreeTimerTxt != null)
				FreeTimerTxt.gameObject.SetActive (false);
			// There is no time left - will the count go to error?
			// Get resource component
			if (rc == null)
			{
				GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.entityId);
				if (template != null && template.HasComponent<ResourceComponent>())
				{
					rc = template.GetComponent<ResourceComponent>();
				}
			}
			
			if (rc != null && rc.LimitedRegen && 
			    !ServiceLocator.ShopManager.HasDailyResetsLeft(entityId) && 
			    ErrorTimerTxt != null)
			{
					ErrorTimerTxt.gameObject.SetActive (true);
					
					string nextTime =  NextRegenResetTime();
					string timeZone = GameState.Player.GetTimeZoneName();
					
					ErrorTimerTxt.text = JB.LocWithParams("e_shop_free_item_text1",
					                                      Hash.Create ("time", nextTime, "timeZoneCode", timeZone));
			}
		}
	}
	
	/// <summary>
	/// Shows the free claim button and hides the buy button. The "free now" text appears only when
	/// no countdown runs; its amount is read fresh from the shop manager, while its total comes
	/// from the cached totalAmtTxt.
	/// </summary>
	protected virtual void SetRegenItemState()
	{
		// Setup UI for free items
		if (FreeButton != null)
			FreeButton.gameObject.SetActive (true);
		if (FreeButtonLabel != null)
			FreeButtonLabel.gameObject.SetActive (true);
		if (ParticleFx != null)
			ParticleFx.gameObject.SetActive (true);

		// Show now button, no timer text.
		if (FreeTimerTxt != null)
		{
			if(timeLeft == 0)
			{
				FreeTimerTxt.gameObject.SetActive (true);
				FreeTimerTxt.text = JB.LocWithParams("shop_items_free_now",
				                                     Hash.Create("amount",
				                                                 ServiceLocator.ShopManager.GetNumberOfRegenLeftForDay(entityId).ToString("N0"), 
				                                                 "total_amount",
				                                                 totalAmtTxt));
			}
			else
			{
				FreeTimerTxt.gameObject.SetActive (false);
			}
		}
		
		if (ErrorTimerTxt != null)
			ErrorTimerTxt.gameObject.SetActive (false);
		
		if (BuyButton != null)
			BuyButton.gameObject.SetActive (false);
	}
	
	protected override void SetLockedState()
	{
		// Hides the free UI and particles but keeps the info button enabled and unlocks the
		// tooltip, so a locked item can still show its tooltip.
		base.SetLockedState();
		
		// Set free items UI to false
		if (FreeButton != null)
			FreeButton.gameObject.SetActive (false);
		if (FreeTimerTxt != null)
			FreeTimerTxt.gameObject.SetActive (false);
		if (ErrorTimerTxt != null)
			ErrorTimerTxt.gameObject.SetActive (false);
		if (ParticleFx != null)
			ParticleFx.gameObject.SetActive (false);
		if (InfoButton != null)
			InfoButton.isEnabled = true;
		if (this.Tooltip != null)
			UnLockItemsAndChildren (this.Tooltip);
	}
	
	public override void OnStartPurchase(bool skipConfirm = false)
	{
		// Clears the previous result first. A locked item only shows the locked message. Otherwise
		// a failed purchase requirement check opens the out-of-resource popup, and a passing one
		// shows the confirm popup unless skipConfirm is set or no confirmation is needed.
		HideTooltips();
		result = null;
		if (UIState != SHOP_ITEM_LOCKED_STATE)
		{
			if (sc.ShopRequirements.Check("Purchase").Success)
			{
				if (!skipConfirm && IsConfirmRequired())
				{
					ShowConfirmPopup();
				}
				else
				{
					OnPurchaseConfirmed();
				}
			}
			else
			{
				ShowOutOfResourcePopup();
			}
		}
		else
		{
			// The Shop Item is locked
			ServiceLocator.UIManager.ShowFlyupText(sc.ShopRequirements.GetLocalizedMessage("Locked"), FlyupTextBehavior.ERROR);
		}
	}

	public virtual void OnPurchaseConfirmed()
	{
		// Starts the open animation before the request, then logs one stats purchase for each
		// consumed resource plus a shop_start count; the manager's answer arrives in
		// OnPurchaseResults.
		PlayOpenAnimation();
		
		Dictionary<string, object> resolvedKeys = new Dictionary<string, object>();
		var consumables = sc.ShopRequirements.GetConsumeAmounts("Purchase", resolvedKeys);
		if (consumables != null)
		{
			foreach (var kvp in consumables)
			{
				ServiceLocator.Stats.Purchase(entityId, kvp.Key, kvp.Value, 1);
			}
		}
		
		ServiceLocator.Stats.Count("ui", "shop_start", entityId);
		ServiceLocator.ShopManager.PurchaseItem(entityId, OnPurchaseResults);
	}

	public override void OnPurchaseResults(IPurchaseResult result)
	{
		// Stores the result and refreshes regen data and the shop's resource display for both
		// outcomes. A failure ends the open animation at once; a success moves to the collect
		// state, which builds the results popup.
		this.result = result;
		
		UpdateTimerData();
		if (shop != null && shop is ShopPopup)
		{
			((ShopPopup)shop).SyncResources();
		}
		
		if (!result.Successful)
		{
			CompleteOpenAnimation();
			return;
		}
		
		UIState = SHOP_ITEM_COLLECT_STATE;
	}
	
	public virtual void OnTooltip()
	{
		((ShopPopup)shop).HideTooltips();
		if (InfoButton != null)
		{
			if (this.IsVisible == true)
			{
				HideTooltip();
			}
			else
			{
				ShowTooltip();
			}
		}
	}
	
		
	#region IRegenItemEntry Members
	
	public virtual bool HasRegenItems()
	{
		return ServiceLocator.ShopManager.HasRegenItems(entityId);
	}
	
	/// <summary>
	/// Returns milliseconds; UpdateTimerData divides the value by 1000.
	/// </summary>
	public virtual int TimeLeftUntilNextRegenItem()
	{
		return ServiceLocator.ShopManager.TimeLeftUntilNextRegenItem(entityId);
	}
	
	public virtual string NextRegenResetTime()
	{
		return ServiceLocator.ShopManager.NextRegenResetTime();
	}
	
	/// <summary>
	/// Returns the max amount of regen items allowed
	/// </summary>
	/// <returns>The max amount of regen items.</returns>
	public int GetMaxAmountOfRegenItems()
	{
		return ServiceLocator.ShopManager.GetMaxAmountOfRegenItems(entityId);
	}
	
	/// <summary>
	/// Returns the amount of regen items left for the day before reset
	/// </summary>
	/// <returns>The number of items left for day.</returns>
	public int GetNumberOfRegenLeftForDay()
	{
		return ServiceLocator.ShopManager.GetNumberOfRegenLeftForDay(entityId);
	}
	
	/// <summary>
	/// Returns the amount of regen item remaining today 
	/// </summary>
	/// <returns>The remaining amount of regen items.</returns>
	public int GetRemainingAmountOfRegenItems()
	{
		return ServiceLocator.ShopManager.GetRemainingAmountOfRegenItems(entityId);
	}
	
	/// <summary>
	/// Free-claim counterpart of OnPurchaseConfirmed: it starts the open animation, logs shop_start
	/// and asks the manager to open regen items, with OnRegenItemsResults as the callback.
	/// </summary>
	public void OnOpenRegenItems()
	{
		HideTooltips();
		PlayOpenAnimation();
		
		ServiceLocator.Stats.Count("ui", "shop_start", entityId);
		ServiceLocator.ShopManager.OpenRegenItems(entityId, OnRegenItemsResults);
	}
	
	public virtual void OnRegenItemsResults(IPurchaseResult result)
	{
		// Unlike OnPurchaseResults, regen data and shop resources are refreshed only on success.
		this.result = result;
		if (result.Successful)
		{
			UpdateTimerData();
			if (shop is ShopPopup)
				((ShopPopup)shop).SyncResources();
			
			UIState = SHOP_ITEM_COLLECT_STATE;
		}
		else
		{
			CompleteOpenAnimation();
		}
	}
	#endregion
	
		
	/// <summary>
	/// True only when the entity template exists, has a ResourceComponent, and that component has
	/// Regen set.
	/// </summary>
	protected bool IsRegenerating()
	{
		// check if free item can be regenerated
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId);
		
		if( entityTemplate != null && entityTemplate.HasComponent<ResourceComponent>())
		{
			ResourceComponent resource = entityTemplate.GetComponent<ResourceComponent>();
			if(resource.Regen)
			{
				return true;
			}
		}
		return false;
	}
	
	// if the ShopItem has a higher purchase requirement than the
	// MT file specifies, then a discount amount will be shown before purchasing.
	protected virtual bool IsConfirmRequired()
	{
		if(sc != null)
		{
			// Only perform confirmation if the purchase type is premium
			// Only perform confirmation if purchase amount greater than 
			RequirementSet reqSet = sc.ShopRequirements.GetRequirementSetByName("Purchase");
			// Decides from the first ConsumeResourceRequirement alone: a premium cost of 50
			// against a ShopConfirmAmount of 20 returns true, and any other resource returns
			// false. Later requirements are not checked.
			foreach(Requirement req in reqSet.Requirements)
			{
				if (req.Type == "ConsumeResourceRequirement")
				{
					var resourceKey = req.CounterName;
					var amountCost  = req.Value;

					return (resourceKey == "e_resource_premium" &&
					(amountCost > MasterTuningComponent.Instance.ShopConfirmAmount));
				}
			}
		}
		return false;
	}
}
