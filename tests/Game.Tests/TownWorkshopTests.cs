using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The statue workshop: a statue base bought with shards, placed, its statue rolled and raised; the workshop's upgrade
/// opens the next tier.
/// </summary>
public class TownWorkshopTests
{
	const string Hud = "UI Roots/UI Root (HUD)/";
	const string Shelf = Hud + "StatueWorkshopPopup(Clone)/ScrollRoot/ScrollPanel/";

	/// <summary>The workshop's shop opened from its context button, on its blue (rarity 01) shelf.</summary>
	static void OpenBlueShelf(GameHost host)
	{
		ResourceTests.TouchFixture(host, "fixture_workshop");
		host.RunSeconds(1f);
		foreach (string button in new[] { "ContextMenuRoot(Clone)/ContextStoreFront", "StatueWorkshopPopup(Clone)/Type1Button" })
		{
			Assert.True(host.Tap(Hud + button), host.Show());
			host.RunSeconds(1f);
		}
	}

	[Fact]
	public void AStatueBaseBoughtWithShardsIsPlacedAndRaisedIntoTheStatueItRolls()
	{
		GameHost host = TestGame.StartInTown("workshop.json");
		OpenBlueShelf(host);
		Assert.Contains(Shelf + "e_building_statue_01_tier1/ShopItemTitle: Common Statue", host.Show());
		Assert.Contains(Shelf + "e_building_statue_01_tier1/QuantityLabel: 5", host.Show());
		Assert.True(host.Tap(Shelf + "e_building_statue_01_tier1"));
		host.RunSeconds(1f);
		Assert.True(host.Tap("UI Roots/UI Root (Gameboard)/PurchaseMenuRoot(Clone)/ContextCheckButton(Clone)"), host.Show());
		host.RunSeconds(1f);
		Assert.Equal(1, GameState.Player.GetResourceValue("e_resource_statue_01_tier1"));

		// The base's touch rolls its statue; the answer comes before the popup has faded in, so the reveal waits for
		// the popup opened again (the statue rolled is kept on the base).
		Match statueBase = Regex.Match(host.Show(), @"fixture (\S+) \(e_building_statue_01_tier1\) at (\d+) (\d+)");
		Assert.True(statueBase.Success, host.Show());
		Vector2 point = new Vector2(float.Parse(statueBase.Groups[2].Value), float.Parse(statueBase.Groups[3].Value));
		host.Touch(point);
		host.RunSeconds(2f);
		Assert.True(host.Tap(Hud + "StatueCreatedPopup(Clone)/CloseButton"), host.Show());
		host.RunSeconds(1f);
		host.Touch(point);
		host.RunSeconds(1f);
		string created = host.Show();
		Assert.Contains("StatueCreatedPopup(Clone)/HeaderLabel: A Common Statue is ready!", created);
		Assert.Contains("StatueCreatedPopup(Clone)/CreatedDescriptionLabel: +10% Strength for your attacking heroes", created);
		Assert.True(host.Tap(Hud + "StatueCreatedPopup(Clone)/CreatedPlaceButton"));
		host.RunSeconds(1f);
		string raised = host.Show();
		Assert.Contains("(e_building_statue_01_tier1_attack_str) at " + point.x + " " + point.y, raised);
		Assert.DoesNotContain("(e_building_statue_01_tier1)", raised);
		host.Quit();
	}

	[Fact]
	public void TheWorkshopsUpgradeOpensTheNextTierOfStatues()
	{
		GameHost host = TestGame.StartInTown("workshop.json");
		OpenBlueShelf(host);
		Assert.True(host.Tap(Shelf + "e_building_statue_01_tier2"));
		host.RunSeconds(1f);
		Assert.Contains("FlyupText(Clone)/Text: Requires a level 2 Statue Workshop", host.Show());
		// Closed, the shop leaves the workshop selected.
		Assert.True(host.Tap(Hud + "StatueWorkshopPopup(Clone)/CloseButton"));
		host.RunSeconds(1f);
		Assert.True(host.Tap(Hud + "ContextMenuRoot(Clone)/ContextUpgrade"), host.Show());
		host.RunSeconds(1f);
		Assert.Contains("StatueWorkshopUpgradePopup(Clone)/AttackUnitUpgradeLabel: Each level of the workshop lets you build statues of a higher tier.", host.Show());
		foreach (string button in new[] { "StatueWorkshopUpgradePopup(Clone)/UpgradeButton", "ContextMenuRoot(Clone)/ContextUpgrade", "RushPopup(Clone)/Button1" })
		{
			Assert.True(host.Tap(Hud + button), host.Show());
			host.RunSeconds(1f);
		}
		Assert.Contains("fixture fixture_workshop (e_building_statueworkshop_02)", host.Show());

		// The fine statue is no longer locked: only its shards are missing.
		OpenBlueShelf(host);
		Assert.True(host.Tap(Shelf + "e_building_statue_01_tier2"));
		host.RunSeconds(1f);
		Assert.Contains("FlyupText(Clone)/Text: You need more statue shards.", host.Show());
		host.Quit();
	}
}
