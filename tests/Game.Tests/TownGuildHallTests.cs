using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The guild hall's upgrade from its context buttons: its popup's figures, the countdown, the next level's population in its info, closed.</summary>
public class TownGuildHallTests
{
	const string Hud = "UI Roots/UI Root (HUD)/";

	[Fact]
	public void TheGuildHallsUpgradeShowsItsFiguresCountsDownAndRaisesThePopulation()
	{
		GameHost host = TestGame.StartInTown("upgrade.json");
		Match hall = Regex.Match(host.Show(), @"fixture fixture_guildhall \(e_building_guildhall_01\) at (\d+) (\d+)");
		// The hall touched at the point show gives, then one of its context buttons.
		Func<string, string> open = button =>
		{
			host.Touch(new Vector2(float.Parse(hall.Groups[1].Value), float.Parse(hall.Groups[2].Value)));
			host.RunSeconds(1f);
			Assert.True(host.Tap(Hud + "ContextMenuRoot(Clone)/" + button));
			host.RunSeconds(1f);
			return host.Show();
		};
		string popup = open("ContextUpgrade");
		Assert.Contains("GuildHallUpgradePopup(Clone)/Title: Upgrade to Level 2", popup);
		Assert.Contains("GuildHallUpgradePopup(Clone)/Capacity: Population: 5 + 5", popup);
		Assert.Contains("GuildHallUpgradePopup(Clone)/GoldProtectedLabel: Gold protected: 10% + 10%", popup);
		Assert.Contains("GuildHallUpgradePopup(Clone)/ReqLabel1: 300", popup);

		Assert.True(host.Tap(Hud + "GuildHallUpgradePopup(Clone)/UpgradeButton"));
		host.RunSeconds(1f);
		Assert.Contains("CoinLabel: 700", host.Show());
		Assert.Contains("ChicGuitarPick(Clone)/TimerText: 1m", host.Show());
		host.RunSeconds(10f);
		string upgraded = host.Show();
		Assert.Contains("fixture fixture_guildhall (e_building_guildhall_02)", upgraded);
		Assert.Contains("PopulationLabel: 0/10", upgraded);

		// The next level's figures in its info.
		string info = open("ContextInfo");
		Assert.Contains("GuildHallInfoPopup(Clone)/Capacity: Population: 10", info);
		Assert.Contains("GuildHallInfoPopup(Clone)/GoldProtectedLabel: Gold protected: 20%", info);
		Assert.Contains("GuildHallInfoPopup(Clone)/ArchonProtectedLabel: Materials protected: 20%", info);
		Assert.True(host.Tap(Hud + "GuildHallInfoPopup(Clone)/CloseButton"));
		host.RunSeconds(1f);
		Assert.DoesNotContain("GuildHallInfoPopup", host.Show());
		host.Quit();
	}
}
