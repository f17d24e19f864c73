/*
 * Starts the town from the achievement.json fixture and waits for the HUD inbox count to reach 1.
 * It then opens the mailbox and checks that the first entry offers 20 gems. Claiming that entry
 * must leave the premium label at 70 and the mailbox empty.
 */
using Xunit;

/// <summary>An achievement met when the town shows: claimed at once, its reward sent to the mailbox.</summary>
public class AchievementTests
{
	const string Hud = "UI Roots/UI Root (HUD)/HUD(Clone)/";
	const string Mailbox = "UI Roots/UI Root (HUD)/MailboxPopup(Clone)/";

	[Fact]
	public void AnAchievementMetWhenTheTownShowsSendsItsGemsToTheMailbox()
	{
		GameHost host = TestGame.StartInTown("achievement.json");
		// Assert.True's second argument is its failure message, so a wait that gives up prints the
		// whole shown text.
		Assert.True(host.RunUntil(() => host.Show().Contains(Hud + "Submenu/InboxLabel: 1"), 5f), host.Show());
		Assert.True(host.Tap(Hud + "Submenu/InboxRoot"));
		host.RunSeconds(1f);
		Assert.Contains(Mailbox + "ScrollRoot/Grid/001/DescriptionLabel: You received 20 Gems!", host.Show());

		Assert.True(host.Tap(Mailbox + "ScrollRoot/Grid/001/OneButtonLayoutGO/ClaimButton"));
		host.RunSeconds(2f);
		string shown = host.Show();
		Assert.Contains(Hud + "PremiumLabel: 70", shown);
		Assert.Contains(Mailbox + "EmptyLabel: Your mailbox is empty.", shown);
		host.Quit();
	}
}
