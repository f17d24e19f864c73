using Xunit;

/// <summary>Watch-to-earn with the ads reporting no fill: the game offers no video and grants nothing.</summary>
public class WatchToEarnTests
{
	const string Hud = "UI Roots/UI Root (HUD)/HUD(Clone)/";

	[Fact]
	public void WithNoVideoTheSubmenusWatchButtonIsOffAndGrantsNothing()
	{
		GameHost host = TestGame.StartInTown("town.json");
		host.RunSeconds(1f);
		// No prompt to watch pops up when the town shows.
		Assert.DoesNotContain("(W2EPromptPopup)", host.Show());

		Assert.True(host.Tap(Hud + "Submenu/NubButton"));
		host.RunSeconds(1f);
		host.Tap(Hud + "Submenu/WatchToEarnRoot");
		host.RunSeconds(1f);
		string shown = host.Show();
		Assert.DoesNotContain("popup:", shown);
		Assert.DoesNotContain("WatchToEarnLabel", shown);
		Assert.DoesNotContain("FlyupText", shown);
		Assert.Contains(Hud + "PremiumLabel: 50", shown);
		host.Quit();
	}
}
