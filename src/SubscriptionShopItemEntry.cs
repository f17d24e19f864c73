/*
 * Shop tile for an in-app purchase that grants a subscription. Init finds the GrantSubscription
 * action and any matching subscription the player already holds. While that subscription runs,
 * Update keeps the tile locked, shows the intervals left and the time to the next one, and queues
 * a server check each time an interval passes. A successful purchase adds a new subscription
 * record and shows flyups for its OnClaim resource grants before the base result handling. An
 * expired subscription is removed from the player's list, and the tile unlocks on the next frame.
 */
using UnityEngine;

public class SubscriptionShopItemEntry : IapShopItemEntry
{
	public UILabel RemainingTimer;
	public UILabel NextTimer;
	
	/// <summary>
	/// Template id of the granted subscription, taken from the first GrantSubscription action.
	/// </summary>
	protected string subscriptionEntityTemplateId;
	protected Subscription activeSubscription;
	
	public override void Init(string entityId, IShopPopup caller)
	{
		base.Init(entityId, caller);
		
		RemainingTimer.text = string.Empty;
		NextTimer.text = string.Empty;
		
		GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
		if (entityTemplate != null && entityTemplate.HasComponent<InAppPurchaseComponent>())
		{
			InitSubscription(entityTemplate.GetComponent<InAppPurchaseComponent>());
		}
	}
	
	/// <summary>
	/// Only the first GrantSubscription action counts. If the player holds a subscription with that
	/// template id, that record becomes active and the tile is locked.
	/// </summary>
	public void InitSubscription(InAppPurchaseComponent iap)
	{
		foreach (TriggerData data in iap.Contents)
		{
			if (data.ActionType == "GrantSubscription")
			{
				subscriptionEntityTemplateId = data.ActionKey;
				GameObject subscriptionTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.ActionKey);
				SubscriptionComponent sc = subscriptionTemplate.GetComponent<SubscriptionComponent>();
				foreach(Subscription sub in GameState.Player.Subscriptions)
				{
					if (sub.EntityTemplateId == data.ActionKey)
					{
						activeSubscription = sub;
						LockItemsAndChildren(gameObject);
						return;
					}
				}
				return;
			}
		}
	}

	void Update()
	{
		if (activeSubscription != null)
		{
			GameObject subscriptionTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(subscriptionEntityTemplateId);
			SubscriptionComponent sc = subscriptionTemplate.GetComponent<SubscriptionComponent>();
		
			// Game time is divided by 1000 to match the seconds that StartTime is stored in when a
			// purchase sets it from game time.
			double currentTime =  ServiceLocator.time.gameTime / 1000;
			
			// Check if subscription is expired
			double endOfSubscription = activeSubscription.StartTime + sc.Duration;
			if (currentTime > endOfSubscription)
			{
				GameState.Player.Subscriptions.Remove(activeSubscription);
				activeSubscription = null;
				return;
			}
		
			LockItemsAndChildren(gameObject);
			
			// Once an interval has passed since the last claim, the claim time moves to now and a
			// CheckSubscriptionsTransaction is queued. The interval end is recomputed, so the
			// countdown below uses the new claim time.
			double endOfInterval = activeSubscription.LastClaimTime + sc.Interval;
			
			// Check if we're clear to check with server
			if (currentTime > endOfInterval)
			{
				activeSubscription.LastClaimTime = currentTime;
				endOfInterval = activeSubscription.LastClaimTime + sc.Interval;
				CheckSubscriptionsTransaction checkSub = new CheckSubscriptionsTransaction();
				checkSub.queue();
			}
			
			// While the next interval ends before the subscription does, shows the whole intervals
			// left: 3.5 intervals truncate to 3 and use the plural text, while 1 or 0 use the
			// singular text. When the next interval reaches past the end, the subscription is
			// dropped like an expired one.
			if (endOfInterval < endOfSubscription)
			{
				int numRemaining = (int)((endOfSubscription - currentTime) / sc.Interval);
				if (numRemaining > 1)
				{
					RemainingTimer.text = JB.LocWithParams("shop_item_subscription_remaining_plural",
							Hash.Create("days", "" + numRemaining));
				}
				else
				{
					RemainingTimer.text = JB.Loc("shop_item_subscription_remaining_singular");
				}
				
				double timeRemaining = endOfInterval - currentTime;
				NextTimer.text = JB.LocWithParams("shop_item_subscription_next",
					Hash.Create("time", Util.FormatTime(timeRemaining)));
			}
			else
			{
				GameState.Player.Subscriptions.Remove(activeSubscription);
				activeSubscription = null;
				return;
			}
		}
		else
		{
			UnLockItemsAndChildren(gameObject);
			RemainingTimer.text = string.Empty;
			NextTimer.text = string.Empty;
		}
	}

	public override void OnStartPurchase(bool skipConfirm = false)
	{
		// A disabled buy button only shows the not-available flyup. In the dev environment or the
		// editor, the tile queues a StartSubscriptionTransaction and passes a locally built
		// successful IAPResult to OnPurchaseResults instead of calling the base purchase.
		if (BuyButton.isEnabled)
		{
			if (GameEnvironment.ENVIRONMENT == "dev" || GameConstants.isEditor)
			{
				StartSubscriptionTransaction sub = 
					new StartSubscriptionTransaction(subscriptionEntityTemplateId);
				sub.queue();
				IAPResult botchedResults = new IAPResult();
				botchedResults.Successful = true; // this is the important part
				OnPurchaseResults(botchedResults);
			}
			else
			{
				base.OnStartPurchase(skipConfirm);
			}
		}
		else
		{
			ServiceLocator.UIManager.ShowFlyupText(JB.Loc("shop_subscription_not_available"), FlyupTextBehavior.ERROR);
		}
	}
	
	public override void OnPurchaseResults(IPurchaseResult result)
	{
		// On success, each GrantSubscription action builds a subscription that starts now or at
		// the daily bonus start of day, with that start as its first claim time. It is added to
		// the player only if its first interval ends before the subscription does, the same test
		// Update applies. Base handling runs for both outcomes.
		var entTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.entityTemplateId);
		InAppPurchaseComponent iap = entTemplate.GetComponent<InAppPurchaseComponent>();
		if (result.Successful)
		{
			// Set immediate benefit
			foreach (TriggerData data in iap.Contents)
			{
				if (data.ActionType == "GrantSubscription")
				{
							GameObject subscriptionTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.ActionKey);
							SubscriptionComponent sc = subscriptionTemplate.GetComponent<SubscriptionComponent>();
							
							if( sc != null)
							{
								Subscription sub = new Subscription();
								if (sc.SyncToStartOfDay)
								{
									sub.StartTime = ServiceLocator.DailyBonusManager.StartOfDay;
								}
								else
								{
									sub.StartTime = ServiceLocator.time.gameTime / 1000;
								}
								sub.LastClaimTime = sub.StartTime;
								sub.NumClaims = 1;
								sub.EntityTemplateId = data.ActionKey;
								
								double endOfSubscription = sub.StartTime + sc.Duration;
								double endOfInterval = sub.LastClaimTime + sc.Interval;
								
								if (endOfInterval < endOfSubscription)
								{
									GameState.Player.Subscriptions.Add(sub);
								}
							}
						
						// Show Flyup for OnClaim message for UI Feedback
						TriggerComponent tc = subscriptionTemplate.GetComponent<TriggerComponent>();
						if (tc != null)
						{
							TriggerData[] claimTriggers =  tc.GetTriggersByKey("OnClaim");
							if (claimTriggers != null)
							{
								foreach (TriggerData td in claimTriggers)
								{
									if (td.ActionType == "SendResource")
									{
										string text = JB.LocWithParams("inbox_defer", Hash.Create("item",td.ActionKey.FormatResourceAmount((int)td.ActionQuantity)));
										
										ServiceLocator.UIManager.ShowFlyupText(text, FlyupTextBehavior.DEFAULT);
									}
								}
							}
						}
				}
			}
		}
		base.OnPurchaseResults(result);
	}
}
