using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>The trading post's black market: the day's offers from the server, bought once, refreshed for gems.</summary>
public class BlackMarketTests
{
	const string Market = "UI Roots/UI Root (HUD)/BlackMarketPopup(Clone)/";
	const string Card = Market + "Items/Grid/BlackMarketItem(Clone)/";

	[Fact]
	public void TheTradingPostsOffersAreBoughtOnceAndRefreshedForGems()
	{
		GameHost host = TestGame.StartInTown("blackmarket.json");
		Match post = Regex.Match(host.Show(), @"fixture fixture_blackmarket \(e_building_blackmarket_00\) at (\d+) (\d+)");
		Assert.True(post.Success, host.Show());
		host.Touch(new Vector2(float.Parse(post.Groups[1].Value), float.Parse(post.Groups[2].Value)));
		host.RunSeconds(0.5f);
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/ContextMenuRoot(Clone)/ContextBlackMarket"));
		Assert.True(host.RunUntil(() => host.Show().Contains("(BlackMarketPopup)"), 5f), host.Show());
		host.RunSeconds(0.5f);
		string shown = host.Show();
		Assert.Contains(Market + "TitleLabel: Trading Post", shown);
		Assert.Equal(4, Regex.Matches(shown, Regex.Escape(Card + "BuyButton/Label: Buy")).Count);
		Assert.Contains(Market + "RefreshButton/Cost: 10", shown);

		Assert.True(host.Tap(Card + "BuyButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains(Card + "Sold/Label: Sold"), 5f), host.Show());
		Assert.True(host.Tap(Card + "BuyButton"));
		host.RunSeconds(0.2f);
		Assert.Contains("FlyupText(Clone)/Text: You already bought this offer", host.Show());

		string gems = Regex.Match(host.Show(), Regex.Escape(Market) + @"Resources/Gems: (\d+)").Groups[1].Value;
		Assert.True(host.Tap(Market + "RefreshButton"));
		// The new offers come once the server answers and the waiting screen closes.
		Assert.True(host.RunUntil(() => Regex.Matches(host.Show(), Regex.Escape(Card + "BuyButton/Label: Buy")).Count == 4 && !host.Show().Contains("Sold/Label"), 10f), host.Show());
		Assert.Contains(Market + "Resources/Gems: " + (int.Parse(gems) - 10), host.Show());
		host.Quit();
	}

	static JsonObject Call(Services services, JsonObject account, string method, JsonObject args = null)
	{
		JsonObject top = new JsonObject
		{
			["Userid"] = account["platformUserId"].DeepClone(),
			["AuthHash"] = account["authHash"].DeepClone(),
			["Batch"] = new JsonObject { ["Calls"] = new JsonArray { new JsonObject { ["SequenceNum"] = 0, ["ServiceInvoked"] = "BlackMarketService", ["MethodInvoked"] = method, ["Args"] = args ?? new JsonObject() } } }
		};
		return services.Batch(top, false)["CallResponses"][0]["Data"] as JsonObject;
	}

	[Fact]
	public void TheServerKeepsTheDaysOffersSellsEachOnceAndDrawsNewOnesForTheRefreshCost()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + System.Guid.NewGuid().ToString("N"));
		Store store = new Store(dir, Path.Combine(System.AppContext.BaseDirectory, "Data", "blackmarket.json"));
		Services services = new Services(store, new Settings { DataDir = dir });
		JsonObject account = services.CreateAccount(new System.Collections.Specialized.NameValueCollection { { "deviceId", "market-device" }, { "platformId", "android" } }, null);
		JsonObject player = store.PlayerState((string)account["platformUserId"])["player"] as JsonObject;

		JsonArray offers = (JsonArray)Call(services, account, "GetOffers")["offersResult"];
		Assert.Equal(4, offers.Count);
		Assert.Equal(offers.ToJsonString(), Call(services, account, "GetOffers")["offersResult"].ToJsonString());

		string key = (string)offers[0]["Key"];
		string costName = (string)offers[0]["Params"]["OfferCost"]["CounterName"];
		double before = Templates.Number(player["Wallet"][key]) - (key == costName ? Templates.Number(offers[0]["Params"]["OfferCost"]["Value"]) : 0);
		Assert.True((bool)Call(services, account, "BuyBlackMarketItem", new JsonObject { ["itemIndex"] = 0 })["success"]);
		Assert.Equal(before + Templates.Number(offers[0]["Quantity"]), Templates.Number(player["Wallet"][key]));
		Assert.Equal(1, (int)Call(services, account, "BuyBlackMarketItem", new JsonObject { ["itemIndex"] = 0 })["errorCode"]);
		Assert.Equal(0, (int)player["BlackMarketHistory"]["Days"][0]["OfferSets"][0]["Purchases"][0]["SlotNumber"]);

		double gems = Templates.Number(player["Wallet"]["e_resource_premium"]);
		JsonObject refreshed = Call(services, account, "RefreshOffers");
		Assert.Equal(1, (int)refreshed["refreshCount"]);
		Assert.Equal(4, ((JsonArray)refreshed["refreshResult"]).Count);
		Assert.Equal(gems - 10, Templates.Number(player["Wallet"]["e_resource_premium"]));
		Assert.Equal(1, (int)player["BlackMarketOffers"]["RefreshCount"]);
		Assert.Equal(refreshed["refreshResult"].ToJsonString(), Call(services, account, "GetOffers")["offersResult"].ToJsonString());
	}
}
