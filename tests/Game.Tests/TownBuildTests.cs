/*
 * UI tests of building a garrison. The build menu shows the card, choosing the card starts
 * placement on the board, and the check button confirms the spot. The test then checks the cost
 * taken, the construction timer and the upgrade to level 01 once time runs. A second class covers
 * the refusals: the garrison cap is reached, and there is too little gold. Both classes set the
 * screen-size constants after the town starts, because the board's placement reads them.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The town's buildings as a player builds them: the build menu, placement on the board, construction.</summary>
public class TownBuildTests
{
	const string Hud = "UI Roots/UI Root (HUD)/";
	/// <summary>
	/// Card is the garrison's entry in the build menu. Confirm is the check button that the board
	/// shows while a purchase is being placed.
	/// </summary>
	const string Card = Hud + "BuildPopup(Clone)/Buildings/Grid/Shop_e_building_armysize_00";
	const string Confirm = "UI Roots/UI Root (Gameboard)/PurchaseMenuRoot(Clone)/ContextCheckButton(Clone)";

	/// <summary>
	/// The town of building.json, with the screen size the game's preloader (ScreenSetup) sets on a device: the
	/// host's start skips it, and the board's placement reads it.
	/// </summary>
	static GameHost Start()
	{
		GameHost host = TestGame.StartInTown("building.json");
		// Both constants are set after StartInTown, so they exist before any build tap reaches
		// placement.
		GameHost.SetGameConstant("SCREEN_WIDTH", Screen.width);
		GameHost.SetGameConstant("SCREEN_HEIGHT", Screen.height);
		return host;
	}

	static void OpenBuildMenu(GameHost host)
	{
		Assert.True(host.Tap(Hud + "HUD(Clone)/BuildButton"));
		host.RunSeconds(1f);
	}

	/// <summary>The build menu's garrison chosen, placed where placement puts it and confirmed.</summary>
	static void BuildGarrison(GameHost host)
	{
		OpenBuildMenu(host);
		// Tapping the card starts placement, and tapping Confirm then accepts the position that
		// placement chose.
		Assert.True(host.Tap(Card), host.Show());
		host.RunSeconds(1f);
		Assert.True(host.Tap(Confirm), host.Show());
		host.RunSeconds(1f);
	}

	[Fact]
	public void AGarrisonChosenInTheBuildMenuIsPlacedPaidForAndBuiltWhenItsTimeIsUp()
	{
		GameHost host = Start();
		OpenBuildMenu(host);
		string menu = host.Show();
		Assert.Contains("Shop_e_building_armysize_00/ItemName: Garrison", menu);
		// The garrison's line item shows its 200-gold price, and none of the one allowed garrison
		// have been built yet.
		Assert.Contains("Shop_e_building_armysize_00/LineItems/LineItem1Text: 200", menu);
		Assert.Contains("Shop_e_building_armysize_00/BuiltLabel: 0/1", menu);

		Assert.True(host.Tap(Card));
		host.RunSeconds(1f);
		// Choosing the card closes the build menu, so the confirm tap goes to the board's purchase
		// menu.
		Assert.DoesNotContain("BuildPopup", host.Show());
		Assert.True(host.Tap(Confirm), host.Show());
		host.RunSeconds(1f);
		string building = host.Show();
		Assert.Matches(@"fixture \S+ \(e_building_armysize_00\) at \d+ \d+", building);
		// The 200-gold price was taken, leaving 800 coins. That means the town started with 1000.
		Assert.Contains("CoinLabel: 800", building);
		Assert.Contains("ChicGuitarPick(Clone)/TimerText: 1m", building);

		host.RunSeconds(11f);
		string built = host.Show();
		// After 11 more seconds of run time, the fixture carries the level 01 template and no
		// level 00 garrison remains.
		Assert.Matches(@"fixture \S+ \(e_building_armysize_01\) at \d+ \d+", built);
		Assert.DoesNotContain("e_building_armysize_00", built);
		host.Quit();
	}
}

/// <summary>
/// Build-menu refusals: a second garrison past its cap, and a garrison the wallet cannot pay for.
/// The first test sets the same screen-size constants that Start sets.
/// </summary>
public class TownBuildRuleTests
{
	[Fact]
	public void ASecondGarrisonIsLockedAtItsCapWithTheGamesMessage()
	{
		GameHost host = TestGame.StartInTown("building.json");
		GameHost.SetGameConstant("SCREEN_WIDTH", Screen.width);
		GameHost.SetGameConstant("SCREEN_HEIGHT", Screen.height);
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/HUD(Clone)/BuildButton"));
		host.RunSeconds(1f);
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/BuildPopup(Clone)/Buildings/Grid/Shop_e_building_armysize_00"));
		host.RunSeconds(1f);
		Assert.True(host.Tap("UI Roots/UI Root (Gameboard)/PurchaseMenuRoot(Clone)/ContextCheckButton(Clone)"));
		host.RunSeconds(1f);

		Assert.True(host.Tap("UI Roots/UI Root (HUD)/HUD(Clone)/BuildButton"));
		host.RunSeconds(1f);
		// With one garrison built, the counter reads 1/1, so the cap has been reached.
		Assert.Contains("Shop_e_building_armysize_00/BuiltLabel: 1/1", host.Show());
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/BuildPopup(Clone)/Buildings/Grid/Shop_e_building_armysize_00"));
		host.RunSeconds(0.2f);
		// Tapping the capped card gives only the game's cap message.
		Assert.Contains("You have built all the Garrison you can.", host.Show());
		host.Quit();
	}

	[Fact]
	public void TooLittleGoldForAGarrisonOpensTheGamesOutOfResourcePopup()
	{
		GameHost host = TestGame.StartInTown("poor.json");
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/HUD(Clone)/BuildButton"));
		host.RunSeconds(1f);
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/BuildPopup(Clone)/Buildings/Grid/Shop_e_building_armysize_00"));
		host.RunSeconds(1f);
		string shortfall = host.Show();
		Assert.Contains("(OutOfResourcePopupBehavior)", shortfall);
		// The 100 gold missing, and its price in gems.
		Assert.Contains("OutOfResourcePopup(Clone)/Resource1/Label: 100", shortfall);
		Assert.Contains("OutOfResourcePopup(Clone)/BuyButton/CostLabel: 2", shortfall);
		// No placement begins, and the 100 coins are still there.
		Assert.DoesNotContain("PurchaseMenuRoot", shortfall);
		Assert.Contains("CoinLabel: 100", shortfall);
		host.Quit();
	}
}
