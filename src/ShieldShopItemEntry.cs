/*
 * Sells a shield through the cooldown shop entry. On confirmation it reads the shield quantity
 * from the template's GrantShield trigger. It records stats for each resource the "Purchase"
 * requirements consume, asks ShopManager to grant the shield, and closes the shop. A deferred
 * cleanup shows a flyup, resumes and resyncs the HUD, and pulses the shield widget with a sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShieldShopItemEntry : SimpleCooldownShopItemEntry
{
	public override void OnStartPurchase(bool skipConfirm = false) {
		// When the buy button is disabled, the player gets a "not available" error instead of the
		// base purchase flow.
		if (BuyButton.isEnabled) {
			base.OnStartPurchase();
		}
		else {
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("shop_shield_not_available"), FlyupTextBehavior.ERROR, "FlyupText");
		}
	}

	public override void OnPurchaseConfirmed() {
		// Pause the HUD updates until we return to town so we dont stomp on the updated values from the purchase
		ServiceLocator.UIManager.TownHUD.Pause();

		ServiceLocator.Stats.Count("ui", "shop_start", entityId);

		// The quantity comes from the first GrantShield trigger found by GetShieldGrant.
		double quantity = GetShieldGrant().ActionQuantity;
		Dictionary<string, object> ctx = new Dictionary<string, object>();
		// The consume amounts are requested with an empty context, and a null result skips stat
		// reporting.
		Dictionary<string, int> amounts = sc.ShopRequirements.GetConsumeAmounts("Purchase", ctx);
		if (amounts != null) {
			foreach (KeyValuePair<string, int> kvp in amounts)
			{
				// One Purchase stat is logged for each consumed resource, with the amount
				// consumed.
				ServiceLocator.Stats.Purchase(entityId, kvp.Key, kvp.Value);
			}
		}
		
		ServiceLocator.ShopManager.PurchaseShield(entityId, quantity);

		((ShopPopup)shop).OnCleanup = delegate()
		{
			TimeoutHandler action = delegate()
			{
				ServiceLocator.UIManager.ShowFlyupText(
					JB.LocWithParams("shop_shield_after_purchase", Hash.Create("item", JB.Loc(entityId+"_title"))),
					FlyupTextBehavior.DEFAULT,
					"FlyupText");
				ServiceLocator.UIManager.TownHUD.Resume();
				ServiceLocator.UIManager.TownHUD.SyncHUD(false);
				
				// do a cool little visual flourish to draw attention to the fact that the shied has been updated
				TweenUtil.Pulse(ServiceLocator.UIManager.TownHUD.ShieldRootGO, 1.2f, 0.25f);
				ServiceLocator.SoundManager.PlayClip("UI_xp_bar_fill_01");
			};
			// The action runs through SetTimeout(0.15f) when the shop cleans up.
			ServiceLocator.CoroutineEngine.SetTimeout(0.15f, action);
		};
		
		((ShopPopup)shop).Close();
	}
	
	/// <summary>
	/// Scans the template's "OnSuccess" triggers in order and returns the first one whose
	/// ActionType is "GrantShield", or null if there is none.
	/// </summary>
	public TriggerData GetShieldGrant() {
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityId);
		TriggerData[] shieldTriggers = entityTemplate.GetComponent<TriggerComponent>().GetTriggersByKey("OnSuccess");

		foreach (TriggerData trigger in shieldTriggers)	{
			if (trigger.ActionType == "GrantShield") {
				return trigger;
			}
		}
		return null;
	
	}
}
