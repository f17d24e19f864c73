using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>The town's resources as a player meets them: producers harvested, storage caps, exchange and refills.</summary>
public class ResourceTests
{
	const string Hud = "UI Roots/UI Root (HUD)/HUD(Clone)/";

	/// <summary>Touches the fixture at the point show gives for it.</summary>
	internal static void TouchFixture(GameHost host, string entityId)
	{
		Match at = Regex.Match(host.Show(), "fixture " + entityId + @" \([^)]*\) at (\d+) (\d+)");
		Assert.True(at.Success, host.Show());
		host.Touch(new Vector2(float.Parse(at.Groups[1].Value), float.Parse(at.Groups[2].Value)));
	}

	[Fact]
	public void TouchingAFullProducerCollectsUpToTheCapAndThenShowsTheFullMessage()
	{
		GameHost host = TestGame.StartInTown("harvest.json");

		// The full farm's 500 food: the HUD counts up to it.
		TouchFixture(host, "fixture_farm");
		host.RunSeconds(2f);
		Assert.Contains(Hud + "FoodLabel: 1,000/5000", host.Show());

		// It fills again with time (a unit a second).
		host.RunSeconds(5f);
		TouchFixture(host, "fixture_farm");
		host.RunSeconds(2f);
		Assert.Matches(@"FoodLabel: 1,00[5-9]/5000", host.Show());

		// The mine's 1,000 gold meets a cap 500 away: 500 of it is collected, then the gold storage is full.
		TouchFixture(host, "fixture_coinmine");
		host.RunSeconds(2f);
		Assert.Contains(Hud + "CoinLabel: 5,000", host.Show());
		TouchFixture(host, "fixture_coinmine");
		host.RunSeconds(0.3f);
		Assert.Contains("FlyupText(Clone)/Text: Your gold storage is full! Build a vault to store more gold.", host.Show());
		Assert.Contains(Hud + "CoinLabel: 5,000", host.Show());
		host.Quit();
	}

	[Fact]
	public void AFarmBuiltCountsItsHarvestFromItsCompletionAcrossALogin()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		string url = TestGame.RunServer(Path.Combine(dir, "server"), "building.json");
		GameHost host = TestGame.StartGame(url, Path.Combine(dir, "client"));
		GameHost.SetGameConstant("SCREEN_WIDTH", Screen.width);
		GameHost.SetGameConstant("SCREEN_HEIGHT", Screen.height);
		Assert.True(host.Tap(Hud + "BuildButton"));
		host.RunSeconds(1f);
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/BuildPopup(Clone)/Buildings/Grid/Shop_e_building_foodproducer_00"), host.Show());
		host.RunSeconds(1f);
		Assert.True(host.Tap("UI Roots/UI Root (Gameboard)/PurchaseMenuRoot(Clone)/ContextCheckButton(Clone)"), host.Show());
		Assert.True(host.RunUntil(() => host.Show().Contains("(e_building_foodproducer_01)"), 10f), host.Show());
		string farm = Regex.Match(host.Show(), @"fixture (\S+) \(e_building_foodproducer_01\)").Groups[1].Value;
		double started = GameState.Map.Fixtures[farm].Harvest.LastHarvestTime;
		host.RunSeconds(3f);
		host.Quit();

		// The next login reads the time the farm started growing, not the login's.
		host = TestGame.StartGame(url, Path.Combine(dir, "client"));
		Assert.InRange(GameState.Map.Fixtures[farm].Harvest.LastHarvestTime, started - 1, started + 1);
		host.Quit();
	}

	/// <summary>
	/// The selected building's info popup (shown, closed), then its upgrade popup (shown), its upgrade started and
	/// rushed: what show printed with each popup.
	/// </summary>
	internal static string[] InfoUpgradeAndRush(GameHost host, string info, string upgrade)
	{
		const string Root = "UI Roots/UI Root (HUD)/";
		string[] shown = new string[2];
		string[] taps = { "ContextMenuRoot(Clone)/ContextInfo", info + "(Clone)/CloseButton", "ContextMenuRoot(Clone)/ContextUpgrade", upgrade + "(Clone)/UpgradeButton", "ContextMenuRoot(Clone)/ContextUpgrade", "RushPopup(Clone)/Button1" };
		for (int i = 0; i < taps.Length; i++)
		{
			Assert.True(host.Tap(Root + taps[i]), host.Show());
			host.RunSeconds(1f);
			if (i == 0 || i == 2)
			{
				shown[i / 2] = host.Show();
			}
		}
		return shown;
	}

	/// <summary>A full producer (its storage at the cap: the touches before the last show that) selected, its info and upgrade.</summary>
	[Theory]
	[InlineData("harvest.json", "fixture_coinmine", 3, "GoldMineUpgradePopup", "Gold an hour: 7,200", "Gold Mine capacity: 1,000", "e_building_coinmine_02", 3, "4,800")]
	[InlineData("farmfull.json", "fixture_farm", 2, "MaterialsGenUpgradePopup", "Food an hour: 3,600", "Farm capacity: 500", "e_building_foodproducer_02", 2, "4,300")]
	public void AProducersInfoAndUpgradeShowItsRateAndCapacityAndItsNextLevelTakesEffect(string town, string producer, int touches, string upgradePopup, string rate, string capacity, string next, double nextRate, string coins)
	{
		GameHost host = TestGame.StartInTown(town);
		for (int i = 0; i < touches; i++)
		{
			TouchFixture(host, producer);
			host.RunSeconds(1f);
		}
		string[] shown = InfoUpgradeAndRush(host, "MaterialsGenInfoPopup", upgradePopup);
		Assert.Contains("MaterialsGenInfoPopup(Clone)/RateLabel: " + rate + "\n", shown[0]);
		Assert.Contains("MaterialsGenInfoPopup(Clone)/Capacity: " + capacity + "\n", shown[0]);
		Assert.Contains(upgradePopup + "(Clone)/RateLabel: " + rate + " + ", shown[1]);
		Assert.Contains(upgradePopup + "(Clone)/Capacity: " + capacity + " + ", shown[1]);
		Assert.Contains(upgradePopup + "(Clone)/ReqLabel1: 200", shown[1]);
		Assert.Contains("fixture " + producer + " (" + next + ")", host.Show());
		Assert.Contains(Hud + "CoinLabel: " + coins + "\n", host.Show());
		Assert.Equal(nextRate, ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Map.Fixtures[producer].EntityTemplateId).GetComponent<HarvestComponent>().HarvestRate);
		host.Quit();
	}

	[Fact]
	public void AGoldVaultsInfoAndUpgradeShowItsCapacityAndItsNextLevelRaisesTheCap()
	{
		GameHost host = TestGame.StartInTown("storage.json");
		TouchFixture(host, "fixture_coinvault");
		host.RunSeconds(1f);
		string[] shown = InfoUpgradeAndRush(host, "CoinVaultInfoPopup", "CoinVaultUpgradePopup");
		Assert.Contains("CoinVaultInfoPopup(Clone)/Capacity: Gold capacity: 5,000", shown[0]);
		Assert.Contains("CoinVaultUpgradePopup(Clone)/Capacity: Gold capacity: 5,000 + 5,000", shown[1]);
		Assert.Contains("CoinVaultUpgradePopup(Clone)/ReqLabel1: 500", shown[1]);
		Assert.Contains("fixture fixture_coinvault (e_building_coinvault_02)", host.Show());
		Assert.Contains(Hud + "CoinCapLabel: Max: 15,000", host.Show());
		host.Quit();
	}

	[Fact]
	public void ACauldronsUpgradeShowsItsBestRateAndItsNextLevelBrewsMore()
	{
		GameHost host = TestGame.StartInTown("cauldron.json");
		TouchFixture(host, "fixture_cauldron");
		host.RunSeconds(1f);
		string[] shown = InfoUpgradeAndRush(host, "CauldronInfoPopup", "CauldronUpgradePopup");
		Assert.Contains("CauldronUpgradePopup(Clone)/Capacity: Food for 1,000 gold: 2,000 + 500", shown[1]);
		Assert.Contains("fixture fixture_cauldron (e_building_cauldron_02)", host.Show());
		Assert.Contains(Hud + "CoinLabel: 700", host.Show());
		OpenCauldron(host);
		Assert.Contains(Recipes + "Cauldron_e_cauldron_food_03/ItemName: Harvest Feast", host.Show());
		host.Quit();
	}

	/// <summary>
	/// A storage building raises the cap the HUD shows: the producer's harvest fills the room past the first 5,000,
	/// then the storage is full; placing another runs its OnPlace trigger (MapScene.PlaceFixture), 5,000 more room.
	/// </summary>
	[Theory]
	[InlineData("storage.json", "fixture_coinmine", "Coin", "Your vaults are full! Upgrade them to store more gold.", "e_building_coinvault_01", "e_resource_coin_capacity")]
	[InlineData("stone.json", "fixture_stonegen", "Material", "Your warehouses are full! Upgrade them to store more stone.", "e_building_upgradematerialvault_01", "e_resource_upgradematerials_capacity")]
	public void AStorageBuildingRaisesTheCapTheHudShowsAndAHarvestFillsIt(string town, string producer, string label, string full, string storage, string capacity)
	{
		GameHost host = TestGame.StartInTown(town);
		Assert.Contains(Hud + label + "CapLabel: Max: 10,000", host.Show());

		TouchFixture(host, producer);
		host.RunSeconds(2f);
		Assert.Contains(Hud + label + "Label: 10,000", host.Show());
		TouchFixture(host, producer);
		host.RunSeconds(0.3f);
		Assert.Contains("FlyupText(Clone)/Text: " + full, host.Show());

		ServiceLocator.TriggerManager.HandleTrigger(ServiceLocator.EntityTemplates.getEntityTemplateByName(storage), "OnPlace");
		host.RunSeconds(0.5f);
		Assert.Equal(15000, GameState.Player.GetResourceValue(capacity));
		host.Quit();
	}

	[Fact]
	public void StoneMissingForTrainingIsBoughtInTheFullRefillUpsellAndTheTrainingGoesOn()
	{
		GameHost host = TestGame.StartInTown("heroes.json");
		const string Training = "UI Roots/UI Root (HUD)/TrainingPopup(Clone)/";
		const string Upsell = "UI Roots/UI Root (HUD)/UpsellFullRefillPopup(Clone)/";
		TouchFixture(host, "fixture_house_str");
		host.RunSeconds(1f);
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/ContextMenuRoot(Clone)/ContextTraining"), host.Show());
		host.RunSeconds(1f);
		Assert.True(host.Tap(Training + "TrainButtonGO"));
		host.RunSeconds(1.5f);

		// Level 3 costs 200 stone, none left: the missing 200 for 4 gems (50 stone a gem).
		Assert.True(host.Tap(Training + "TrainButtonGO"));
		host.RunSeconds(0.5f);
		Assert.Contains(Upsell + "Resource1/Label: 200", host.Show());
		Assert.Contains(Upsell + "BuyButton/CostLabel: 4", host.Show());
		Assert.True(host.Tap(Upsell + "BuyButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains(Training + "CurrentLevelLabel: Level 3"), 3f), host.Show());
		Assert.Contains(Hud + "PremiumLabel: 46", host.Show());
		// The house's cap: the hero's banner in its list says so.
		Assert.Contains("HeroChiclet(Clone)/BannerLabel: Max level", host.Show());
		host.Quit();
	}

	[Fact]
	public void EnergySpentLongAgoIsBackAtLoginAndTheServerCountsItToo()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		string url = TestGame.RunServer(Path.Combine(dir, "server"), "tired.json");
		GameHost host = TestGame.StartGame(url, Path.Combine(dir, "client"));
		const string Details = "UI Roots/UI Root (HUD)/QuestDetailsNew(Clone)/";

		// 1 energy and no battle energy, their tickers in 1970: a point each regen time brings both to their caps.
		Assert.Equal(10, GameState.Player.GetResourceValue("e_resource_energy"));
		Assert.Equal(5, GameState.Player.GetResourceValue("e_resource_pvp_energy"));

		// The quest's 5 energy are spent: the server regained them as well.
		foreach (string path in new[] { Hud + "QuestButton", Details + "Sidebar/Scroll/Grid/quest_item_e_quest_wolves", Details + "Tasks/Task1/Passive/SpendButton" })
		{
			Assert.True(host.Tap(path), host.Show());
			host.RunSeconds(1.5f);
		}
		host.Quit();

		// Full until the spend, the next point is a regen time away: the next login finds the 5 left.
		host = TestGame.StartGame(url, Path.Combine(dir, "client"));
		Assert.Equal(5, GameState.Player.GetResourceValue("e_resource_energy"));
		host.Quit();
	}

	[Fact]
	public void TheResourcesShopSellsGoldForGemsAndTooFewGemsEndInTheOutOfPremiumPopup()
	{
		GameHost host = TestGame.StartInTown("town.json");
		const string Grid = "UI Roots/UI Root (HUD)/ShopPopup(Clone)/Resources/Grid/";

		// A tenth of the 5,000 gold cap for 10 gems (a gem buys 50 gold).
		Assert.True(host.Tap(Hud + "ShopButton"));
		host.RunSeconds(0.5f);
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/ShopPopup(Clone)/Tabs/Resources"));
		host.RunSeconds(0.5f);
		Assert.Contains(Grid + "Shop_e_resource_coin_refill_small/ItemDescription: Get 500 Gold", host.Show());
		Assert.Contains(Grid + "Shop_e_resource_coin_refill_small/BuyButton/ItemPrice: 10", host.Show());
		Assert.True(host.Tap(Grid + "Shop_e_resource_coin_refill_small/BuyButton"));
		host.RunSeconds(2f);
		Assert.Contains(Hud + "CoinLabel: 1,500", host.Show());
		Assert.Contains(Hud + "PremiumLabel: 40", host.Show());

		// The full refill costs 100 gems: the game asks for more.
		Assert.True(host.Tap(Hud + "ShopButton"));
		host.RunSeconds(0.5f);
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/ShopPopup(Clone)/Tabs/Resources"));
		host.RunSeconds(0.5f);
		Assert.True(host.Tap(Grid + "Shop_e_resource_coin_refill_full/BuyButton"));
		host.RunSeconds(0.5f);
		Assert.Contains("(OutOfPremiumPopup)", host.Show());
		Assert.Contains("OutOfPremiumPopup(Clone)/TitleLabel: Not enough gems", host.Show());
		Assert.Contains(Hud + "PremiumLabel: 40", host.Show());
		host.Quit();
	}

	/// <summary>Selects the cauldron and opens its recipes with its Brew button.</summary>
	static void OpenCauldron(GameHost host)
	{
		TouchFixture(host, "fixture_cauldron");
		host.RunSeconds(0.5f);
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/ContextMenuRoot(Clone)/ContextCauldron"), host.Show());
		host.RunSeconds(0.5f);
	}

	const string Recipes = "UI Roots/UI Root (HUD)/CauldronShopPopup(Clone)/ScrollPanel/";

	[Fact]
	public void TheCauldronBrewsFoodFromGoldAndATouchCollectsIt()
	{
		GameHost host = TestGame.StartInTown("cauldron.json");
		OpenCauldron(host);
		Assert.Contains(Recipes + "Cauldron_e_cauldron_food_01/ItemName: Pot of Stew", host.Show());
		Assert.Contains(Recipes + "Cauldron_e_cauldron_food_01/LineItem1/Text: 500", host.Show());

		// 500 gold pay for the brew, which takes 20 seconds.
		Assert.True(host.Tap(Recipes + "Cauldron_e_cauldron_food_01"));
		host.RunSeconds(1f);
		Assert.Contains(Hud + "CoinLabel: 500", host.Show());
		Assert.Contains("ChicGuitarPick(Clone)/TimerText:", host.Show());

		// Once brewed, a touch collects its 1,000 food.
		host.RunSeconds(20f);
		TouchFixture(host, "fixture_cauldron");
		host.RunSeconds(0.3f);
		Assert.Contains("GameboardFlyupText(Clone)/Text: 1000", host.Show());
		Assert.Equal(1500, GameState.Player.GetResourceValue("e_resource_food"));

		// Its info: the most food a recipe brews for 1,000 gold.
		for (int i = 0; i < 2 && !host.Show().Contains("ContextInfo"); i++)
		{
			TouchFixture(host, "fixture_cauldron");
			host.RunSeconds(0.5f);
		}
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/ContextMenuRoot(Clone)/ContextInfo"), host.Show());
		host.RunSeconds(0.5f);
		Assert.Contains("CauldronInfoPopup(Clone)/Capacity: Food for 1,000 gold: 2,000", host.Show());
		host.Quit();
	}

	[Fact]
	public void TooLittleGoldForABrewIsBoughtWithGemsAndTheBrewStarts()
	{
		GameHost host = TestGame.StartInTown("cauldron.json");
		OpenCauldron(host);

		// The bigger brew costs 1,500 gold: the missing 500 are offered for 10 gems (50 gold a gem).
		Assert.True(host.Tap(Recipes + "Cauldron_e_cauldron_food_02"));
		host.RunSeconds(0.5f);
		Assert.Contains("(OutOfResourcePopupBehavior)", host.Show());
		Assert.Contains("OutOfResourcePopup(Clone)/HeaderLabel: Not enough Gold", host.Show());
		Assert.Contains("OutOfResourcePopup(Clone)/Resource1/Label: 500", host.Show());
		Assert.Contains("OutOfResourcePopup(Clone)/BuyButton/CostLabel: 10", host.Show());

		// Buying them retries the brew: all 1,500 gold go into it.
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/OutOfResourcePopup(Clone)/BuyButton"));
		host.RunSeconds(1.5f);
		Assert.DoesNotContain("popup:", host.Show());
		Assert.Contains(Hud + "CoinLabel: 0", host.Show());
		Assert.Contains(Hud + "PremiumLabel: 40", host.Show());
		Assert.Equal("e_cauldron_food_02", GameState.Map.Fixtures["fixture_cauldron"].Cauldron.CurrentlyProducing);
		host.Quit();
	}

	[Fact]
	public void TheCurrencyExchangeSellsFoodForGemsAndTooFewGemsEndInTheOutOfPremiumPopup()
	{
		GameHost host = TestGame.StartInTown("town.json");
		const string Popup = "UI Roots/UI Root (HUD)/CurrencyExchangePopup(Clone)/";

		// The exchange as the developer panel opens it (DeveloperPopup.CurrencyExchange): 100 food for 2 gems.
		Assert.True(ServiceLocator.UIManager.ExchangeCurrency("e_resource_food", 100, null, null));
		host.RunSeconds(0.5f);
		Assert.Contains(Popup + "TitleLabel: Get Food", host.Show());
		Assert.Contains(Popup + "PurchaseButton/Quantity: 2", host.Show());
		Assert.True(host.Tap(Popup + "PurchaseButton"));
		host.RunSeconds(1.5f);
		Assert.Contains(Hud + "FoodLabel: 600/5000", host.Show());
		Assert.Contains(Hud + "PremiumLabel: 48", host.Show());

		// 2,600 food cost 52 gems, 4 more than are left.
		Assert.True(ServiceLocator.UIManager.ExchangeCurrency("e_resource_food", 2600, null, null));
		host.RunSeconds(0.5f);
		Assert.Contains(Popup + "PurchaseButton/Quantity: 52", host.Show());
		Assert.True(host.Tap(Popup + "PurchaseButton"));
		host.RunSeconds(0.5f);
		Assert.Contains("OutOfPremiumPopup(Clone)/TitleLabel: Not enough gems", host.Show());
		Assert.Contains(Hud + "PremiumLabel: 48", host.Show());
		host.Quit();
	}
}

/// <summary>Energy and battle energy regain a point each regeneration time, as Player.GetResourceValue computes it.</summary>
public class EnergyRegenTests : GameTest
{
	static Player PlayerWith(double energy, double energyTicker, double pvpEnergy, double pvpTicker, double energyRegen = 0)
	{
		Dictionary<string, object> wallet = new Dictionary<string, object> { { "e_resource_energy", energy }, { "e_resource_pvp_energy", pvpEnergy }, { "e_resource_energy_regen", energyRegen } };
		Dictionary<string, object> tickers = new Dictionary<string, object> { { "e_resource_energy", energyTicker }, { "e_resource_pvp_energy", pvpTicker } };
		return TestGame.LoadPlayer(new Dictionary<string, object> { { "player", new Dictionary<string, object> { { "Wallet", wallet }, { "Tickers", tickers } } } });
	}

	[Fact]
	public void EnergyRegainsAPointEachRegenTimeUpToItsCapacity()
	{
		double now = ServiceLocator.time.projectedServerTimeInMilliseconds;
		// 650 s at a point each 300 s: 2 points, and the next one 250 s away (the ticker moves on by 600 s).
		// Battle energy, a point each 600 s, stops at its capacity of 5 however long it waited.
		Player player = PlayerWith(3, now - 650000, 4, now - 3600000);

		Assert.Equal(5, player.GetResourceValue("e_resource_energy"));
		Assert.Equal(now - 50000, player.Tickers["e_resource_energy"], 0);
		Assert.Equal(5, player.GetResourceValue("e_resource_pvp_energy"));
	}

	[Fact]
	public void TheRegenResourceShortensEachPoint()
	{
		double now = ServiceLocator.time.projectedServerTimeInMilliseconds;
		// 100 s off the 300 s: 650 s give 3 points.
		Player player = PlayerWith(3, now - 650000, 5, now, 100);

		Assert.Equal(6, player.GetResourceValue("e_resource_energy"));
	}
}
