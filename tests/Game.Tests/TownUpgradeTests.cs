/*
 * UI tests of building upgrades, all run on the town's context buttons. StartUpgrade touches a
 * fixture found in the dump, then taps its upgrade button and the popup's upgrade button, in that
 * order. GarrisonUpgrading uses it to leave the garrison upgrading for 100 gold. The tests cover
 * the upgrade's cost, timer and rush, the busy-builder and out-of-gold upsells, cancelling, an
 * upgrade that finished while the player was away, and rebuilding the ruined portal.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>A building's upgrade as a player starts it from its context buttons, and its rush.</summary>
public class TownUpgradeTests
{
	const string Hud = "UI Roots/UI Root (HUD)/";

	/// <summary>The town of upgrade.json with the garrison's upgrade started from its context buttons (100 gold).</summary>
	static GameHost GarrisonUpgrading()
	{
		GameHost host = TestGame.StartInTown("upgrade.json");
		StartUpgrade(host, "fixture_garrison", "GarrisonUpgradePopup");
		return host;
	}

	/// <summary>The fixture touched, its upgrade button and its upgrade popup's button tapped.</summary>
	static void StartUpgrade(GameHost host, string fixture, string popup)
	{
		// The pattern accepts any template for the named fixture and takes its "at X Y" screen
		// point.
		Match point = Regex.Match(host.Show(), "fixture " + fixture + @" \(\w+\) at (\d+) (\d+)");
		host.Touch(new Vector2(float.Parse(point.Groups[1].Value), float.Parse(point.Groups[2].Value)));
		host.RunSeconds(1f);
		// Each tap waits one second, so the upgrade popup exists before its button is tapped.
		foreach (string button in new[] { "ContextMenuRoot(Clone)/ContextUpgrade", popup + "(Clone)/UpgradeButton" })
		{
			Assert.True(host.Tap(Hud + button), host.Show());
			host.RunSeconds(1f);
		}
	}

	[Fact]
	public void AGarrisonsUpgradeIsPaidCountsDownAndIsRushedToTheNextLevel()
	{
		GameHost host = TestGame.StartInTown("upgrade.json");
		Match garrison = Regex.Match(host.Show(), @"fixture fixture_garrison \(e_building_armysize_01\) at (\d+) (\d+)");
		Assert.True(garrison.Success, host.Show());
		host.Touch(new Vector2(float.Parse(garrison.Groups[1].Value), float.Parse(garrison.Groups[2].Value)));
		host.RunSeconds(1f);
		Assert.True(host.Tap(Hud + "ContextMenuRoot(Clone)/ContextUpgrade"), host.Show());
		host.RunSeconds(1f);
		string popup = host.Show();
		Assert.Contains("(GarrisonUpgradePopup)", popup);
		Assert.Contains("GarrisonUpgradePopup(Clone)/Title: Upgrade to Level 2", popup);
		// The upgrade adds 5 troop slots to the current 10. The first requirement label shows the
		// 100-gold cost.
		Assert.Contains("GarrisonUpgradePopup(Clone)/TroopLabel: Troop slots: 10 + 5", popup);
		Assert.Contains("GarrisonUpgradePopup(Clone)/ReqLabel1: 100", popup);
		Assert.Contains("GarrisonUpgradePopup(Clone)/ReqLabel3: 20s", popup);

		Assert.True(host.Tap(Hud + "GarrisonUpgradePopup(Clone)/UpgradeButton"));
		host.RunSeconds(1f);
		string upgrading = host.Show();
		// The 100 gold is taken when the upgrade starts, leaving 900.
		Assert.Contains("CoinLabel: 900", upgrading);
		Assert.Contains("ChicGuitarPick(Clone)/TimerText: 1m", upgrading);
		// While the upgrade runs, the context upgrade button reads "Rush".
		Assert.Contains("ContextUpgrade/Text: Rush", upgrading);

		// The rush button's popup prices the rest of the time in gems, and its button finishes the upgrade.
		Assert.True(host.Tap(Hud + "ContextMenuRoot(Clone)/ContextUpgrade"));
		host.RunSeconds(1f);
		Assert.Contains("RushPopup(Clone)/BodyLabel: Finish the Garrison now for 5 gems?", host.Show());
		Assert.True(host.Tap(Hud + "RushPopup(Clone)/Button1"));
		host.RunSeconds(1f);
		string rushed = host.Show();
		Assert.Contains("fixture fixture_garrison (e_building_armysize_02)", rushed);
		// The rush costs 5 gems, leaving 45, so the player had 50.
		Assert.Contains("PremiumLabel: 45", rushed);
		Assert.Contains("FlyupText(Clone)/Text: Garrison is now level 2!", rushed);
		// The ArmyMax counter now holds the level 2 total of 15, which is 10 + 5.
		Assert.Equal(15, GameState.Player.GetCounterValue("ArmyMax"));

		// The garrison's info shows the next level's troop slots.
		Match upgraded = Regex.Match(rushed, @"fixture fixture_garrison \(e_building_armysize_02\) at (\d+) (\d+)");
		host.Touch(new Vector2(float.Parse(upgraded.Groups[1].Value), float.Parse(upgraded.Groups[2].Value)));
		host.RunSeconds(1f);
		Assert.True(host.Tap(Hud + "ContextMenuRoot(Clone)/ContextInfo"), host.Show());
		host.RunSeconds(1f);
		string info = host.Show();
		Assert.Contains("GarrisonInfoPopup(Clone)/Title: Garrison", info);
		// The info popup shows the level 2 total, not the level 1 count.
		Assert.Contains("GarrisonInfoPopup(Clone)/TroopLabel: Troop slots: 15", info);
		Assert.True(host.Tap(Hud + "GarrisonInfoPopup(Clone)/CloseButton"));
		host.RunSeconds(1f);
		Assert.DoesNotContain("GarrisonInfoPopup", host.Show());
		host.Quit();
	}

	[Fact]
	public void WithTheOnlyBuilderBusyASecondUpgradeOffersToRushTheFirst()
	{
		GameHost host = GarrisonUpgrading();
		StartUpgrade(host, "fixture_guildhall", "GuildHallUpgradePopup");
		string busy = host.Show();
		// The town's single builder is busy with the garrison, so the guild hall's upgrade opens
		// the upsell popup instead of starting.
		Assert.Contains("UpsellRushPopup(Clone)/TitleLabel: All builders are busy", busy);
		Assert.Contains("UpsellRushPopup(Clone)/BodyLabel: Finish the Garrison now to free a builder for the Guild Hall?", busy);
		// No gold has been taken for the guild hall yet.
		Assert.Contains("CoinLabel: 900", busy);

		// Its button rushes the garrison and the guild hall's upgrade starts.
		Assert.True(host.Tap(Hud + "UpsellRushPopup(Clone)/Button1"));
		host.RunSeconds(2f);
		string started = host.Show();
		Assert.Contains("fixture fixture_garrison (e_building_armysize_02)", started);
		Assert.Contains("PremiumLabel: 45", started);
		// After the 5-gem rush frees the builder, the guild hall's upgrade starts and takes 300
		// gold, going from 900 to 600.
		Assert.Contains("CoinLabel: 600", started);
		Assert.True(GameState.Map.Fixtures["fixture_guildhall"].Upgrade.IsUpgrading());
		host.Quit();
	}

	[Fact]
	public void TooLittleGoldWithEveryBuilderBusyIsBoughtWithARushOfTheBusyBuilding()
	{
		// In upsell.json, after the garrison's upgrade starts, the guild hall lacks both a free
		// builder and 50 gold.
		GameHost host = TestGame.StartInTown("upsell.json");
		StartUpgrade(host, "fixture_garrison", "GarrisonUpgradePopup");
		StartUpgrade(host, "fixture_guildhall", "GuildHallUpgradePopup");
		string upsell = host.Show();
		Assert.Contains("UpsellOORPopup(Clone)/BodyLabel: You need more Gold and a free builder. Buy the Gold and finish the Garrison now?", upsell);
		Assert.Contains("UpsellOORPopup(Clone)/Resource1/Label: 50", upsell);
		// One price of 6 gems covers both the missing gold and the rush.
		Assert.Contains("UpsellOORPopup(Clone)/BuyButton/CostLabel: 6", upsell);

		// Its button rushes the garrison, buys the gold and starts the guild hall's upgrade.
		Assert.True(host.Tap(Hud + "UpsellOORPopup(Clone)/BuyButton"));
		host.RunSeconds(2f);
		string started = host.Show();
		Assert.Contains("fixture fixture_garrison (e_building_armysize_02)", started);
		// The 6 gems take the count from 50 to 44. The coins drop to 0 because the bought gold
		// exactly covers the guild hall's price.
		Assert.Contains("PremiumLabel: 44", started);
		Assert.Contains("CoinLabel: 0", started);
		Assert.True(GameState.Map.Fixtures["fixture_guildhall"].Upgrade.IsUpgrading());
		host.Quit();
	}

	[Fact]
	public void ACancelledUpgradeGivesHalfItsGoldBack()
	{
		GameHost host = GarrisonUpgrading();
		// The upgrade's second button (both are named after the upgrade interaction) is its cancel.
		Assert.Contains("ContextUpgrade/Text: Cancel", host.Show());
		// The "#2" suffix picks the second ContextUpgrade button, which reads "Cancel".
		Assert.True(host.Tap(Hud + "ContextMenuRoot(Clone)/ContextUpgrade#2"));
		host.RunSeconds(1f);
		string prompt = host.Show();
		Assert.Contains("DefaultPopup(Clone)/TitleLabel: Cancel Upgrade", prompt);
		// The refund is half of the 100-gold price, which is 50.
		Assert.Contains("DefaultPopup(Clone)/SellAmountRoot/SellAmountLabel: 50", prompt);
		Assert.True(host.Tap(Hud + "DefaultPopup(Clone)/Button1"));
		// The 50 is returned, so 900 becomes 950. The upgrade stops, and the builder is free again
		// (1/1).
		Assert.True(host.RunUntil(() => host.Show().Contains("CoinLabel: 950"), 5f), host.Show());
		Assert.False(GameState.Map.Fixtures["fixture_garrison"].Upgrade.IsUpgrading());
		Assert.Contains("BuildersLabel: 1/1", host.Show());
		host.Quit();
	}

	[Fact]
	public void AnUpgradeThatRanOutWhileAwayIsCompleteAtLogin()
	{
		GameHost host = TestGame.StartInTown("away.json");
		string town = host.Show();
		// The upgrade time stored in away.json ran out before login. The garrison loads at level 2
		// with its builder free.
		Assert.Contains("fixture fixture_garrison (e_building_armysize_02)", town);
		Assert.Contains("BuildersLabel: 1/1", town);
		Assert.Equal(2, GameState.Map.Fixtures["fixture_garrison"].Upgrade.UpgradeLevel);
		// The level 2 troop slots are applied when the town loads.
		Assert.Equal(15, GameState.Player.GetCounterValue("ArmyMax"));
		host.Quit();
	}

	[Fact]
	public void APortalInRuinsIsRebuiltIntoTheFirstPortal()
	{
		GameHost host = TestGame.StartInTown("gatehouse.json");
		ResourceTests.TouchFixture(host, "fixture_recruitment");
		host.RunSeconds(1f);
		Assert.True(host.Tap(Hud + "ContextMenuRoot(Clone)/ContextUpgrade"), host.Show());
		host.RunSeconds(1f);
		string popup = host.Show();
		Assert.Contains("InitialRecruitUpgradePopup(Clone)/Title: Rebuild the Portal", popup);
		Assert.Contains("InitialRecruitUpgradePopup(Clone)/UpgradeButton/Label: Rebuild", popup);
		Assert.Contains("InitialRecruitUpgradePopup(Clone)/ReqLabel1: 100", popup);
		// These taps start the rebuild, open the rush from the same context button and confirm the
		// rush. Each tap waits one second.
		foreach (string button in new[] { "InitialRecruitUpgradePopup(Clone)/UpgradeButton", "ContextMenuRoot(Clone)/ContextUpgrade", "RushPopup(Clone)/Button1" })
		{
			Assert.True(host.Tap(Hud + button), host.Show());
			host.RunSeconds(1f);
		}
		string rebuilt = host.Show();
		Assert.Contains("fixture fixture_recruitment (e_building_recruitment_01)", rebuilt);
		// The rebuild cost 100 gold, leaving 900. The portal finishes at upgrade level 1 with the
		// template for level 01.
		Assert.Contains("CoinLabel: 900", rebuilt);
		Assert.Equal(1, GameState.Map.Fixtures["fixture_recruitment"].Upgrade.UpgradeLevel);
		host.Quit();
	}
}
