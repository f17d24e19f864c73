/*
 * Lets the player refill one resource with premium currency. InitUI reads the refill resource and
 * amount from the item's entity template and prices them through PremiumCurrencyManager. It shows
 * the buyable state when the amount is positive and the locked "full" state otherwise. A purchase
 * goes from OnStartPurchase through an optional confirm popup to OnPurchaseConfirmed. That method
 * pauses the HUD, asks ShopManager to do the refill, and closes the shop. A deferred cleanup shows
 * the flyup and resumes the HUD.
 */
using System;
using UnityEngine;

public class ResourceRefillShopItemEntry : SimpleShopItemEntry
{
	public UILabel BuyButtonLockedLabel;
	public UIParticleSystem GoldFx;
	public UIParticleSystem ArchonFx;

	/// <summary>
	/// Filled once in InitUI and then read by the state setters, the popups and the purchase path.
	/// </summary>
	protected string resourceName;
	protected int refillAmount;
	protected int refillCost;
	
	protected override void InitUI() {
		// The name and amount must be read before the cost, because the gem price is computed from
		// both of them.
		resourceName = GetResourceName();
		refillAmount = GetRefillAmount();
		refillCost = ServiceLocator.PremiumCurrencyManager.GetGemCostForResource(resourceName, refillAmount);

		// Both effects are hidden first. Only the one matching the resource is assigned to
		// ParticleFx, and the state setters below toggle it. For any other resource, ParticleFx
		// keeps whatever value it already had.
		GoldFx.gameObject.SetActive(false);
		ArchonFx.gameObject.SetActive(false);
		if (resourceName == "e_resource_coin")
		{
			ParticleFx = GoldFx;
		}
		else if (resourceName == "e_resource_upgradematerials")
		{
			ParticleFx = ArchonFx;
		}

		base.InitUI();

		// A refill amount of zero or less shows the locked state, whose label uses the resource's
		// "_full" message.
		if (refillAmount > 0) {
			UIState = SHOP_ITEM_DEFAULT_STATE;
		}
		else {
			UIState = SHOP_ITEM_LOCKED_STATE;
		}

		SetVisualState(UIState);
	}
	
	protected override void SetDefaultState() {
		if (BuyButtonLockedLabel != null) {
			BuyButtonLockedLabel.gameObject.SetActive(false);
		}

		if (ItemDescription != null) {
			ItemDescription.gameObject.SetActive(true);
		}

		if (BuyButtonIcon != null) {
			BuyButtonIcon.gameObject.SetActive(true);
		}

		if (ItemPrice != null) {
			ItemPrice.gameObject.SetActive(true);
		}

		if (ParticleFx != null) {
			ParticleFx.gameObject.SetActive(true);
		}

		// The price is shown as the raw integer cost, with no thousands grouping, unlike the
		// confirm popup.
		if (ItemPrice != null) {
			ItemPrice.text = refillCost.ToString();
		}

		if (ItemDescription != null) {
			ItemDescription.text = JB.LocWithParams("shop_get_desc", Hash.Create("item", GameObjectExtensions.FormatResourceAmount(resourceName, refillAmount)));
		}

		// This runs last, after the label texts are set, and unlocks the entry's objects.
		UnLockItemsAndChildren(gameObject);
	}
	
	protected override void SetLockedState() {
		// The base locked handling runs first. The lines below then hide the price, description
		// and effect, and show the "full" label in place of the buy button.
		base.SetLockedState();
		
		if (ItemDescription != null) {
			ItemDescription.gameObject.SetActive(false);
		}
		
		if (BuyButtonIcon != null) {
			BuyButtonIcon.gameObject.SetActive(false);
		}
		
		if (ItemPrice != null) {
			ItemPrice.gameObject.SetActive(false);
		}
		
		if (ErrorTimerTxt != null) {
			ErrorTimerTxt.gameObject.SetActive(false);
		}

		if (ParticleFx != null) {
			ParticleFx.gameObject.SetActive(false);
		}

		if (BuyButtonLockedLabel != null) {
			BuyButtonLockedLabel.gameObject.SetActive(true);
		}

		if (BuyButtonLockedLabel != null) {
			BuyButtonLockedLabel.text = JB.Loc(resourceName + "_full", "Resources");
		}
	}
	
	public override void OnStartPurchase(bool skipConfirm = false) {
		// A disabled buy button is treated as "resource full" and only shows an error flyup.
		if (BuyButton.isEnabled) {
			// Clears any earlier purchase result before a new attempt.
			result = null;
			if (CanPurchase()) {
				// skipConfirm bypasses the popup even when the cost is above the confirm
				// threshold.
				if (!skipConfirm && IsConfirmRequired()) {
					ShowConfirmPopup();
				} else {
					OnPurchaseConfirmed();
				}
			} else {
				ShowOutOfResourcePopup();
			}
		} else {
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc(resourceName + "_full", "Resources"), FlyupTextBehavior.ERROR, "FlyupText");
		}
	}
	
	public override void ShowConfirmPopup() {
		string title = JB.Loc(entityId + "_confirm_title");
		string description = JB.LocWithParams("shop_confirm_body", Hash.Create("item", GameObjectExtensions.FormatResourceAmount(resourceName, refillAmount)));

		EventDelegate del = new EventDelegate();
		del.target = this;
		// The delegate calls OnPurchaseConfirmed by name, so renaming that method would break the
		// confirm button.
		del.methodName = "OnPurchaseConfirmed";

		OneButtonPopup confirmPopup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>("DefaultPopup");
		// "N0" groups thousands by the current culture, so a cost of 1200 shows as "1,200" in
		// English.
		confirmPopup.SetupBuy(title, description, refillCost.ToString("N0"), del, "e_resource_premium");
	}
	
	public override void OnPurchaseConfirmed() {
		// The HUD stays paused until the deferred action below resumes and resyncs it.
		ServiceLocator.UIManager.TownHUD.Pause();
		ServiceLocator.Stats.Count("ui", "shop_start", entityId);
		ServiceLocator.Stats.Purchase(entityId, "e_resource_premium", refillCost); 
		ServiceLocator.ShopManager.PurchaseResourceRefill(entityId, resourceName, refillAmount, refillCost);

		((ShopPopup)shop).OnCleanup = delegate()
		{
			TimeoutHandler action = delegate()
			{
				ServiceLocator.UIManager.ShowResourceFlyup(resourceName, refillAmount);
				ServiceLocator.UIManager.TownHUD.Resume();
				ServiceLocator.UIManager.TownHUD.SyncHUD(false);
			};
			ServiceLocator.CoroutineEngine.SetTimeout(0.15f, action);
		};

		((ShopPopup)shop).Close();
	}

	/// <summary>
	/// This expects the template for entityId to exist and to carry a ResourceComponent.
	/// </summary>
	public int GetRefillAmount()
	{
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId);
		return entityTemplate.GetComponent<ResourceComponent>().GetRefillAmount();
	}

	public string GetResourceName()
	{
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId);
		return entityTemplate.GetComponent<ResourceComponent>().GetRefillResource();
	}

	public bool CanPurchase()
	{
		// The comparison is inclusive: 50 premium against a cost of 50 can be bought.
		return GameState.Player.GetResourceValue("e_resource_premium") >= refillCost;
	}

	override protected bool IsConfirmRequired()
	{
		// The check is strictly greater, so a cost equal to ShopConfirmAmount skips the confirm
		// popup.
		return refillCost > MasterTuningComponent.Instance.ShopConfirmAmount;
	}
}
