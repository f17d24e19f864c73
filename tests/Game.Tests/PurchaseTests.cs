/*
 * Builds an Android in-app purchase template for a gem pack, initialises an AndroidIAPManager and
 * starts a purchase of that pack, stepping frames until each callback fires. The result comes back
 * cancelled and not successful, and the player's premium currency stays at its starting 50.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PurchaseTests : GameTest
{
	[Fact]
	public void APurchaseStartedOnGooglePlayEndsCancelledAndGrantsNothing()
	{
		Player player = TestGame.LoadPlayer(TestGame.InitUserAnswer());
		ServiceLocator.Stats = new StatsManager();
		GameObject pack = new GameObject("e_iap_premium_small");
		ServiceLocator.EntityTemplates.initializeEntityTemplate(pack, "e_iap_premium_small", new Dictionary<string, object>
		{
			{ "components", new Dictionary<string, object> { { "InAppPurchase", new Dictionary<string, object> { { "SkuName", "premium_small" }, { "Platform", "Android" }, { "PremiumCurrencyAmount", 100 }, { "DefaultMSRP", 4.99 } } } } }
		});
		AndroidIAPManager iap = new AndroidIAPManager();
		bool ready = false;
		iap.Init(() => ready = true);
		// BeginPurchase is only called once Init's callback has run.
		Assert.True(TestGame.RunFramesUntil(() => ready, 30));

		IAPResult result = null;
		iap.BeginPurchase(pack.GetComponent<InAppPurchaseComponent>(), "shop", "premium", r => result = r, null, null);
		Assert.True(TestGame.RunFramesUntil(() => result != null, 30));

		Assert.False(result.Successful);
		Assert.True(result.Cancelled);
		Assert.Equal(50, player.GetResourceValue("e_resource_premium"));
	}
}
