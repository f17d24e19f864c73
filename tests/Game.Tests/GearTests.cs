using Xunit;

/// <summary>Gear as a player makes and wears it, from the heroes' town with three iron ingots in the inventory (gear.json).</summary>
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

	/// <summary>The fighter's details and the panel of his first gear slot (the helm).</summary>
	static void OpenHelm(GameHost host, params string[] expected)
	{
		Step(host, "HUD(Clone)/HeroesButton", 2f);
		Step(host, "YourHeroesPopup(Clone)/Scroll/Grid/New Game Object/e_hero_fighter_male", 2f);
		Step(host, "HeroDetailsPopup(Clone)/RightContainer/Gear0/Button", 1f, expected);
	}

	[Fact]
	public void TheHelmCraftedFromItsRecipeIsEquippedOnTheFighterAndRaisesHisStrength()
	{
		GameHost host = TestGame.StartInTown("gear.json");
		OpenHelm(host, "GearStatsPanel(Clone)/StockLabel: In stock: 0");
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
}
