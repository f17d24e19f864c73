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
		GoogleIAB.TestPurchasesSucceed = true;
		try
		{
			Assert.True(host.Tap(Pack + "BuyButton"));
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

	static JsonObject Confirm(Services services, JsonObject account, string productId, string signature)
	{
		JsonObject args = new JsonObject
		{
			["receiptData"] = new JsonObject { ["orderId"] = "order-1", ["productId"] = productId }.ToJsonString(),
			["receiptSignature"] = signature,
			["localCurrency"] = "USD",
			["cost"] = 0.99,
			["failOnDupe"] = true
		};
		JsonObject top = new JsonObject
		{
			["Userid"] = account["platformUserId"].DeepClone(),
			["AuthHash"] = account["authHash"].DeepClone(),
			["Batch"] = new JsonObject { ["Calls"] = new JsonArray { new JsonObject { ["SequenceNum"] = 0, ["ServiceInvoked"] = "IapService", ["MethodInvoked"] = "VerifyAndroidPurchase", ["Args"] = args } } }
		};
		return services.Batch(top, false)["CallResponses"][0]["Data"] as JsonObject;
	}

	[Fact]
	public void TheServerGrantsAReceiptOnceAndRefusesAnUnknownProduct()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + System.Guid.NewGuid().ToString("N"));
		Store store = new Store(dir, Path.Combine(System.AppContext.BaseDirectory, "Data", "shop.json"));
		Services services = new Services(store, new Settings { DataDir = dir });
		JsonObject account = services.CreateAccount(new System.Collections.Specialized.NameValueCollection { { "deviceId", "iap-device" }, { "platformId", "android" } }, null);

		Assert.True((bool)Confirm(services, account, "gems_large", "sig-1")["success"]);
		JsonObject again = Confirm(services, account, "gems_large", "sig-1");
		Assert.Null(again["success"]);
		Assert.Null(again["errorCode"]);
		Assert.Equal(1, (int)Confirm(services, account, "no_such_pack", "sig-2")["errorCode"]);

		JsonObject player = store.PlayerState((string)account["platformUserId"])["player"] as JsonObject;
		Assert.Equal(600, (int)Templates.Number(player["Wallet"]["e_resource_premium"]));
		Assert.Equal("gems_large", (string)player["PurchaseHistory"][0]["Sku"]);
	}
}
