/*
 * Runs the game against a local server that loads the seasons file, and checks the HUD's event
 * icon, the festival shrine's info and upgrade, the event leaderboard and prizes, and the trading
 * post's event market. StartWithSeasons gives each test its own temp folder, copies the seasons
 * file into the server's folder, starts the server with the named new-player file, and starts the
 * game in a separate client folder. Each test then drives the screen by touch and tap and checks
 * it through the text Show prints.
 */
using System.IO;
using System.Text.Json.Nodes;
using GameServer;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The seasons the server runs (livecontent.json in its data folder): an event on the HUD scored by play and ranked
/// by the server, the trading post's event market.
/// </summary>
public class EventTests
{
	const string H = "UI Roots/UI Root (HUD)/";
	const string Market = H + "BlackMarketEventPopup(Clone)/";
	const string Card = Market + "Items/Grid/BlackMarketEventItem(Clone)/";

	/// <summary>The game against a server running the seasons of livecontent.json, its new players from the file.</summary>
	static GameHost StartWithSeasons(string newPlayer)
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(dir, "server"));
		// The seasons file must be in the server folder before RunServer starts the server on it.
		File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Data", "livecontent.json"), Path.Combine(dir, "server", "livecontent.json"));
		return TestGame.StartGame(TestGame.RunServer(Path.Combine(dir, "server"), newPlayer), Path.Combine(dir, "client"));
	}

	[Fact]
	public void TheHudsEventIsScoredByHarvestingRankedByTheServerAndShowsItsPrizes()
	{
		GameHost host = StartWithSeasons("festival.json");
		const string Icon = H + "HUD(Clone)/EventsRoot/EventHUDIcon(Clone)/";
		// The time left is shown as whole days and hours.
		Assert.Matches(Regex.Escape(Icon) + @"TimeLabel: \d+d \d+h", host.Show());

		// The festival's shrine tells what it does.
		host.Touch(new Vector2(840, 341));
		host.RunSeconds(0.5f);
		Assert.True(host.Tap(H + "ContextMenuRoot(Clone)/ContextInfo"), host.Show());
		Assert.True(host.RunUntil(() => host.Show().Contains(H + "EventStateInfoPopup(Clone)/Description: The harvest festival's shrine: every farm's food counts toward the festival."), 5f), host.Show());
		// Passes only once the close button can no longer be tapped and the popup is gone from the
		// screen.
		Assert.True(host.RunUntil(() => !host.Tap(H + "EventStateInfoPopup(Clone)/CloseButton") && !host.Show().Contains("(EventStateInfoPopup)"), 5f), host.Show());
		host.Touch(new Vector2(675, 317));
		// After the second touch the HUD's food reads 1,000 of 5000.
		Assert.True(host.RunUntil(() => host.Show().Contains("FoodLabel: 1,000/5000"), 5f), host.Show());
		// The icon's path is tapped without its trailing slash.
		Assert.True(host.Tap(Icon.TrimEnd('/')));
		const string Popup = H + "EventsPopup(Clone)/";
		// Waits for the server-ranked row to fill in, then reads the title, name and rank from one
		// snapshot.
		Assert.True(host.RunUntil(() => host.Show().Contains(Popup + "Scroll/Grid/EventLeaderboardItem(Clone)/ResourceLabel: 500"), 5f), host.Show());
		string shown = host.Show();
		Assert.Contains(Popup + "TitleLabel: Harvest Festival", shown);
		Assert.Contains(Popup + "Scroll/Grid/EventLeaderboardItem(Clone)/PlayerName: Ada", shown);
		Assert.Contains(Popup + "Scroll/Grid/EventLeaderboardItem(Clone)/PlayerRank: 1", shown);

		// The prizes by rank, the player's own marked.
		Assert.True(host.Tap(Popup + "PrizesButton"));
		const string Prizes = H + "EventPrizesPopup(Clone)/Grid/";
		// Row 1 of the prize grid carries the You banner.
		Assert.True(host.RunUntil(() => host.Show().Contains(Prizes + "1/YouBanner/Label: You"), 5f), host.Show());
		Assert.Contains(Prizes + "1/Items/Item0/Label: Gems <50", host.Show());
		// Row 2 covers ranks 2 to 10 and, since the player holds rank 1, shows no banner.
		Assert.Contains(Prizes + "2/HeaderLabel: 2 - 10", host.Show());
		Assert.DoesNotContain(Prizes + "2/YouBanner", host.Show());
		host.Quit();
	}

	[Fact]
	public void TheFestivalShrinesUpgradeShowsTheNextLevelsBuffWhichItsInfoThenTells()
	{
		GameHost host = StartWithSeasons("festival.json");
		const string Blessed = "Description: The blessed harvest shrine: every farm's food counts toward the festival, and the shrine's blessing shines brighter.";
		// shown[1] is the screen with the upgrade popup and shown[2] the info popup after the
		// upgrade; both must show the next level's description.
		string[] shown = BuildingInfoTests.InfoUpgradeAndInfoAgain(host, "fixture_shrine", "EventStateInfoPopup", "EventStateUpgradePopup", "e_building_harvest_shrine_02");
		Assert.Contains(H + "EventStateUpgradePopup(Clone)/" + Blessed, shown[1]);
		// The trailing newline makes the match stop at 200, so a longer figure such as 2000 would
		// not pass.
		Assert.Contains(H + "EventStateUpgradePopup(Clone)/ReqLabel1: 4,500/200\n", shown[1]);
		Assert.Contains(H + "EventStateInfoPopup(Clone)/" + Blessed, shown[2]);
		host.Quit();
	}

	[Fact]
	public void TheTradingPostsEventMarketSellsForTheEventsResourceUpToEachOffersLimit()
	{
		GameHost host = StartWithSeasons("blackmarket.json");
		// Finds the trading post in Show's fixture listing; the two groups are its screen x and y.
		Match post = Regex.Match(host.Show(), @"fixture fixture_blackmarket \(e_building_blackmarket_00\) at (\d+) (\d+)");
		host.Touch(new Vector2(float.Parse(post.Groups[1].Value), float.Parse(post.Groups[2].Value)));
		host.RunSeconds(0.5f);
		// #2 picks the second context button of that name.
		Assert.True(host.Tap(H + "ContextMenuRoot(Clone)/ContextBlackMarket#2"), host.Show());
		// Holds 30 of the event resource before buying.
		Assert.True(host.RunUntil(() => host.Show().Contains(Market + "EventResources/Resource1/Amount: 30"), 5f), host.Show());
		host.RunSeconds(0.2f);
		string shown = host.Show();
		Assert.Contains(Card + "LimitLabel: Bought 0 of 1", shown);
		Assert.Contains(Market + "EventInfoLabel: These offers leave in ", shown);

		Assert.True(host.Tap(Card + "BuyButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains(Card + "Sold/Label: Sold"), 5f), host.Show());
		Assert.Contains(Card + "LimitLabel: Bought 1 of 1", host.Show());
		// The purchase cost 10, taking the amount from 30 down to 20.
		Assert.Contains(Market + "EventResources/Resource1/Amount: 20", host.Show());
		// The offer's limit is 1, so a second buy is refused with a flyup.
		Assert.True(host.Tap(Card + "BuyButton"));
		host.RunSeconds(0.2f);
		Assert.Contains("/Text: You bought all you can of this offer", host.Show());
		host.Quit();
	}
}
