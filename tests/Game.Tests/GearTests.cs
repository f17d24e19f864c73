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
		Assert.True(host.Tap(Hud + path), path + "\n" + host.Show());
		host.RunSeconds(wait);
		string screen = host.Show();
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

	[Fact]
	public void TheHelmCraftedFromItsRecipeIsEquippedOnTheFighterAndRaisesHisStrength()
	{
		GameHost host = TestGame.StartInTown("gear.json");
		OpenDetails(host, "New Game Object#2/e_hero_fighter_male");
		Step(host, "HeroDetailsPopup(Clone)/RightContainer/Gear0/Button", 1f, "GearStatsPanel(Clone)/StockLabel: In stock: 0");
		Step(host, "GearStatsPanel(Clone)/EquipButton", 1f,
			"GearRecipePanel(Clone)/CraftCostLabel: Cost: 200 gold", "GearRecipePanel(Clone)/CraftSlots/Slot0/CountLabel: 3/2");
		string crafted = Step(host, "GearRecipePanel(Clone)/Button", 3f,
			"GearStatsPanel(Clone)/StockLabel: In stock: 1", "HUD(Clone)/CoinLabel: 800");
		Assert.DoesNotContain("(GearRecipePanel)", crafted);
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
		Step(host, "HeroDetailsPopup(Clone)/RightContainer/PromoteButton", 5f, "PromoteSuccessPopup(Clone)/TitleLabel: Hero Promoted!",
			"StatsRoot/Power0: 24", "StatsRoot/Power1: 26", "RefundedEnchantmentMaterialRoot/Label: 5 enchantment shards were refunded.");
		host.Quit();
	}

	[Fact]
	public void TheMagiciansHoodIsEnchantedWithAnIngotGivenUpForTheMissingShardsAndACatalyst()
	{
		GameHost host = TestGame.StartInTown("gear.json");
		// A hero walking past the enchanter may take the touch: touched again until the enchanter's menu shows.
		Assert.True(host.RunUntil(() =>
		{
			host.Touch(new Vector2(1007, 438));
			host.RunSeconds(0.5f);
			return host.Show().Contains("ContextMenuRoot(Clone)/ContextEnchantment");
		}, 10f), host.Show());
		Step(host, "ContextMenuRoot(Clone)/ContextEnchantment", 2f, "EnchantmentPopup(Clone)/HeroNameLabel: Milo Vane");
		const string popup = "EnchantGearPopup(Clone)/";
		Step(host, "EnchantmentPopup(Clone)/CenterContainer/Gear0/Button", 2f,
			popup + "EnchantmentMaterialNeededLabel: 15/20", popup + "SuccessChanceLabel: Success chance: 50%");
		Step(host, popup + "EnchantGearButtonRoot/EnchantButton", 0.5f, "FlyupText(Clone)/Text: You need more enchantment shards.");

		Step(host, popup + "InventoryPanel/Inventory/Grid/New Game Object/EnchantGearScrollViewItem(Clone)", 1f,
			popup + "EnchantmentMaterialNeededLabel: 20/20", "EnchantGearScrollViewItem(Clone)/ItemQuantityLabel: x2");
		Step(host, popup + "CatalystModifierRoot/CatalystPlus", 1f, "EnchantmentModifierItem(Clone)#2/Title: Catalyst");
		Step(host, "EnchantmentModifierPopup(Clone)/Scroll/Grid/EnchantmentModifierItem(Clone)#2", 1f, popup + "SuccessChanceLabel: Success chance: 100%");
		Step(host, popup + "EnchantGearButtonRoot/EnchantButton", 3f,
			"FlyupText(Clone)/Text: Gear enchanted!", popup + "EnchantmentMaterialNeededLabel: This gear is fully enchanted.", popup + "EnchantmentMaterialOwnedLabel: 0");
		host.Quit();
	}
}
