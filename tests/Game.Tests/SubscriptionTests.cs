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

	static JsonObject Call(Services services, JsonObject account, string service, string method, JsonObject args)
	{
		JsonObject top = new JsonObject
		{
			["Userid"] = account["platformUserId"].DeepClone(),
			["AuthHash"] = account["authHash"].DeepClone(),
			["Batch"] = new JsonObject { ["Calls"] = new JsonArray { new JsonObject { ["SequenceNum"] = 0, ["ServiceInvoked"] = service, ["MethodInvoked"] = method, ["Args"] = args } } }
		};
		return services.Batch(top, false)["CallResponses"][0]["Data"] as JsonObject;
	}

	[Fact]
	public void TheServerStartsABoughtSubscriptionAndClaimsEachDayThatHasPassed()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + System.Guid.NewGuid().ToString("N"));
		Store store = new Store(dir, Path.Combine(System.AppContext.BaseDirectory, "Data", "shop.json"));
		Services services = new Services(store, new Settings { DataDir = dir });
		JsonObject account = services.CreateAccount(new System.Collections.Specialized.NameValueCollection { { "deviceId", "sub-device" }, { "platformId", "android" } }, null);
		JsonObject player = store.PlayerState((string)account["platformUserId"])["player"] as JsonObject;

		JsonObject receipt = new JsonObject { ["receiptData"] = new JsonObject { ["productId"] = "subscription_gems" }.ToJsonString(), ["receiptSignature"] = "sig-sub", ["failOnDupe"] = true };
		Assert.True((bool)Call(services, account, "IapService", "VerifyAndroidPurchase", receipt)["success"]);
		JsonObject sub = (JsonObject)player["Subscriptions"][0];
		Assert.Equal("e_subscription_daily_gems", (string)sub["EntityTemplateId"]);
		Assert.Equal(70, (int)Templates.Number(player["Wallet"]["e_resource_premium"]));

		// Two and a half days on: two more claims.
		sub["StartTime"] = Templates.Number(sub["StartTime"]) - 216000;
		sub["LastClaimTime"] = Templates.Number(sub["LastClaimTime"]) - 216000;
		Call(services, account, "UserService", "CheckSubscriptions", new JsonObject());
		Assert.Equal(110, (int)Templates.Number(player["Wallet"]["e_resource_premium"]));
		Assert.Equal(3, (int)Templates.Number(sub["NumClaims"]));

		// Past its 30 days it is dropped.
		sub["StartTime"] = Templates.Number(sub["StartTime"]) - 2592000;
		Call(services, account, "UserService", "CheckSubscriptions", new JsonObject());
		Assert.Empty((JsonArray)player["Subscriptions"]);
	}
}
