using System.IO;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

/// <summary>The gem subscription on the shop's Gems shelf: bought only through the store, then running and not bought again.</summary>
public class SubscriptionTests
{
	const string Hud = "UI Roots/UI Root (HUD)/HUD(Clone)/";
	const string Entry = "UI Roots/UI Root (HUD)/ShopPopup(Clone)/Gems/Grid/Shop_e_iap_subscription_gems/";

	[Fact]
	public void ASubscriptionIsNotBoughtWhileBillingIsUnpaidAndOnceBoughtRunsAndIsNotBoughtAgain()
	{
		GameHost host = TestGame.StartInTown("shop.json");
		Assert.True(host.Tap(Hud + "PremiumButton"));
		host.RunSeconds(1f);
		Assert.Contains(Entry + "BuyButton/Price: $19.99", host.Show());

		Assert.True(host.Tap(Entry + "BuyButton"));
		host.RunSeconds(1f);
		Assert.DoesNotContain(Entry + "RemainingTimer: ", host.Show());

		GoogleIAB.TestPurchasesSucceed = true;
		try
		{
			Assert.True(host.Tap(Entry + "BuyButton"));
			Assert.True(host.RunUntil(() => host.Show().Contains(Entry + "RemainingTimer: 29 days left"), 5f), host.Show());
		}
		finally
		{
			GoogleIAB.TestPurchasesSucceed = false;
		}
		Assert.Contains(Entry + "NextTimer: Next gems in ", host.Show());
		Assert.Contains("FlyupText(Clone)/Text: 20 Gems was sent to your mailbox.", host.Show());

		// While it runs its buy button is locked: a tap starts no purchase.
		GoogleIAB.TestPurchasesSucceed = true;
		try
		{
			Assert.True(host.Tap(Entry + "BuyButton"));
			host.RunSeconds(1f);
		}
		finally
		{
			GoogleIAB.TestPurchasesSucceed = false;
		}
		Assert.Contains(Entry + "RemainingTimer: 29 days left", host.Show());
		host.Quit();
	}
}
