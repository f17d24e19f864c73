/*
 * Drives the shop's Gems shelf through a started game host: OpenGems opens the shop from the HUD
 * and checks the packs' names and prices, then each test taps the small pack's buy button.
 * Purchases end cancelled unless GoogleIAB.TestPurchasesSucceed is set. So the first test sees the
 * HUD stay at 50 gems, while the second sets the flag, waits for the shelf to show 150, then
 * resets the flag.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

/// <summary>Gem packs bought for money on the shop's Gems shelf: cancelled while billing is unpaid, granted once the server confirms a test's purchase.</summary>
public class InAppPurchaseTests
{
	const string Hud = "UI Roots/UI Root (HUD)/HUD(Clone)/";
	const string Pack = "UI Roots/UI Root (HUD)/ShopPopup(Clone)/Gems/Grid/Shop_e_iap_gems_small/";

	static GameHost OpenGems()
	{
		GameHost host = TestGame.StartInTown("shop.json");
		Assert.True(host.Tap(Hud + "PremiumButton"));
		host.RunSeconds(1f);
		string shown = host.Show();
		Assert.Contains(Pack + "ItemName: Pouch of Gems", shown);
		Assert.Contains(Pack + "BuyButton/Price: $0.99", shown);
		Assert.Contains("Shop_e_iap_gems_large/BuyButton/Price: $4.99", shown);
		return host;
	}

	[Fact]
	public void AGemPackBoughtWhileBillingIsUnpaidIsCancelledAndGrantsNothing()
	{
		GameHost host = OpenGems();
		Assert.True(host.Tap(Pack + "BuyButton"));
		host.RunSeconds(2f);
		string shown = host.Show();
		Assert.Contains("(ShopPopup)", shown);
		Assert.Contains(Hud + "PremiumLabel: 50", shown);
		host.Quit();
	}

	[Fact]
	public void AGemPackPurchaseThatGoesThroughIsConfirmedByTheServerAndGrantsItsGems()
	{
		GameHost host = OpenGems();
		// The flag is static and shared by every test, so the finally below puts it back even when
		// an assertion throws.
		GoogleIAB.TestPurchasesSucceed = true;
		try
		{
			Assert.True(host.Tap(Pack + "BuyButton"));
			// 150 on the shelf is the starting 50 gems plus the pack's 100.
			Assert.True(host.RunUntil(() => host.Show().Contains("ShopPopup(Clone)/Gems: 150"), 5f), host.Show());
		}
		finally
		{
			GoogleIAB.TestPurchasesSucceed = false;
		}
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/ShopPopup(Clone)/CloseButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains(Hud + "PremiumLabel: 150"), 5f), host.Show());
		host.Quit();
	}
}
