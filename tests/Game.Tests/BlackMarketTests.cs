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
		// The next refresh of the day costs the next of the tuning's refresh costs.
		Assert.Contains(Market + "RefreshButton/Cost: 20", host.Show());
		host.Quit();
	}
}
