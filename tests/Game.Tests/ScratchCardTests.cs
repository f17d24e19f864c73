/*
 * End-to-end test of the daily scratch card. It runs a server from scratch.json in a fresh
 * temporary folder and starts the game client against it. It then drives the card by tapping named
 * UI paths and reading the text dump from host.Show(). RunUntil polls that dump with a time limit,
 * and every assertion's message is the dump itself. A second client start on the same folders
 * checks that the server kept the gems that were spent.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using GameServer;
using Xunit;

/// <summary>The day's scratch card the server deals to a town with a level 3 guild hall: its chests opened with keys.</summary>
public class ScratchCardTests
{
	/// <summary>
	/// H is the prefix of every HUD path in the dump, and Card is the prefix of the open card popup
	/// under it.
	/// </summary>
	const string H = "UI Roots/UI Root (HUD)/";
	const string Card = H + "ScratchPopup(Clone)/";

	[Fact]
	public void TheDaysCardIsDealtAndAChestOpenedWithAKeyGrantsItsPrizeAndAMissingKeyIsBoughtWithGems()
	{
		// A GUID-named folder keeps each run's server and client data apart, so no state from an
		// earlier run is read back.
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		string server = TestGame.RunServer(Path.Combine(dir, "server"), "scratch.json");
		GameHost host = TestGame.StartGame(server, Path.Combine(dir, "client"));
		Assert.True(host.RunUntil(() => host.Show().Contains(H + "HUD(Clone)/ScratchTimeLabel: Ready!"), 5f), host.Show());
		Assert.True(host.Tap(H + "HUD(Clone)/ScratchRoot"));
		Assert.True(host.RunUntil(() => host.Show().Contains(H + "ScratchInfoPopup(Clone)/TitleLabel: Treasure Card"), 5f), host.Show());
		// Its rules, from the card's info.
		Assert.True(host.Tap(H + "ScratchInfoPopup(Clone)/RulesButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains(H + "ScratchRulesPopup(Clone)/BodyLabel: Each day brings"), 5f), host.Show());
		// The close tap repeats on every poll until it returns false and the rules popup no longer
		// appears in the dump.
		Assert.True(host.RunUntil(() => !host.Tap(H + "ScratchRulesPopup(Clone)/CloseButton") && !host.Show().Contains("(ScratchRulesPopup)"), 5f), host.Show());
		Assert.Contains(Card + "TriesLabel: 3 tries left", host.Show());

		Assert.True(host.Tap(Card + "Prizes/ScratchEntry(Clone)"));
		Assert.True(host.RunUntil(() => host.Show().Contains(H + "ShopResultsPopup(Clone)/Items/Slot0/Quantity: "), 10f), host.Show());
		string shown = host.Show();
		// The prize is one of three amounts: x100, x200 or x5. The trailing newline anchors the
		// line end, so a longer number such as x1000 cannot match.
		Assert.Matches(Regex.Escape(Card + "Prizes/ScratchEntry(Clone)/QuantityLabel: x") + "(100|200|5)\n", shown);
		Assert.Contains(Card + "TriesLabel: 2 tries left", shown);
		// The single try used the only key, which leaves none for the next chest.
		Assert.Contains(Card + "Keys/Label: x0", shown);
		Assert.True(host.RunUntil(() => !host.Tap(H + "ShopResultsPopup(Clone)/CloseButton") && !host.Show().Contains("(ShopResultsPopup)"), 5f), host.Show());

		// No key left: the next chest offers one for gems, and opens with it.
		string offer = H + "OutOfResourcePopup(Clone)/";
		// The "#2" suffix addresses the second chest of the same name. With no key left, tapping
		// it brings up the offer to buy a key.
		Assert.True(host.Tap(Card + "Prizes/ScratchEntry(Clone)#2"));
		Assert.True(host.RunUntil(() => host.Show().Contains(offer + "HeaderLabel: Not enough Keys!"), 5f), host.Show());
		shown = host.Show();
		// The offer shows one key missing, priced at 10 gems.
		Assert.Contains(offer + "Resource1/Label: 1\n", shown);
		Assert.Contains(offer + "BuyButton/CostLabel: 10\n", shown);
		Assert.True(host.Tap(offer + "BuyButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains(H + "ShopResultsPopup(Clone)/Items/Slot0/Quantity: "), 10f), host.Show());
		shown = host.Show();
		Assert.Contains(Card + "TriesLabel: 1 tries left", shown);
		// After the 10-gem key is bought and the chest opens, the HUD reads 40 gems. The offer
		// popup is gone.
		Assert.Contains(H + "HUD(Clone)/PremiumLabel: 40\n", shown);
		Assert.DoesNotContain("(OutOfResourcePopup", shown);
		host.Quit();

		// The server kept the gems spent.
		host = TestGame.StartGame(server, Path.Combine(dir, "client"));
		Assert.Contains(H + "HUD(Clone)/PremiumLabel: 40\n", host.Show());
		host.Quit();
	}
}
