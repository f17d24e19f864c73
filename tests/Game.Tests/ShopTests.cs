/*
 * UI tests of the HUD shop, run on the town in shop.json. OpenShop starts the town, opens the shop
 * and waits one second. It asserts the gold chest's 500 price so every test starts with the shelf
 * drawn. Each test then taps buy buttons, waits for the results popup's OK label and reads labels
 * from host.Show(). Verify sends a single ShopService call for an account through Services.Batch
 * and returns that call's Data object.
 */
using System.IO;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

/// <summary>The shop from the HUD: chests bought with gold or gems, their results, too few gems.</summary>
public class ShopTests
{
	const string Hud = "UI Roots/UI Root (HUD)/HUD(Clone)/";
	const string Shop = "UI Roots/UI Root (HUD)/ShopPopup(Clone)/";
	const string Results = "UI Roots/UI Root (HUD)/ShopResultsPopup(Clone)/";

	static GameHost OpenShop()
	{
		GameHost host = TestGame.StartInTown("shop.json");
		Assert.True(host.Tap(Hud + "ShopButton"));
		host.RunSeconds(1f);
		// Later taps address the treasure grid by entity name, so this check fails early if the
		// shelf has not loaded.
		Assert.Contains(Shop + "Treasure/Grid/Shop_e_shop_chest_gold/BuyButton/Price: 500", host.Show());
		return host;
	}

	[Fact]
	public void AChestBoughtWithGoldShowsWhatItGrantedAndTakesItsPrice()
	{
		GameHost host = OpenShop();

		Assert.True(host.Tap(Shop + "Treasure/Grid/Shop_e_shop_chest_gold/BuyButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains(Results + "CloseButton/Label: OK"), 10f), host.Show());
		string shown = host.Show();
		Assert.Contains("(ShopResultsPopup)", shown);
		Assert.Contains(Results + "Items/Slot0/Label: Food", shown);
		Assert.Contains(Results + "Items/Slot0/Quantity: 1,000", shown);
		Assert.Contains(Results + "Items/Slot1/Label: Stone", shown);
		Assert.Contains(Results + "Items/Slot1/Quantity: 200", shown);
		// The 500-gold price was taken, leaving 500 coins on the HUD.
		Assert.Contains(Hud + "CoinLabel: 500", shown);

		Assert.True(host.Tap(Results + "CloseButton"));
		host.RunSeconds(0.5f);
		Assert.DoesNotContain("(ShopResultsPopup)", host.Show());

		// The loot was sent to the mailbox: claimed there, it reaches the HUD in the same game.
		Assert.True(host.Tap(Shop + "CloseButton"));
		host.RunSeconds(0.5f);
		// The granted food and stone went to the mailbox instead of the wallet, and the inbox
		// count reads 2.
		Assert.Contains(Hud + "Submenu/InboxLabel: 2", host.Show());
		Assert.True(host.Tap(Hud + "Submenu/InboxRoot"));
		host.RunSeconds(1f);
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/MailboxPopup(Clone)/ScrollRoot/Grid/002/OneButtonLayoutGO/ClaimButton"));
		// Claiming mail entry 002 adds the 1,000 food, so the HUD shows 1,500 against 5000.
		Assert.True(host.RunUntil(() => host.Show().Contains(Hud + "FoodLabel: 1,500/5000"), 5f), host.Show());
		host.Quit();
	}

	[Fact]
	public void TooFewGemsForAChestEndInTheOutOfPremiumPopupWhoseButtonOpensTheGemsShelf()
	{
		GameHost host = OpenShop();
		Assert.True(host.Tap(Shop + "Treasure/Grid/Shop_e_shop_chest_gem/BuyButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains(Results + "CloseButton/Label: OK"), 10f), host.Show());
		Assert.True(host.Tap(Results + "CloseButton"));
		host.RunSeconds(0.5f);
		// The first gem chest could be afforded, and 10 gems remain, which is too few for a second
		// one.
		Assert.Contains(Hud + "PremiumLabel: 10", host.Show());

		Assert.True(host.Tap(Shop + "Treasure/Grid/Shop_e_shop_chest_gem/BuyButton"));
		host.RunSeconds(0.5f);
		string shown = host.Show();
		Assert.Contains("(OutOfPremiumPopup)", shown);
		Assert.Contains("OutOfPremiumPopup(Clone)/TitleLabel: Not enough gems", shown);
		Assert.DoesNotContain("(ShopResultsPopup)", shown);
		// The refused purchase opens no results popup and leaves the 10 gems untouched.
		Assert.Contains(Hud + "PremiumLabel: 10", shown);

		// Button1 of the out-of-gems popup closes it and leaves the shop popup showing.
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/OutOfPremiumPopup(Clone)/Button1"));
		host.RunSeconds(1f);
		Assert.DoesNotContain("(OutOfPremiumPopup)", host.Show());
		Assert.Contains("(ShopPopup)", host.Show());
		host.Quit();
	}

	[Fact]
	public void WithTheDaysFreeChestsOpenedTheFreeChestOpensNothing()
	{
		GameHost host = OpenShop();
		const string Free = Shop + "Treasure/Grid/Shop_e_shop_collection_01/";
		// The fixture has already used both of today's free chests, so 0 of 2 are left.
		Assert.Contains(Free + "FreeTimer: Free now: 0 of 2 left today", host.Show());

		Assert.True(host.Tap(Free + "FreeButton"));
		host.RunSeconds(4f);
		string shown = host.Show();
		Assert.DoesNotContain("(ShopResultsPopup)", shown);
		// Four seconds after the tap there is still no results popup, and the shop's food count
		// stays at 500.
		Assert.Contains(Shop + "Food: 500", shown);
		host.Quit();
	}

	/// <summary>The server's answer to a ShopService call for the player stored in a new data folder.</summary>
	static JsonObject Verify(Services services, JsonObject account, string entityId, string method = "VerifyPurchase")
	{
		// The request wraps a batch holding one call, with SequenceNum 0 and everythingToInbox
		// set. The user id and auth hash are deep-cloned, because a System.Text.Json node that
		// already has a parent cannot be added to a second one.
		JsonObject top = new JsonObject
		{
			["Userid"] = account["platformUserId"].DeepClone(),
			["AuthHash"] = account["authHash"].DeepClone(),
			["Batch"] = new JsonObject { ["Calls"] = new JsonArray { new JsonObject { ["SequenceNum"] = 0, ["ServiceInvoked"] = "ShopService", ["MethodInvoked"] = method, ["Args"] = new JsonObject { ["entityId"] = entityId, ["everythingToInbox"] = true } } } }
		};
		// Returns the Data of the first entry in CallResponses. The "as" cast yields null when
		// that Data is not a JSON object.
		return services.Batch(top, false)["CallResponses"][0]["Data"] as JsonObject;
	}
}
