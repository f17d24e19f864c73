using System.Text.Json.Nodes;
using Xunit;

/// <summary>The account's level-up: account XP claimed past a level, the level-up popup and its rewards.</summary>
public class LevelUpTests
{
	const string Ui = "UI Roots/UI Root (HUD)/";
	const string Hud = Ui + "HUD(Clone)/";
	const string Mailbox = Ui + "MailboxPopup(Clone)/";

	[Fact]
	public void AccountXpClaimedPastALevelRaisesItAndTheTownShowsTheLevelUpWithItsRewards()
	{
		GameHost host = TestGame.StartInTown("levelup.json");
		// The achievement's claim when the town shows brings the kept messages.
		Assert.True(host.RunUntil(() => host.Show().Contains(Hud + "Submenu/InboxLabel: 2"), 5f), host.Show());
		Assert.Contains(Hud + "AccountLevel: 1", host.Show());
		Assert.True(host.Tap(Hud + "Submenu/InboxRoot"));
		host.RunSeconds(1f);
		Assert.Contains(Mailbox + "ScrollRoot/Grid/002/DescriptionLabel: You received 150 Experience!", host.Show());
		Assert.True(host.Tap(Mailbox + "ScrollRoot/Grid/002/OneButtonLayoutGO/ClaimButton"));
		host.RunSeconds(1f);
		Assert.Contains(Hud + "AccountLevel: 2", host.Show());
		Assert.True(host.Tap(Mailbox + "CloseButton"));
		host.RunSeconds(1f);

		// The level-up shows when the town shows next (back from a battle or a visit): its auto-popups.
		// The town's limited-time offer pops first; the level-up is queued behind it.
		((MapScene)GameHost.FindDerived("MapScene")[0]).ProcessAutoPopups();
		host.RunSeconds(0.2f);
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/LTOPopup(Clone)/CloseButton"));
		host.RunSeconds(0.5f);
		string shown = host.Show();
		Assert.Contains("(InfluenceLevelUpPopup)", shown);
		Assert.Contains("InfluenceLevelUp(Clone)/Level: 2", shown);
		host.RunSeconds(1.5f);
		shown = host.Show();
		Assert.Contains("RewardRootGO/InfluenceLevelUpRewardItem(Clone)/AmountLabel: <500", shown);
		Assert.Contains("RewardRootGO/InfluenceLevelUpRewardItem(Clone)/AmountLabel: <5\n", shown);
		// It closes itself once its rewards are shown, and they are the player's.
		host.RunSeconds(3f);
		shown = host.Show();
		Assert.DoesNotContain("(InfluenceLevelUpPopup)", shown);
		Assert.True(shown.Contains(Hud + "PremiumLabel: 55"), shown);
		Assert.Contains(Hud + "CoinLabel: 1,500", shown);
		host.Quit();
	}
}
