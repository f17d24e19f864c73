/*
 * Starts towns from saved answers and works the daily bonus popup and the mailbox through taps,
 * reading results back from the host's Show text. CollectDailyBonus is the shared opening. It
 * leaves the inbox count at 2, and the later tests build on it by claiming row 002, then checking
 * the HUD coin label, the mailbox's own coin label and the inbox count. The other tests start from
 * answers set up for a full vault, a bonus already taken, a food refill and an ended event.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

/// <summary>The daily bonus and the inbox as a player reaches them: the submenu's mailbox, its claims, their errors.</summary>
public class InboxTests
{
	const string Ui = "UI Roots/UI Root (HUD)/";
	const string Hud = Ui + "HUD(Clone)/";
	const string Daily = Ui + "DailyBonusPopup(Clone)/";
	const string Mailbox = Ui + "MailboxPopup(Clone)/";

	/// <summary>The day's bonus popup that shows at the start is collected: its gold goes to the mailbox.</summary>
	static void CollectDailyBonus(GameHost host)
	{
		// The popup shows at start, so a second is played before its title is read.
		host.RunSeconds(1f);
		Assert.Contains(Daily + "BonusTitle: Gold 500", host.Show());
		Assert.True(host.Tap(Daily + "CollectButton"));
		// Today's gold and the gold the server kept, handed out beside the claim's answer.
		Assert.True(host.RunUntil(() => host.Show().Contains(Hud + "Submenu/InboxLabel: 2"), 5f), host.Show());
	}

	[Fact]
	public void TheDailyBonusIsCollectedOnceAndItsGoldSentToTheMailbox()
	{
		GameHost host = TestGame.StartInTown("inbox.json");
		host.RunSeconds(1f);
		Assert.Contains(Daily + "Grid/DailyBonusItem(Clone)/BannerRoot/BannerLabel: Today", host.Show());
		CollectDailyBonus(host);

		string shown = host.Show();
		Assert.DoesNotContain("(DailyBonusPopup)", shown);
		Assert.Contains("FlyupText(Clone)/Text: 500 Gold was sent to your mailbox.", shown);
		host.Quit();
	}

	[Fact]
	public void AGoldMessageOfTheMailboxIsClaimedIntoTheWallet()
	{
		GameHost host = TestGame.StartInTown("inbox.json");
		CollectDailyBonus(host);
		Assert.True(host.Tap(Hud + "Submenu/InboxRoot"));
		host.RunSeconds(1f);
		string shown = host.Show();
		// Row 002 holds the kept 250 gold and row 001 today's 500; only 002 is claimed, so coins
		// go from 1,000 to 1,250 and the inbox count from 2 to 1.
		Assert.Contains(Mailbox + "ScrollRoot/Grid/002/DescriptionLabel: You received 250 Gold!", shown);
		Assert.Contains(Mailbox + "ScrollRoot/Grid/001/DescriptionLabel: You received 500 Gold!", shown);

		Assert.True(host.Tap(Mailbox + "ScrollRoot/Grid/002/OneButtonLayoutGO/ClaimButton"));
		host.RunSeconds(2f);
		shown = host.Show();
		Assert.Contains(Hud + "CoinLabel: 1,250", shown);
		Assert.Contains(Mailbox + "CurrentCoinsLabel: 1,250", shown);
		Assert.DoesNotContain("Grid/002", shown);
		Assert.Contains(Hud + "Submenu/InboxLabel: 1", shown);
		host.Quit();
	}

	[Fact]
	public void AClaimIntoAFullStorageIsRefusedWithTheGamesMessage()
	{
		GameHost host = TestGame.StartInTown("inboxfull.json");
		CollectDailyBonus(host);
		Assert.True(host.Tap(Hud + "Submenu/InboxRoot"));
		host.RunSeconds(1f);
		Assert.True(host.Tap(Mailbox + "ScrollRoot/Grid/002/OneButtonLayoutGO/ClaimButton"));
		host.RunSeconds(0.5f);
		string shown = host.Show();
		// The refused claim keeps row 002 in the grid and leaves the coins at 5,000.
		Assert.Contains("FlyupText(Clone)/Text: Your vaults are full!", shown);
		Assert.Contains(Mailbox + "ScrollRoot/Grid/002/DescriptionLabel: You received 250 Gold!", shown);
		Assert.Contains(Hud + "CoinLabel: 5,000", shown);
		host.Quit();
	}

	[Fact]
	public void ADailyBonusAlreadyTakenShowsWhenTheNextIsDueAndCannotBeCollected()
	{
		GameHost host = TestGame.StartInTown("dailytaken.json");
		host.RunSeconds(1f);
		Assert.DoesNotContain("(DailyBonusPopup)", host.Show());
		Assert.True(host.Tap(Hud + "Submenu/DailyBonusRoot"));
		host.RunSeconds(0.5f);
		Assert.Contains(Daily + "BonusBannerRoot/BonusBannerLabel: Day 2", host.Show());
		Assert.Contains(Daily + "TimerText: Available in", host.Show());

		// The collect button is off until then: its tap closes nothing and grants nothing.
		host.Tap(Daily + "CollectButton");
		host.RunSeconds(0.5f);
		string shown = host.Show();
		Assert.Contains("(DailyBonusPopup)", shown);
		Assert.DoesNotContain("was sent to your mailbox", shown);
		// No inbox count shows at all, so nothing reached the mailbox.
		Assert.DoesNotContain("InboxLabel", shown);
		host.Quit();
	}

	[Fact]
	public void AFoodRefillOfTheMailboxFillsHalfTheFoodStorage()
	{
		GameHost host = TestGame.StartInTown("refill.json");
		// The achievement's claim when the town shows brings the kept refill.
		Assert.True(host.RunUntil(() => host.Show().Contains(Hud + "Submenu/InboxLabel: 2"), 5f), host.Show());
		Assert.True(host.Tap(Hud + "Submenu/InboxRoot"));
		host.RunSeconds(1f);
		Assert.Contains(Mailbox + "ScrollRoot/Grid/002/DescriptionLabel: Fills half of your food storage.", host.Show());

		Assert.True(host.Tap(Mailbox + "ScrollRoot/Grid/002/OneButtonLayoutGO/ClaimButton"));
		host.RunSeconds(2f);
		string shown = host.Show();
		// Half of the 5000 storage is the 2,500 in the flyup; with 500 food before, the label
		// reads 3,000/5000.
		Assert.Contains(Hud + "FoodLabel: 3,000/5000", shown);
		Assert.Contains("FlyupText(Clone)/Text: +2,500", shown);
		Assert.DoesNotContain("Grid/002", shown);
		host.Quit();
	}

	[Fact]
	public void AnEventsPrizesAreSplitIntoMessagesEachClaimedOnItsOwn()
	{
		GameHost host = TestGame.StartInTown("event.json");
		Assert.True(host.RunUntil(() => host.Show().Contains(Hud + "Submenu/InboxLabel: 2"), 5f), host.Show());
		Assert.True(host.Tap(Hud + "Submenu/InboxRoot"));
		host.RunSeconds(1f);
		Assert.Contains(Mailbox + "ScrollRoot/Grid/002/TitleLabel: Harvest Festival is over!", host.Show());
		Assert.Contains(Mailbox + "ScrollRoot/Grid/002/Items/Item0/Label: 300", host.Show());

		// The event's message has its own ClaimButton outside a OneButtonLayoutGO; claiming it
		// splits it into one message per prize, so the count goes from 2 to 3, with gold in row
		// 002 and gems in row 001.
		Assert.True(host.Tap(Mailbox + "ScrollRoot/Grid/002/ClaimButton"));
		host.RunSeconds(1f);
		string shown = host.Show();
		Assert.Contains(Hud + "Submenu/InboxLabel: 3", shown);
		Assert.Contains(Mailbox + "ScrollRoot/Grid/002/DescriptionLabel: You received 300 Gold!", shown);
		Assert.Contains(Mailbox + "ScrollRoot/Grid/001/DescriptionLabel: You received 10 Gems!", shown);

		Assert.True(host.Tap(Mailbox + "ScrollRoot/Grid/002/OneButtonLayoutGO/ClaimButton"));
		host.RunSeconds(2f);
		// Only the 300 gold is claimed, taking coins from 1,000 to 1,300; the gems stay in row
		// 001.
		Assert.Contains(Hud + "CoinLabel: 1,300", host.Show());
		host.Quit();
	}
}
