/*
 * Plays the hero features through the HUD, each test starting a town from a fixture file and
 * quitting at its end. It covers recruiting at the portal and placing the recruit from the inn;
 * the hero list and details (rename, sell, evolve, train, traits); the hospital's beds, priority
 * and rushes; the war college; the house of strength; and the info popups. The helpers are small:
 * FixturePoint reads a fixture's screen point from Show, Tap and ContextButton tap and then let
 * the game run, and Shows checks several texts on one snapshot. Checks read the printed screen,
 * except HospitalList and one residents check, which read game objects and state directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The heroes' jobs as a player does them, from a town with a portal, an inn (where recruits swear the oath) and two heroes (heroes.json).</summary>
public class HeroTests
{
	const string Hud = "UI Roots/UI Root (HUD)/";

	/// <summary>The point show gives for the fixture.</summary>
	static Vector2 FixturePoint(GameHost host, string fixture)
	{
		// The fixture name goes into the pattern unescaped; groups 1 and 2 are the x and y Show
		// prints for it.
		Match match = Regex.Match(host.Show(), "fixture " + fixture + @" \([^)]*\) at (\d+) (\d+)");
		// Fails with the whole screen when the fixture isn't listed.
		Assert.True(match.Success, host.Show());
		return new Vector2(float.Parse(match.Groups[1].Value), float.Parse(match.Groups[2].Value));
	}

	/// <summary>
	/// Waits half a second by default; callers pass 0 to tap again without letting the game run.
	/// </summary>
	static void Tap(GameHost host, string path, float wait = 0.5f)
	{
		Assert.True(host.Tap(path), path + "\n" + host.Show());
		host.RunSeconds(wait);
	}

	/// <summary>What one show prints holds each of the texts.</summary>
	static void Shows(GameHost host, params string[] texts)
	{
		// One read means all texts must be on the same frame.
		string show = host.Show();
		foreach (string text in texts)
		{
			Assert.Contains(text, show);
		}
	}

	/// <summary>The fixture touched and its context menu's button tapped.</summary>
	static void ContextButton(GameHost host, string fixture, string button, float wait = 1f)
	{
		// Touches the fixture and runs half a second so its context menu opens before the button
		// is tapped.
		host.Touch(FixturePoint(host, fixture));
		host.RunSeconds(0.5f);
		Tap(host, Hud + "ContextMenuRoot(Clone)/" + button, wait);
	}

	/// <summary>The portal's Recruit button, the two heroes picked in its popup and sent.</summary>
	static void SendTwoHeroes(GameHost host)
	{
		ContextButton(host, "fixture_recruitment", "ContextRecruitment");
		string popup = Hud + "BuildingRecruitPopup(Clone)/";
		// Both heroes are selected, and the outcome must read 2 possible heroes before the submit.
		Tap(host, popup + "HeroSelect/Scroll/Grid/QuestHero_e_hero_fighter_male", 0f);
		Tap(host, popup + "HeroSelect/Scroll/Grid/QuestHero_e_hero_magician_male", 1f);
		Assert.Contains("BuildingRecruitPopup(Clone)/OutcomeLabel: Possible heroes: 2", host.Show());
		Tap(host, popup + "SubmitButton", 1f);
	}

	[Fact]
	public void TwoHeroesSentToThePortalRecruitAHeroWhoSwearsTheOathAndJoinsTheTown()
	{
		GameHost host = TestGame.StartInTown("heroes.json");
		SendTwoHeroes(host);
		// The server's recruit counts down on the portal.
		Assert.Contains("ChicGuitarPick(Clone)/TimerText: ", host.Show());

		// After the countdown, touching the portal claims the recruit. Its class varies, so the
		// title is matched as either fighter or magician.
		host.RunSeconds(3f);
		host.Touch(FixturePoint(host, "fixture_recruitment"));
		host.RunSeconds(3f);
		string claim = host.Show();
		Assert.Matches(@"RecruitSuccessPopup\(Clone\)/TitleText: A (Fighter|Magician) answers the call!", claim);
		Tap(host, Hud + "RecruitSuccessPopup(Clone)/ProcessButton", 4f);

		host.Touch(FixturePoint(host, "fixture_inn"));
		host.RunSeconds(3f);
		// Touching the inn first opens its own popup, which is closed to reach the naming step.
		Tap(host, Hud + "HouseOfXPopup(Clone)/CloseButton", 3f);
		// Naming and processing places the recruit, taking the population from 2 to 3 of 5.
		Assert.True(host.Type(Hud + "ProcessingPopup(Clone)/NameField Zed Arrow"), host.Show());
		Tap(host, Hud + "ProcessingPopup(Clone)/ProcessButton", 1f);
		string placed = host.Show();
		Assert.Matches(@"FlyupText\(Clone\)/Text: The (Fighter|Magician) joined your town!", placed);
		Assert.Contains("HUD(Clone)/PopulationLabel: 3/5", placed);
		host.Quit();
	}

	[Fact]
	public void YourHeroesListsTheHeroesWhoseDetailsRenameOneAndSellAnother()
	{
		GameHost host = TestGame.StartInTown("heroes.json");
		Tap(host, Hud + "HUD(Clone)/HeroesButton", 2f);
		string list = host.Show();
		// Each hero row shows its name and level labels.
		Assert.Contains("YourHeroesPopup(Clone)/Scroll/Grid/New Game Object/e_hero_fighter_male/NameLabel: Aldo Brand", list);
		Assert.Contains("YourHeroesPopup(Clone)/Scroll/Grid/New Game Object/e_hero_magician_male/LevelLabel: Level 1 Magician", list);
		// Show lists the same-named rows in the order Name#N counts them.
		Assert.True(list.IndexOf("e_hero_fighter_male/NameLabel") < list.IndexOf("e_hero_magician_male/NameLabel"), list);

		string details = Hud + "HeroDetailsPopup(Clone)/";
		// Opens the fighter's details, where stat 3 reads 14.
		Tap(host, Hud + "YourHeroesPopup(Clone)/Scroll/Grid/New Game Object#1/e_hero_fighter_male", 2f);
		Assert.Contains("HeroDetailsPopup(Clone)/CenterContainer/NameLabel: Aldo Brand - Fighter", host.Show());
		Assert.Contains("HeroDetailsPopup(Clone)/SideBar/StatsPanel/Stat3: 14", host.Show());
		// Typing into the rename field changes the name at once, with a flyup.
		Tap(host, details + "CenterContainer/RenameButton");
		Assert.True(host.Type(details + "CenterContainer/RenameField Merlo Quill"), host.Show());
		host.RunSeconds(0.5f);
		Assert.Contains("HeroDetailsPopup(Clone)/CenterContainer/NameLabel: Merlo Quill - Fighter", host.Show());
		Assert.Contains("FlyupText(Clone)/Text: Your hero's name was changed.", host.Show());

		// The right arrow moves the details to the next hero, the magician.
		Tap(host, details + "RightArrow", 1f);
		Assert.Contains("HeroDetailsPopup(Clone)/CenterContainer/NameLabel: Milo Vane - Magician", host.Show());
		// Selling the magician pays 100 gold: coins reach 1,100, the population falls from 2/5 to
		// 1/5, and the magician's row is gone.
		Tap(host, details + "CenterContainer/SellButton", 1f);
		Assert.Contains("DefaultPopup(Clone)/BodyLabel: Sell the Magician for 100 Gold?", host.Show());
		Tap(host, Hud + "DefaultPopup(Clone)/Button1", 2f);
		string sold = host.Show();
		Assert.Contains("HUD(Clone)/CoinLabel: 1,100", sold);
		Assert.Contains("HUD(Clone)/PopulationLabel: 1/5", sold);
		Assert.DoesNotContain("e_hero_magician_male", sold);
		host.Quit();
	}

	/// <summary>The HUD's Heroes button and the first hero's details (the fighter).</summary>
	static void OpenFighterDetails(GameHost host)
	{
		Tap(host, Hud + "HUD(Clone)/HeroesButton", 2f);
		Tap(host, Hud + "YourHeroesPopup(Clone)/Scroll/Grid/New Game Object/e_hero_fighter_male", 2f);
	}

	[Fact]
	public void EvolvingAHeroPaysItsCoinsAndShowsTheNewStatGrowth()
	{
		GameHost host = TestGame.StartInTown("heroes.json");
		OpenFighterDetails(host);
		// The progress reads 1000 against a cost of 500. Evolving takes the 500, leaving 500
		// coins, and the label turns to Max.
		Assert.Contains("HeroDetailsPopup(Clone)/CenterContainer/EvolveProgressLabel: 1000/500", host.Show());
		Tap(host, Hud + "HeroDetailsPopup(Clone)/CenterContainer/EvolveButton", 4f);
		string evolved = host.Show();
		Assert.Contains("EvolveSuccessPopup(Clone)/TitleLabel: Hero Evolved!", evolved);
		// The new strength growth shows as 3.00.
		Assert.Contains("EvolveSuccessPopup(Clone)/StatsRoot/Strength1: 3.00", evolved);
		Assert.Contains("HeroDetailsPopup(Clone)/CenterContainer/EvolveProgressLabel: Max", evolved);
		Tap(host, Hud + "EvolveSuccessPopup(Clone)/CloseButton", 1f);
		Assert.Contains("HUD(Clone)/CoinLabel: 500", host.Show());
		host.Quit();
	}

	[Fact]
	public void AFullPopulationKeepsTheOathTakerOutAndTooFewCoinsKeepATraitFromRising()
	{
		// heroes_full has two heroes on two places and an oath taker waiting.
		GameHost host = TestGame.StartInTown("heroes_full.json");
		host.Touch(FixturePoint(host, "fixture_inn"));
		host.RunSeconds(3f);
		Tap(host, Hud + "HouseOfXPopup(Clone)/CloseButton", 2f);
		string full = host.Show();
		// 3/2 counts the waiting recruit along with the two heroes: after one hero is sold the HUD
		// shows 1/2, and placing the recruit makes 2/2.
		Assert.Contains("ProcessingPopup(Clone)/PopulationRoot/PopulationText: 3/2", full);
		Assert.Contains("ProcessingPopup(Clone)/PopulationRoot/PopulationMaxText: Your town has no room for more heroes.", full);
		// Passes if Process can't be tapped or, if it can, the population doesn't reach 3/2.
		Assert.False(host.Tap(Hud + "ProcessingPopup(Clone)/ProcessButton") && host.Show().Contains("PopulationLabel: 3/2"), host.Show());
		Tap(host, Hud + "ProcessingPopup(Clone)/CloseButton", 1f);

		OpenFighterDetails(host);
		// Raising trait 1 asks more gold than the town has, so the out-of-resource popup opens and
		// the trait stays at level 1.
		Assert.Contains("HeroDetailsPopup(Clone)/SideBar/TraitsPanel/Item1/ProgressLabel: 150", host.Show());
		Tap(host, Hud + "HeroDetailsPopup(Clone)/SideBar/TraitsPanel/Item1/UpgradeButton", 1f);
		// The game's message for the missing gold: its out-of-resource popup, offering the rest for gems.
		Assert.Contains("OutOfResourcePopup(Clone)/HeaderLabel: Not enough Gold!", host.Show());
		Assert.Contains("HeroDetailsPopup(Clone)/SideBar/TraitsPanel/Item1/LevelLabel: Level 1", host.Show());
		host.Quit();
	}

	[Fact]
	public void AHeroSoldMakesRoomForTheOathTakerWhoIsPlacedOnlyWithAName()
	{
		GameHost host = TestGame.StartInTown("heroes_full.json");
		OpenFighterDetails(host);
		// Selling the fighter frees a place, leaving 1/2.
		Tap(host, Hud + "HeroDetailsPopup(Clone)/CenterContainer/SellButton");
		Tap(host, Hud + "DefaultPopup(Clone)/Button1", 1f);
		Assert.Contains(Hud + "HUD(Clone)/PopulationLabel: 1/2", host.Show());
		Tap(host, Hud + "YourHeroesPopup(Clone)/CloseButton");

		host.Touch(FixturePoint(host, "fixture_inn"));
		host.RunSeconds(3f);
		Tap(host, Hud + "HouseOfXPopup(Clone)/CloseButton", 2f);
		string processing = Hud + "ProcessingPopup(Clone)/";
		// An empty name is refused with a flyup, and the recruit's popup stays open.
		Assert.True(host.Type(processing + "NameField "), host.Show());
		Tap(host, processing + "ProcessButton");
		Assert.Contains("FlyupText(Clone)/Text: Enter a name", host.Show());
		Assert.Contains("(RecruitSuccessPopup)", host.Show());

		// With a name, the rogue is placed and the population fills to 2/2.
		Assert.True(host.Type(processing + "NameField Zed Arrow"), host.Show());
		Tap(host, processing + "ProcessButton", 1f);
		Assert.Contains("FlyupText(Clone)/Text: The Rogue joined your town!", host.Show());
		Assert.Contains(Hud + "HUD(Clone)/PopulationLabel: 2/2", host.Show());
		host.Quit();
	}

	[Fact]
	public void AnEmptyNameIsRefusedWithTheGamesMessage()
	{
		GameHost host = TestGame.StartInTown("heroes.json");
		OpenFighterDetails(host);
		string details = Hud + "HeroDetailsPopup(Clone)/CenterContainer/";
		Tap(host, details + "RenameButton");
		// A blank name is refused with the game's message, and the old name stays.
		Assert.True(host.Type(details + "RenameField  "), host.Show());
		host.RunSeconds(0.5f);
		Assert.Contains("FlyupText(Clone)/Text: Please enter a name of at least 2 letters.", host.Show());
		Assert.Contains("HeroDetailsPopup(Clone)/CenterContainer/NameLabel: Aldo Brand - Fighter", host.Show());
		host.Quit();
	}

	[Fact]
	public void AWoundedHeroAdmittedToAHospitalBedHealsWithTimeAndIsDischarged()
	{
		GameHost host = TestGame.StartInTown("heroes_hospital.json");
		// heroes_hospital starts with one wounded hero in the sidebar.
		ContextButton(host, "fixture_hospital", "ContextHospital", 2f);
		string hospital = Hud + "HospitalPopup(Clone)/";
		Assert.Contains("HospitalPopup(Clone)/Sidebar/Scroll/Grid/InjuredSidebarItem(Clone)/CharacterName: Milo Vane", host.Show());
		Assert.Contains("HospitalPopup(Clone)/InjuredLabel: 1", host.Show());

		// The hero is selected with no wait and then put in Slot1, making the healing count 1.
		Tap(host, hospital + "Sidebar/Scroll/Grid/InjuredSidebarItem(Clone)", 0f);
		Tap(host, hospital + "Slot1", 0.5f);
		string admitted = host.Show();
		Assert.Contains("HospitalPopup(Clone)/Slot1/HealingHeroItemLeft(Clone)/NameLabel: Milo Vane", admitted);
		Assert.Contains("HospitalPopup(Clone)/HealingLabel: 1", admitted);

		// 3.5 seconds lets the healing finish; the bed empties and the all-healthy label shows.
		host.RunSeconds(3.5f);
		string healed = host.Show();
		Assert.DoesNotContain("HealingHeroItemLeft", healed);
		Assert.Contains("HospitalPopup(Clone)/AllHealthyLabel: All your heroes are healthy.", healed);
		host.Quit();
	}

	[Fact]
	public void ARushedRecruitIsReadyAtOnceAndSellingItGivesItsCoins()
	{
		GameHost host = TestGame.StartInTown("heroes.json");
		SendTwoHeroes(host);
		// Tapping the portal's button again while the recruit counts down offers a rush.
		Tap(host, Hud + "ContextMenuRoot(Clone)/ContextRecruitment", 1f);
		Assert.Contains("RushPopup(Clone)/TitleLabel: Finish Recruiting", host.Show());
		// Paying the rush hands over the recruit at once.
		Tap(host, Hud + "RushPopup(Clone)/Button1", 3f);
		Assert.Matches(@"RecruitSuccessPopup\(Clone\)/TitleText: A (Fighter|Magician) answers the call!", host.Show());

		// Selling straight from the success popup pays 100 gold, reaching 1,100 coins; the
		// population stays 2/5 because the recruit was never placed.
		Tap(host, Hud + "RecruitSuccessPopup(Clone)/SellRoot/SellButton", 1f);
		Assert.Matches(@"DefaultPopup\(Clone\)/BodyLabel: Sell the (Fighter|Magician) for 100 Gold\?", host.Show());
		Tap(host, Hud + "DefaultPopup(Clone)/Button1", 2f);
		string sold = host.Show();
		Assert.Contains("HUD(Clone)/CoinLabel: 1,100", sold);
		Assert.Contains("HUD(Clone)/PopulationLabel: 2/5", sold);
		Assert.DoesNotContain("RecruitSuccessPopup", sold);
		host.Quit();
	}

	[Fact]
	public void ThePortalAndTheInnInfoButtonsTellWhatTheyDo()
	{
		GameHost host = TestGame.StartInTown("heroes.json");
		ContextButton(host, "fixture_recruitment", "ContextInfo");
		// The portal's info tells 2 tiers unlocked, and the inn's tells 1 recruit at a time.
		Assert.Contains("RecruitInfoPopup(Clone)/Capacity: Hero tiers unlocked: 2", host.Show());
		Tap(host, Hud + "RecruitInfoPopup(Clone)/CloseButton", 1f);

		ContextButton(host, "fixture_inn", "ContextInfo");
		Assert.Contains("InnInfoPopup(Clone)/Title: Inn", host.Show());
		Assert.Contains("InnInfoPopup(Clone)/Capacity: Recruits at a time: 1", host.Show());
		host.Quit();
	}

	[Fact]
	public void AWoundedHeroRushedFromTheHospitalListHealsForGems()
	{
		GameHost host = TestGame.StartInTown("heroes_hospital.json");
		ContextButton(host, "fixture_hospital", "ContextHospital", 2f);
		// The sidebar's rush heals for 1 gem: premium drops to 49 and the hero leaves the list.
		Tap(host, Hud + "HospitalPopup(Clone)/Sidebar/Scroll/Grid/InjuredSidebarItem(Clone)/RushButton", 1f);
		Assert.Contains("RushPopup(Clone)/TitleLabel: Heal Now", host.Show());
		Tap(host, Hud + "RushPopup(Clone)/Button1", 1f);
		string healed = host.Show();
		Assert.Contains("HUD(Clone)/PremiumLabel: 49", healed);
		Assert.DoesNotContain("InjuredSidebarItem", healed);
		host.Quit();
	}

	/// <summary>The heroes of the hospital's list, in the order its grid lays them out (show lists them as made).</summary>
	static string HospitalList(GameHost host)
	{
		// Each item's HeroEntityId, joined by spaces, for example hero_magician hero_fighter.
		UIGrid grid = GameHost.FindPath(Hud + "HospitalPopup(Clone)/Sidebar/Scroll/Grid").GetComponent<UIGrid>();
		return string.Join(" ", grid.GetChildList().Select(item => item.GetComponent<HospitalSidebarItem>().HeroEntityId));
	}

	[Fact]
	public void AWoundedHeroTappedGoesFirstInTheListForGoodAndTakingAnothersBedDischargesThatOne()
	{
		// Uses its own server and folders instead of StartInTown, because the game is restarted
		// below against the same server and client folder.
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		string server = TestGame.RunServer(Path.Combine(dir, "server"), "heroes_wounded.json");
		GameHost host = TestGame.StartGame(server, Path.Combine(dir, "client"));
		string hospital = Hud + "HospitalPopup(Clone)/";
		ContextButton(host, "fixture_hospital", "ContextHospital", 2f);
		// Before any tap, the magician is listed first.
		Assert.Equal("hero_magician hero_fighter", HospitalList(host));
		// The fighter's item (made first) tapped: it takes the top priority.
		Tap(host, hospital + "Sidebar/Scroll/Grid/InjuredSidebarItem(Clone)", 1f);
		// After the tap the fighter comes first.
		Assert.Equal("hero_fighter hero_magician", HospitalList(host));
		// The game quits once the server has kept the new order.
		string state = Path.Combine(dir, "server", "state.json");
		// Polls the server's saved state for up to 30 seconds for the text "InjuryPriority": 1.
		Assert.True(host.RunUntil(() => File.Exists(state) && File.ReadAllText(state).Contains("\"InjuryPriority\": 1"), 30f));
		host.Quit();

		// Restarts on the same server and client folder; the fighter must still be first.
		host = TestGame.StartGame(server, Path.Combine(dir, "client"));
		ContextButton(host, "fixture_hospital", "ContextHospital", 2f);
		Assert.Equal("hero_fighter hero_magician", HospitalList(host));
		// The fighter, at the top, takes Slot1. The next tap selects the magician, now first in
		// the list, and putting it in Slot1 sends the fighter back to the list.
		Tap(host, hospital + "Sidebar/Scroll/Grid/InjuredSidebarItem(Clone)", 0f);
		Tap(host, hospital + "Slot1", 1f);
		Tap(host, hospital + "Sidebar/Scroll/Grid/InjuredSidebarItem(Clone)", 0f);
		Tap(host, hospital + "Slot1", 1f);
		Shows(host, "HospitalPopup(Clone)/Slot1/HealingHeroItemLeft(Clone)/NameLabel: Milo Vane",
			"HospitalPopup(Clone)/Sidebar/Scroll/Grid/InjuredSidebarItem(Clone)/CharacterName: Aldo Brand", "HospitalPopup(Clone)/HealingLabel: 1");
		// The fighter's time left is a two-digit count of seconds that begins with 5.
		Assert.Matches(@"InjuredSidebarItem\(Clone\)/TimeLabel: 5\ds", host.Show());
		host.Quit();
	}

	[Fact]
	public void AHeroRushedFromItsBedAndTheRestRushedAllAtOnceHealForGems()
	{
		// heroes_wounded has two wounded heroes.
		GameHost host = TestGame.StartInTown("heroes_wounded.json");
		string hospital = Hud + "HospitalPopup(Clone)/";
		ContextButton(host, "fixture_hospital", "ContextHospital", 2f);
		Tap(host, hospital + "Sidebar/Scroll/Grid/InjuredSidebarItem(Clone)", 0f);
		Tap(host, hospital + "Slot1", 0.5f);
		// Rushing the bedded hero costs 1 gem, leaving premium 49, nobody healing and one still
		// injured.
		Tap(host, hospital + "Slot1/HealingHeroItemLeft(Clone)/RushButton");
		Shows(host, "RushPopup(Clone)/TitleLabel: Heal Now", "RushPopup(Clone)/Button1/CostLabel: 1");
		Tap(host, Hud + "RushPopup(Clone)/Button1");
		Shows(host, "HUD(Clone)/PremiumLabel: 49", "HospitalPopup(Clone)/HealingLabel: 0", "HospitalPopup(Clone)/InjuredLabel: 1");

		// Rushing all for the one left also costs 1, leaving 48 with everyone healthy and the
		// rush-all control gone.
		Tap(host, hospital + "RushAllContainer");
		Shows(host, "RushPopup(Clone)/TitleLabel: Heal All", "RushPopup(Clone)/Button1/CostLabel: 1");
		Tap(host, Hud + "RushPopup(Clone)/Button1", 1f);
		Shows(host, "HUD(Clone)/PremiumLabel: 48", "HospitalPopup(Clone)/AllHealthyLabel: All your heroes are healthy.");
		Assert.DoesNotContain("RushAllContainer", host.Show());
		host.Quit();
	}

	[Fact]
	public void TrainingInTheHouseOfStrengthRaisesTheFighterALevelForMaterialsUntilTheyRunOut()
	{
		GameHost host = TestGame.StartInTown("heroes.json");
		// Training the fighter costs 100 stone and raises him to level 2 with strength 16.
		ContextButton(host, "fixture_house_str", "ContextTraining");
		string popup = Hud + "TrainingPopup(Clone)/";
		Shows(host, "TrainingPopup(Clone)/HeroNameLabel: Aldo Brand", "TrainingPopup(Clone)/TrainCostLabel: 100");
		Tap(host, popup + "TrainButtonGO", 1.5f);
		Shows(host, "TrainingPopup(Clone)/CurrentLevelLabel: Level 2", "TrainingPopup(Clone)/CombatValueLabel: Strength 16", "TrainingPopup(Clone)/ArchonValueLabel: 0");

		// A second training with no stone left opens the refill upsell, and stone stays at 0.
		Tap(host, popup + "TrainButtonGO", 0.5f);
		Shows(host, "UpsellFullRefillPopup(Clone)/HeaderLabel: Not enough Stone!");
		Tap(host, Hud + "UpsellFullRefillPopup(Clone)/CloseButton", 0.5f);
		Tap(host, popup + "CloseButton", 1f);
		Shows(host, "HUD(Clone)/MaterialLabel: 0");
		host.Quit();
	}

	[Fact]
	public void AHerosDetailsOpenItsTrainingAndShowTheLevelItGained()
	{
		GameHost host = TestGame.StartInTown("heroes.json");
		OpenFighterDetails(host);
		// The details' train button opens the same training popup; after training and closing it,
		// the details show level 2.
		Tap(host, Hud + "HeroDetailsPopup(Clone)/CenterContainer/TrainButton", 1f);
		Shows(host, "TrainingPopup(Clone)/HeroNameLabel: Aldo Brand", "TrainingPopup(Clone)/CurrentLevelLabel: Level 1");
		Tap(host, Hud + "TrainingPopup(Clone)/TrainButtonGO", 1.5f);
		Tap(host, Hud + "TrainingPopup(Clone)/CloseButton", 1f);
		Shows(host, "HeroDetailsPopup(Clone)/CenterContainer/LevelLabel: Level 2");
		host.Quit();
	}

	[Fact]
	public void TheWarCollegeTrainsAWolfForMaterialsAndStoresItWhenItsTimeIsUp()
	{
		GameHost host = TestGame.StartInTown("heroes.json");
		// The war college lists 0 of 3 troops and a wolf for 40.
		ContextButton(host, "fixture_warcollege", "ContextPvpCrafting");
		string popup = Hud + "WarCollegePopupNew(Clone)/";
		Shows(host, "WarCollegePopupNew(Clone)/TitleLabel: Troops 0/3", "LabCreatureItem(Clone)/EnabledTitle: Wolf", "LabCreatureItem(Clone)/EnabledCost: 40");
		// One tap starts a wolf training; a second tap is refused because only one wolf is
		// allowed.
		Tap(host, popup + "Scroll/Grid/LabCreatureItem(Clone)", 0.5f);
		Shows(host, "Troop0/TroopTrainItemNew(Clone)/TimeLeftText: ");
		Tap(host, popup + "Scroll/Grid/LabCreatureItem(Clone)", 0.2f);
		Shows(host, "FlyupText(Clone)/Text: You can have only one Wolf.");
		// Once the wolf's time has run, the count reaches 1/3; the material is 100 − 40 = 60.
		Assert.True(host.RunUntil(() => host.Show().Contains("TitleLabel: Troops 1/3"), 6f), host.Show());
		Tap(host, popup + "CloseButton");
		Shows(host, "HUD(Clone)/MaterialLabel: 60");
		host.Quit();
	}

	[Fact]
	public void ATroopsInfoButtonDescribesItsAbilityStatsAndTrainingTime()
	{
		GameHost host = TestGame.StartInTown("heroes.json");
		ContextButton(host, "fixture_warcollege", "ContextPvpCrafting");
		// The info panel shows the wolf's ability, health and 5 s training time.
		Tap(host, Hud + "WarCollegePopupNew(Clone)/Scroll/Grid/LabCreatureItem(Clone)/InfoButton");
		Shows(host, "TroopDescriptionPanel(Clone)/TroopNameLabel: Wolf", "TroopDescriptionPanel(Clone)/AbilityNameLabel: Bite",
			"TroopDescriptionPanel(Clone)/Stat1Label: Health: 120", "TroopDescriptionPanel(Clone)/TrainTimeLabel: Training time: 5s");
		host.Quit();
	}

	[Fact]
	public void UpgradingTheHouseOfStrengthGivesTheFirstFighterAHomeThere()
	{
		GameHost host = TestGame.StartInTown("heroes.json");
		// The upgrade popup tells the next level's training cap; upgrading swaps the building to
		// its level-2 definition.
		ContextButton(host, "fixture_house_str", "ContextUpgrade");
		Shows(host, "QuartersUpgradePopup(Clone)/Capacity: Trains up to level 3 +2");
		Tap(host, Hud + "QuartersUpgradePopup(Clone)/UpgradeButton", 0f);
		Assert.True(host.RunUntil(() => host.Show().Contains("(e_building_house_str_train_02)"), 5f), host.Show());
		// Checks game state directly: the player's initial hero is among the house's residents.
		Assert.Contains(GameState.Player.InitialHero, GameState.Map.Fixtures["fixture_house_str"].Storage.Residents);
		host.Quit();
	}

	[Fact]
	public void AClassNotYetRecruitedIsPreviewedFromYourHeroes()
	{
		GameHost host = TestGame.StartInTown("heroes.json");
		Tap(host, Hud + "HUD(Clone)/HeroesButton", 2f);
		// Classes not owned sit in the separate NotOwnedScroll list; tapping the rogue opens its
		// preview.
		Tap(host, Hud + "YourHeroesPopup(Clone)/NotOwnedScroll/Grid/New Game Object/e_hero_rogue_male", 1f);
		Shows(host, "HeroPreviewPopup(Clone)/Title: Rogue", "HeroPreviewPopup(Clone)/BattleTraitTitle: Backstab",
			"HeroPreviewPopup(Clone)/RecruitInfo: Finish quests to recruit a Rogue.");
		host.Quit();
	}

	[Fact]
	public void TheFirstRecruitIsFreeItsPopupCountsDownAndThePortalHandsTheRecruitOver()
	{
		GameHost host = TestGame.StartInTown("heroes_first.json");
		SendTwoHeroes(host);
		// heroes_first makes the first recruit free. Its popup shows, then closes by itself within
		// 5 seconds.
		Shows(host, "FirstRecruitFreePopup(Clone)/DescriptionText: Your first recruit arrives free of charge.");
		Assert.True(host.RunUntil(() => !host.Show().Contains("FirstRecruitFreePopup"), 5f), host.Show());
		host.RunSeconds(1f);
		host.Touch(FixturePoint(host, "fixture_recruitment"));
		host.RunSeconds(3f);
		// The free recruit leaves premium at 50.
		Assert.Matches(@"RecruitSuccessPopup\(Clone\)/TitleText: A (Fighter|Magician) answers the call!", host.Show());
		Shows(host, "HUD(Clone)/PremiumLabel: 50");
		host.Quit();
	}
}
