/// <summary>
/// Runs the purchase flow for builder items. When the "Purchase" check passes, a confirm popup
/// appears unless skipConfirm is set or no confirmation is required; when it fails, the
/// out-of-resource popup opens. OnPurchaseConfirmed pauses the HUD, records a stat and asks
/// ShopManager to buy the item. It also gives the shop, which must be a ShopPopup, a cleanup step
/// that resumes the HUD 0.15 seconds later and announces the new construction. The shop then
/// closes, and OnPurchaseResults does nothing.
/// </summary>
public class BuilderShopItemEntry : SimpleShopItemEntry
{
	public override void OnStartPurchase(bool skipConfirm = false)
	{
		result = null;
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

	public override void OnPurchaseConfirmed()
	{
		ServiceLocator.UIManager.TownHUD.Pause();
		ServiceLocator.Stats.Count("ui", "shop_start", entityId);
		ServiceLocator.ShopManager.PurchaseItem(entityId, OnPurchaseResults);
		((ShopPopup)shop).OnCleanup = delegate
		{
			ServiceLocator.CoroutineEngine.SetTimeout(0.15f, delegate
			{
				ServiceLocator.UIManager.TownHUD.Resume();
				ServiceLocator.UIManager.TownHUD.SyncHUD(immediate: false);
				ServiceLocator.UIManager.ShowFlyupText(JB.LocWithParams("shop_builder_after_purchase", Hash.Create("item", JB.Loc(entityId + "_title"))), FlyupTextBehavior.DEFAULT);
				TweenUtil.Pulse(ServiceLocator.UIManager.TownHUD.BuilderRoot);
				ServiceLocator.SoundManager.PlayClip("GM_UI_Building_Construction_Started_01");
			});
		};
		((ShopPopup)shop).Close();
	}

	public override void PlayOpenAnimation()
	{
	}

	public override void OnPurchaseResults(IPurchaseResult result)
	{
	}
}
