using Xunit;

/// <summary>A hero the server keeps in the player's inbox, claimed into the town.</summary>
public class InboxHeroTests
{
	const string Ui = "UI Roots/UI Root (HUD)/";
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
}
