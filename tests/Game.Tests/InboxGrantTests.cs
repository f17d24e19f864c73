/*
 * Each test starts a town from a saved answer, waits for the submenu's inbox count of 2, opens the
 * mailbox and acts on row 002. The hero is either accepted, raising population to 1 of 5, or sold
 * through a confirmation popup for 100 gold, so coins reach 1,100. The chest is opened into a
 * results popup, and its gold then waits in the mailbox as a message of its own.
 */
using System.Text.Json.Nodes;
using Xunit;

/// <summary>A hero and a treasure chest the server keeps in the player's inbox: the hero claimed into the town, the chest opened.</summary>
public class InboxGrantTests
{
	const string Ui = "UI Roots/UI Root (HUD)/";
	/// <summary>
	/// Row 002 holds the hero or chest each test acts on; a handled row leaves the grid, which the
	/// DoesNotContain checks rely on.
	/// </summary>
	const string Row = Ui + "MailboxPopup(Clone)/ScrollRoot/Grid/002/";

	[Fact]
	public void AHeroOfTheMailboxIsClaimedIntoTheTown()
	{
		GameHost host = TestGame.StartInTown("inboxhero.json");
		Assert.True(host.RunUntil(() => host.Show().Contains(Ui + "HUD(Clone)/Submenu/InboxLabel: 2"), 5f), host.Show());
		Assert.True(host.Tap(Ui + "HUD(Clone)/Submenu/InboxRoot"));
		Assert.True(host.RunUntil(() => host.Show().Contains(Row + "DescriptionLabel: A Fighter has joined your town!"), 5f), host.Show());
		Assert.Contains(Row + "TwoButtonLayoutGO/DeclineButton/Label: Sell", host.Show());

		Assert.True(host.Tap(Row + "TwoButtonLayoutGO/AcceptButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains("/Text: The Fighter joined your town!"), 5f), host.Show());
		Assert.Contains(Ui + "HUD(Clone)/PopulationLabel: 1/5", host.Show());
		Assert.DoesNotContain("Grid/002", host.Show());
		host.Quit();
	}

	[Fact]
	public void AHeroOfTheMailboxSoldIsCancelledForItsGold()
	{
		GameHost host = TestGame.StartInTown("inboxhero.json");
		Assert.True(host.RunUntil(() => host.Show().Contains(Ui + "HUD(Clone)/Submenu/InboxLabel: 2"), 5f), host.Show());
		Assert.True(host.Tap(Ui + "HUD(Clone)/Submenu/InboxRoot"));
		// The decline button appears only once the mailbox has filled, so the tap itself is
		// retried until it lands.
		Assert.True(host.RunUntil(() => host.Tap(Row + "TwoButtonLayoutGO/DeclineButton"), 5f), host.Show());
		host.RunSeconds(0.5f);
		Assert.Contains(Ui + "DefaultPopup(Clone)/BodyLabel: Sell the Fighter for 100 Gold?", host.Show());

		Assert.True(host.Tap(Ui + "DefaultPopup(Clone)/Button1"));
		Assert.True(host.RunUntil(() => host.Show().Contains(Ui + "HUD(Clone)/CoinLabel: 1,100"), 5f), host.Show());
		Assert.Contains(Ui + "HUD(Clone)/PopulationLabel: 0/5", host.Show());
		Assert.DoesNotContain("Grid/002", host.Show());
		host.Quit();
	}

	[Fact]
	public void AChestOfTheMailboxIsOpenedIntoItsLoot()
	{
		GameHost host = TestGame.StartInTown("inboxchest.json");
		Assert.True(host.RunUntil(() => host.Show().Contains(Ui + "HUD(Clone)/Submenu/InboxLabel: 2"), 5f), host.Show());
		Assert.True(host.Tap(Ui + "HUD(Clone)/Submenu/InboxRoot"));
		// For a chest the claim button is labelled Open rather than taking the hero's two-button
		// layout.
		Assert.True(host.RunUntil(() => host.Show().Contains(Row + "OneButtonLayoutGO/ClaimButton/CTALabel: Open"), 5f), host.Show());
		Assert.Contains(Row + "TitleLabel: Treasure Chest", host.Show());

		Assert.True(host.Tap(Row + "OneButtonLayoutGO/ClaimButton"));
		const string Results = Ui + "ShopResultsPopup(Clone)/Items/";
		Assert.True(host.RunUntil(() => host.Show().Contains(Results + "Slot1/Quantity: 10"), 10f), host.Show());
		Assert.Contains(Results + "Slot0/Label: Gold", host.Show());
		Assert.Contains(Results + "Slot0/Quantity: 300", host.Show());
		// Taps the close button until it no longer takes a tap and the popup is gone from the
		// shown UI.
		Assert.True(host.RunUntil(() => !host.Tap(Ui + "ShopResultsPopup(Clone)/CloseButton") && !host.Show().Contains("(ShopResultsPopup)"), 5f), host.Show());
		// The chest is gone, its loot in the mailbox to claim.
		Assert.DoesNotContain("CTALabel: Open", host.Show());
		Assert.Contains("/DescriptionLabel: You received 300 Gold!", host.Show());
		host.Quit();
	}
}
