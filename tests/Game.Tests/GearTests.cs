/*
 * Plays the gear features through the HUD in a town loaded from the gear fixture: crafting and
 * equipping a helm, promoting a hero, enchanting with extra material and a catalyst, and lab
 * research and upgrade. Step is the basic move: it taps a path under the HUD root, waits a fixed
 * time, checks texts on one snapshot of the screen and returns that snapshot. OpenDetails and
 * OpenBuilding chain Steps to reach a hero's details or a building's context menu. OpenBuilding
 * repeats the touch for up to ten seconds until the wanted button is on screen.
 */
using UnityEngine;
using Xunit;

/// <summary>Gear as a player makes and wears it, from the heroes' town with an enchanter, iron ingots, a catalyst and the magician
/// in his enchanted hood (gear.json).</summary>
public class GearTests
{
	const string Hud = "UI Roots/UI Root (HUD)/";

	/// <summary>Taps the path, lets the game run and finds each expected text on the screen; returns the screen.</summary>
	static string Step(GameHost host, string path, float wait, params string[] expected)
	{
		// On failure the message shows the path and the whole screen, so it is clear what was
		// there instead.
		Assert.True(host.Tap(Hud + path), path + "\n" + host.Show());
		host.RunSeconds(wait);
		string screen = host.Show();
		// Every expected text is checked against the same snapshot, taken after the wait.
		foreach (string text in expected)
		{
			Assert.Contains(text, screen);
		}
		return screen;
	}

	/// <summary>The hero's details from the HUD's list (the magician, stronger in his hood, is listed first).</summary>
	static void OpenDetails(GameHost host, string row)
	{
		Step(host, "HUD(Clone)/HeroesButton", 2f);
		Step(host, "YourHeroesPopup(Clone)/Scroll/Grid/" + row, 2f);
	}

	/// <summary>Touches the building until its menu shows the button (a hero walking past may take the touch), then taps it.</summary>
	static void OpenBuilding(GameHost host, Vector2 point, string button, float wait, params string[] expected)
	{
		// Each try touches, runs half a second and looks for the button; RunUntil repeats this for
		// up to 10 seconds.
		Assert.True(host.RunUntil(() =>
		{
			host.Touch(point);
			host.RunSeconds(0.5f);
			return host.Show().Contains("ContextMenuRoot(Clone)/" + button);
		}, 10f), host.Show());
		// The button is tapped through Step, so the wait and the expected texts apply to what it
		// opens.
		Step(host, "ContextMenuRoot(Clone)/" + button, wait, expected);
	}

	[Fact]
	public void TheForgeTellsItsEnergyAndTheHelmCraftedFromItsRecipeIsEquippedOnTheFighterAndRaisesHisStrength()
	{
		GameHost host = TestGame.StartInTown("gear.json");
		OpenBuilding(host, new Vector2(301, 74), "ContextInfo", 2f, "ForgeInfoPopup(Clone)/RateLabel: Energy: 36 an hour", "ForgeInfoPopup(Clone)/Capacity: Holds 10 energy");
		Step(host, "ForgeInfoPopup(Clone)/CloseButton", 1f);
		OpenDetails(host, "New Game Object#2/e_hero_fighter_male");
		// With none in stock, the gear's stats panel reads 0.
		Step(host, "HeroDetailsPopup(Clone)/RightContainer/Gear0/Button", 1f, "GearStatsPanel(Clone)/StockLabel: In stock: 0");
		// Its Equip button then opens the recipe, which asks 200 gold and 2 of a material the town
		// has 3 of.
		Step(host, "GearStatsPanel(Clone)/EquipButton", 1f,
			"GearRecipePanel(Clone)/CraftCostLabel: Cost: 200 gold", "GearRecipePanel(Clone)/CraftSlots/Slot0/CountLabel: 3/2");
		// Crafting leaves 800 gold, puts one helm in stock and closes the recipe panel.
		string crafted = Step(host, "GearRecipePanel(Clone)/Button", 3f,
			"GearStatsPanel(Clone)/StockLabel: In stock: 1", "HUD(Clone)/CoinLabel: 800");
		Assert.DoesNotContain("(GearRecipePanel)", crafted);
		// Equipping closes the stats panel and raises stat 3 to 16 and power to 26.
		string equipped = Step(host, "GearStatsPanel(Clone)/EquipButton", 3f,
			"HeroDetailsPopup(Clone)/SideBar/StatsPanel/Stat3: 16", "HeroDetailsPopup(Clone)/CenterContainer/PowerLabel: Power 26");
		Assert.DoesNotContain("(GearStatsPanel)", equipped);
		host.Quit();
	}

	[Fact]
	public void PromotingTheMagicianInHisHoodKeepsItsIntellectAndRefundsHalfOfItsEnchantment()
	{
		GameHost host = TestGame.StartInTown("gear.json");
		OpenDetails(host, "New Game Object/e_hero_magician_male");
		// Promotion shows power going from 24 to 26 and refunds 5 shards for the hood's
		// enchantment.
		Step(host, "HeroDetailsPopup(Clone)/RightContainer/PromoteButton", 5f, "PromoteSuccessPopup(Clone)/TitleLabel: Hero Promoted!",
			"StatsRoot/Power0: 24", "StatsRoot/Power1: 26", "RefundedEnchantmentMaterialRoot/Label: 5 enchantment shards were refunded.");
		host.Quit();
	}

	[Fact]
	public void TheEnchanterTellsItsMaxLevelAndTheMagiciansHoodIsEnchantedWithAnIngotGivenUpForTheMissingShardsAndACatalyst()
	{
		GameHost host = TestGame.StartInTown("gear.json");
		Vector2 enchanter = new Vector2(1007, 438);
		// The same point opens both the info and the enchanting menu.
		OpenBuilding(host, enchanter, "ContextInfo", 2f, "EnchantmentInfoPopup(Clone)/Capacity: Max enchantment level: 2");
		Step(host, "EnchantmentInfoPopup(Clone)/CloseButton", 1f);
		OpenBuilding(host, enchanter, "ContextEnchantment", 2f, "EnchantmentPopup(Clone)/HeroNameLabel: Milo Vane");
		const string popup = "EnchantGearPopup(Clone)/";
		// The hood starts with 15 of the 20 shards it needs and a 50% chance.
		Step(host, "EnchantmentPopup(Clone)/CenterContainer/Gear0/Button", 2f,
			popup + "EnchantmentMaterialNeededLabel: 15/20", popup + "SuccessChanceLabel: Success chance: 50%");
		// Enchanting while short of shards is refused with a flyup.
		Step(host, popup + "EnchantGearButtonRoot/EnchantButton", 0.5f, "FlyupText(Clone)/Text: You need more enchantment shards.");

		// Giving up the inventory item fills the shards to 20/20, and the item's row then reads
		// x2.
		Step(host, popup + "InventoryPanel/Inventory/Grid/New Game Object/EnchantGearScrollViewItem(Clone)", 1f,
			popup + "EnchantmentMaterialNeededLabel: 20/20", "EnchantGearScrollViewItem(Clone)/ItemQuantityLabel: x2");
		Step(host, popup + "CatalystModifierRoot/CatalystPlus", 1f, "EnchantmentModifierItem(Clone)/Title: Catalyst");
		// The catalyst, the second modifier in the list, raises the chance from 50% to 100%.
		Step(host, "EnchantmentModifierPopup(Clone)/Scroll/Grid/EnchantmentModifierItem(Clone)#2", 1f, popup + "SuccessChanceLabel: Success chance: 100%");
		// With a sure chance the enchant succeeds, the hood is fully enchanted and no shards
		// remain.
		Step(host, popup + "EnchantGearButtonRoot/EnchantButton", 3f,
			"FlyupText(Clone)/Text: Gear enchanted!", popup + "EnchantmentMaterialNeededLabel: This gear is fully enchanted.", popup + "EnchantmentMaterialOwnedLabel: 0");
		host.Quit();
	}

	[Fact]
	public void ResearchInTheLabPaysItsStoneAndRaisesTheGolemsLevelWhenItsTimeHasRunThenTheLabIsUpgraded()
	{
		GameHost host = TestGame.StartInTown("gear.json");
		Vector2 lab = new Vector2(1131, 74);
		const string popup = "LabPopup(Clone)/";
		// Shows the research at level 1 before it starts.
		OpenBuilding(host, lab, "ContextResearchContainer", 2f, popup + "ResearchOptionsGO/Scroll/Grid/e_research_pvp_01/EnabledLevel: Level 1");
		Step(host, popup + "ResearchOptionsGO/Scroll/Grid/e_research_pvp_01", 1f, popup + "CreatureDetailsGO/StrengthLabel: Strength 10",
			popup + "CreatureDetailsGO/NextStrengthLabel: +4", popup + "CreatureDetailsGO/UpgradeRootGO/Cost1Label: 50");
		// Starting the research pays 50 stone, leaving 50, and closes the research popup.
		string started = Step(host, popup + "CreatureDetailsGO/UpgradeRootGO/UpgradeButton", 2f, "HUD(Clone)/MaterialLabel: 50");
		Assert.DoesNotContain("(PVPResearchPopup)", started);

		// Four seconds lets the research time run out before the lab is opened again.
		host.RunSeconds(4f);
		// Researched to the troop's top level: the details open showing it, with no upgrade.
		OpenBuilding(host, lab, "ContextResearchContainer", 2f, popup + "ResearchOptionsGO/Scroll/Grid/e_research_pvp_01/DisabledLevel: Level 2",
			"e_research_pvp_01/ErrorText: Max");
		Step(host, popup + "ResearchOptionsGO/Scroll/Grid/e_research_pvp_01", 1f, popup + "CreatureDetailsGO/UpgradeLockedGO: Max");
		Step(host, popup + "CloseButton", 1f);

		// The lab's upgrade to level 2 asks 300 gold.
		OpenBuilding(host, lab, "ContextUpgrade", 2f, "LabUpgradePopup(Clone)/Title: Upgrade to Level 2",
			"LabUpgradePopup(Clone)/AttackUnitUpgradeLabel: Research levels", "LabUpgradePopup(Clone)/ReqLabel1: 300");
		// Paying leaves 700 gold, and while the lab upgrades, the menu's upgrade button reads
		// Rush.
		string upgrading = Step(host, "LabUpgradePopup(Clone)/UpgradeButton", 1f, "HUD(Clone)/CoinLabel: 700", "ContextMenuRoot(Clone)/ContextUpgrade/Text: Rush");
		Assert.DoesNotContain("ContextInfo", upgrading); // a lab offers no Info
		host.Quit();
	}
}
