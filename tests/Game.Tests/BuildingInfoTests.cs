/*
 * Drives a started town through each building's context menu, opening its info and upgrade popups
 * and checking their labels in the text host.Show() returns. InfoUpgradeAndNextLevel takes rows of
 * fixture, popup names and expected figures, upgrades each building through
 * ResourceTests.InfoUpgradeAndRush, then reopens its info to check the next level's figure.
 * InfoUpgradeAndInfoAgain does the same for a building whose upgrade is waited out rather than
 * rushed, polling GameState.Map.Fixtures until the fixture's template changes. Every tap is
 * followed by host.RunSeconds(1f) before the next tap or read.
 */
using Xunit;

/// <summary>The heroes' buildings' and the gatehouse's info and upgrade popups, opened from their context buttons, and the next level's figures.</summary>
public class BuildingInfoTests
{
	/// <summary>
	/// Each row: the building's fixture, its info and upgrade popups, the capacity each shows and its next level. The
	/// building is upgraded and rushed, then its info shows the next level's figure.
	/// </summary>
	static void InfoUpgradeAndNextLevel(string town, params string[][] rows)
	{
		GameHost host = TestGame.StartInTown(town);
		// Row layout: [0] fixture id, [1] info popup, [2] upgrade popup, [3] info capacity, [4]
		// upgrade capacity, [5] template id after the upgrade, [6] info capacity after it. For
		// example, the hospital row reads Beds: 2, then Beds: 2 + 1, then Beds: 3.
		foreach (string[] row in rows)
		{
			ResourceTests.TouchFixture(host, row[0]);
			host.RunSeconds(1f);
			string[] shown = ResourceTests.InfoUpgradeAndRush(host, row[1], row[2]);
			// The trailing newline makes the label match whole, so Troops: 3 is not satisfied by a
			// line reading Troops: 3 +1.
			Assert.Contains(row[1] + "(Clone)/Capacity: " + row[3] + "\n", shown[0]);
			Assert.Contains(row[2] + "(Clone)/Capacity: " + row[4] + "\n", shown[1]);
			// Every row expects the upgrade popup's first requirement label to read 200.
			Assert.Contains(row[2] + "(Clone)/ReqLabel1: 200", shown[1]);
			// After the rush, the shown text names the fixture with its new template, such as
			// fixture fixture_inn (e_building_inn_02).
			Assert.Contains("fixture " + row[0] + " (" + row[5] + ")", host.Show());
			// The building is touched again so that its context menu, with ContextInfo, is up for
			// the upgraded level.
			ResourceTests.TouchFixture(host, row[0]);
			host.RunSeconds(1f);
			Assert.True(host.Tap("UI Roots/UI Root (HUD)/ContextMenuRoot(Clone)/ContextInfo"), host.Show());
			host.RunSeconds(1f);
			Assert.Contains(row[1] + "(Clone)/Capacity: " + row[6] + "\n", host.Show());
			// The info popup is closed so the next row starts without it open.
			Assert.True(host.Tap("UI Roots/UI Root (HUD)/" + row[1] + "(Clone)/CloseButton"));
			host.RunSeconds(1f);
		}
		host.Quit();
	}

	[Fact]
	public void TheInnPortalAndWarCollegeShowTheirLevelsFiguresAndTheNextLevelTakesEffect()
	{
		// The inn and recruitment rows both upgrade through RecruitUpgradePopup, and the war
		// college's +1 turns Troops: 3 into Troops: 4.
		InfoUpgradeAndNextLevel("heroes.json",
			new[] { "fixture_inn", "InnInfoPopup", "RecruitUpgradePopup", "Recruits at a time: 1", "Hero tiers unlocked: 3", "e_building_inn_02", "Recruits at a time: 2" },
			new[] { "fixture_recruitment", "RecruitInfoPopup", "RecruitUpgradePopup", "Hero tiers unlocked: 2", "Hero tiers unlocked: 3", "e_building_recruitment_02", "Hero tiers unlocked: 3" },
			new[] { "fixture_warcollege", "WarCollegeInfoPopup", "WarCollegeUpgradePopup", "Troops: 3", "Troops: 3 +1", "e_building_warcollege_02", "Troops: 4" });
	}

	/// <summary>
	/// A building of short upgrade time: its info and upgrade popups shown, the upgrade started and waited out (no rush),
	/// then its info again. Returns the three shows.
	/// </summary>
	internal static string[] InfoUpgradeAndInfoAgain(GameHost host, string fixture, string info, string upgrade, string next)
	{
		const string Root = "UI Roots/UI Root (HUD)/";
		string[] shown = new string[3];
		ResourceTests.TouchFixture(host, fixture);
		host.RunSeconds(1f);
		// Taps 0 and 2 open the info and upgrade popups, and i / 2 stores their shows in slots 0
		// and 1. Slot 2 is filled only after the upgrade lands.
		string[] taps = { "ContextMenuRoot(Clone)/ContextInfo", info + "(Clone)/CloseButton", "ContextMenuRoot(Clone)/ContextUpgrade", upgrade + "(Clone)/UpgradeButton" };
		for (int i = 0; i < taps.Length; i++)
		{
			Assert.True(host.Tap(Root + taps[i]), host.Show());
			host.RunSeconds(1f);
			if (i == 0 || i == 2)
			{
				shown[i / 2] = host.Show();
			}
		}
		// The upgrade has landed once the fixture's template id equals next; the wait gives up
		// after 5 seconds.
		Assert.True(host.RunUntil(() => GameState.Map.Fixtures[fixture].EntityTemplateId == next, 5f), host.Show());
		// A building may stay selected through its upgrade, its menu rebuilt for the next level; else it is touched again.
		host.RunSeconds(1f);
		if (!host.Tap(Root + "ContextMenuRoot(Clone)/ContextInfo"))
		{
			ResourceTests.TouchFixture(host, fixture);
			host.RunSeconds(1f);
			Assert.True(host.Tap(Root + "ContextMenuRoot(Clone)/ContextInfo"), host.Show());
		}
		host.RunSeconds(1f);
		shown[2] = host.Show();
		return shown;
	}

	[Fact]
	public void TheHouseOfStrengthShowsItsTrainingCapAndItsNextLevelRaisesIt()
	{
		GameHost host = TestGame.StartInTown("heroes.json");
		// No rush here: the helper waits the upgrade out, and the +2 on level 3 gives the level 5
		// read from shown[2].
		string[] shown = InfoUpgradeAndInfoAgain(host, "fixture_house_str", "QuartersInfoPopup", "QuartersUpgradePopup", "e_building_house_str_train_02");
		Assert.Contains("QuartersInfoPopup(Clone)/Description: Heroes of Strength train here; each level lets them train higher.\n", shown[0]);
		Assert.Contains("QuartersInfoPopup(Clone)/Capacity: Trains up to level 3\n", shown[0]);
		Assert.Contains("QuartersUpgradePopup(Clone)/Capacity: Trains up to level 3 +2\n", shown[1]);
		Assert.Contains("QuartersInfoPopup(Clone)/Capacity: Trains up to level 5\n", shown[2]);
		host.Quit();
	}

	[Fact]
	public void TheHospitalShowsItsBedsAndItsNextLevelHasMore()
	{
		// Beds go from 2, plus 1, to 3.
		InfoUpgradeAndNextLevel("heroes_hospital.json",
			new[] { "fixture_hospital", "HospitalInfoPopup", "HospitalUpgradePopup", "Beds: 2", "Beds: 2 + 1", "e_building_hospital_02", "Beds: 3" });
	}

	[Fact]
	public void TheForgeAndEnchanterShowTheirEnergyAndMaxLevelAndTheirNextLevelHasMore()
	{
		// Forge energy goes 10 + 10 = 20, and the enchanter's max level goes 2 + 1 = 3.
		InfoUpgradeAndNextLevel("gear.json",
			new[] { "fixture_forge", "ForgeInfoPopup", "ForgeUpgradePopup", "Holds 10 energy", "Holds 10 energy + 10", "e_building_forge_02", "Holds 20 energy" },
			new[] { "fixture_enchanter", "EnchantmentInfoPopup", "EnchantmentUpgradePopup", "Max enchantment level: 2", "Max enchantment level: 2 + 1", "e_building_enchantment_02", "Max enchantment level: 3" });
	}

	[Fact]
	public void TheWarehouseAndFoodVaultShowTheirCapacityAndTheirNextLevelRaisesTheCap()
	{
		// Warehouse stone capacity goes 5,000 + 5,000 = 10,000.
		InfoUpgradeAndNextLevel("vaults.json",
			new[] { "fixture_warehouse", "WarehouseInfoPopup", "WarehouseUpgradePopup", "Stone capacity: 5,000", "Stone capacity: 5,000 + 5,000", "e_building_upgradematerialvault_02", "Stone capacity: 10,000" });
		// The food vault runs on a fresh host. After the upgrade is started, a second
		// ContextUpgrade tap must bring up RushPopup, whose Button1 is tapped next.
		GameHost host = TestGame.StartInTown("vaults.json");
		ResourceTests.TouchFixture(host, "fixture_foodvault");
		host.RunSeconds(1f);
		foreach (string tap in new[] { "ContextMenuRoot(Clone)/ContextUpgrade", "FoodVaultUpgradePopup(Clone)/UpgradeButton", "ContextMenuRoot(Clone)/ContextUpgrade", "RushPopup(Clone)/Button1" })
		{
			// Only the second tap's name starts with FoodVault, so the capacity is checked while
			// the upgrade popup is open, just before its UpgradeButton is tapped.
			if (tap.StartsWith("FoodVault"))
			{
				Assert.Contains("FoodVaultUpgradePopup(Clone)/Capacity: Food capacity: 5,000 + 5,000\n", host.Show());
			}
			Assert.True(host.Tap("UI Roots/UI Root (HUD)/" + tap), host.Show());
			host.RunSeconds(1f);
		}
		// The last level has nothing to touch for (no info, no upgrade): it is on the board but not in show's list.
		Assert.True(host.RunUntil(() => GameState.Map.Fixtures["fixture_foodvault"].EntityTemplateId == "e_building_foodcapacity_02", 5f), host.Show());
		Assert.Contains("FoodCapLabel: Max: 15,000", host.Show());
		host.Quit();
	}

	[Fact]
	public void TheGatehouseShowsItsStructureAndSlotsAndItsNextLevelHasMore()
	{
		GameHost host = TestGame.StartInTown("gatehouse.json");
		ResourceTests.TouchFixture(host, "fixture_gatehouse");
		host.RunSeconds(1f);
		// The gatehouse takes the same info, upgrade and rush route as the rows above, then its
		// info is reopened for the level 2 figures.
		string[] shown = ResourceTests.InfoUpgradeAndRush(host, "GatehouseInfoPopup", "GatehouseUpgradePopup");
		Assert.Contains("GatehouseInfoPopup(Clone)/StructureLabel: Structure: 100\n", shown[0]);
		Assert.Contains("GatehouseInfoPopup(Clone)/MaxTroopsGO/MaxTroopsLabel: Troop slots: 1\n", shown[0]);
		Assert.Contains("GatehouseUpgradePopup(Clone)/StructureRootContainerGO/StructureLabel: Structure: 100 + 100\n", shown[1]);
		Assert.Contains("GatehouseUpgradePopup(Clone)/MaxTroopsGO/MaxTroopsLabel: Troop slots: 1 + 1\n", shown[1]);
		Assert.Contains("GatehouseUpgradePopup(Clone)/MaxGeneralSlotsGO/MaxGeneralLabel: Leader slots: 1\n", shown[1]);
		Assert.Contains("fixture fixture_gatehouse (e_building_gatehouse_02)", host.Show());
		ResourceTests.TouchFixture(host, "fixture_gatehouse");
		host.RunSeconds(1f);
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/ContextMenuRoot(Clone)/ContextInfo"), host.Show());
		host.RunSeconds(1f);
		string info = host.Show();
		// Structure 100 + 100 and troop slots 1 + 1 give the 200 and 2 read here.
		Assert.Contains("GatehouseInfoPopup(Clone)/StructureLabel: Structure: 200\n", info);
		Assert.Contains("GatehouseInfoPopup(Clone)/MaxTroopsGO/MaxTroopsLabel: Troop slots: 2\n", info);
		host.Quit();
	}
}
