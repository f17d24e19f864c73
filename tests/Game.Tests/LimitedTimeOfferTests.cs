/*
 * OpenOffer starts the shop town, checks the HUD's Starter Pack button and opens the offer's
 * details; both tests then tap its buy button. Without GoogleIAB.TestPurchasesSucceed the purchase
 * is cancelled, so the details stay open and gems stay at 50. With the flag set, gems reach 250
 * and the details close.
 */
using Xunit;

/// <summary>The limited-time offer on the HUD's offer button: its details, a purchase cancelled while billing is unpaid, one that goes through.</summary>
public class LimitedTimeOfferTests
{
	const string Hud = "UI Roots/UI Root (HUD)/HUD(Clone)/";
	const string Offer = "UI Roots/UI Root (HUD)/LTOPopup(Clone)/";

	static GameHost OpenOffer()
	{
		GameHost host = TestGame.StartInTown("shop.json");
		Assert.Contains(Hud + "LTONameLabel: Starter Pack", host.Show());
		Assert.True(host.Tap(Hud + "LTORootGO"));
		host.RunSeconds(0.5f);
		string shown = host.Show();
		Assert.Contains("(LTODetailsPopup)", shown);
		Assert.Contains(Offer + "BuyButton/Price: $9.99", shown);
		Assert.Contains(Offer + "Items/Grid/LTOPopupItem(Clone)/Description: x200 Gems", shown);
		Assert.Contains(Offer + "TimeLeftLabel: 3d left", shown);
		return host;
	}

	[Fact]
	public void TheHudsOfferShowsItsContentsAndItsPurchaseIsCancelledWhileBillingIsUnpaid()
	{
		GameHost host = OpenOffer();
		Assert.True(host.Tap(Offer + "BuyButton"));
		host.RunSeconds(2f);
		string shown = host.Show();
		Assert.Contains("(LTODetailsPopup)", shown);
		Assert.Contains(Hud + "PremiumLabel: 50", shown);
		host.Quit();
	}

	[Fact]
	public void AnOfferPurchaseThatGoesThroughGrantsItsGemsAndClosesTheOffer()
	{
		GameHost host = OpenOffer();
		// The static flag is reset in finally so a failed assertion cannot leave purchases
		// succeeding for later tests.
		GoogleIAB.TestPurchasesSucceed = true;
		try
		{
			Assert.True(host.Tap(Offer + "BuyButton"));
			// 250 is the starting 50 gems plus the offer's x200.
			Assert.True(host.RunUntil(() => host.Show().Contains(Hud + "PremiumLabel: 250"), 5f), host.Show());
		}
		finally
		{
			GoogleIAB.TestPurchasesSucceed = false;
		}
		Assert.DoesNotContain("(LTODetailsPopup)", host.Show());
		host.Quit();
	}
}
