using System;
using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>PvP as players reach it: defenders, attacks and the leaderboard of the players one server keeps.</summary>
public class PvpTests
{
	const string Hud = "UI Roots/UI Root (HUD)/";

	static void Tap(GameHost host, string path, float wait = 0.5f)
	{
		Assert.True(host.Tap(path), path + "\n" + host.Show());
		host.RunSeconds(wait);
	}

	/// <summary>The fixture touched where show puts it, and the button of its context menu tapped.</summary>
	static void TapFixtureButton(GameHost host, string fixture, string button)
	{
		Match at = Regex.Match(host.Show(), "fixture " + fixture + @" \([^)]*\) at (\d+) (\d+)");
		host.Touch(new Vector2(float.Parse(at.Groups[1].Value), float.Parse(at.Groups[2].Value)));
		host.RunSeconds(0.5f);
		Tap(host, Hud + "ContextMenuRoot(Clone)/" + button, 1f);
	}

	/// <summary>The gatehouse's Defend button: its ConfigureDefensePopup.</summary>
	static string OpenDefense(GameHost host)
	{
		TapFixtureButton(host, "fixture_gatehouse", "ContextDefensive");
		return Hud + "ConfigureDefensePopup(Clone)/";
	}

	[Fact]
	public void TheDefendersAPlayerSetsAtTheGatehouseStayForTheNextSession()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		string server = TestGame.RunServer(Path.Combine(dir, "server"), "pvp-ada.json");
		GameHost host = TestGame.StartGame(server, Path.Combine(dir, "ada"));
		// The town posts its heroes by id at first: the magician leads.
		string popup = OpenDefense(host);
		Assert.Contains("Leaders/Grid/ada_magician_leader/", host.Show());
		// Both taken out, then the rogue picked first (the leader), the magician second (the troop).
		Tap(host, popup + "Leaders/Grid/ada_magician_leader", 0f);
		Tap(host, popup + "Troops/Grid/ada_rogue_troop", 0.2f);
		Assert.Contains("WarningLabel: Your defense has empty slots!", host.Show());
		Tap(host, popup + "HeroScroll/Grid/QuestHero_e_hero_rogue_female", 0f);
		Tap(host, popup + "HeroScroll/Grid/QuestHero_e_hero_magician_male", 0f);
		Tap(host, popup + "SelectOpponentButton", 1f);
		Assert.Contains("FlyupText(Clone)/Text: Defense saved!", host.Show());
		host.Quit();

		host = TestGame.StartGame(server, Path.Combine(dir, "ada"));
		OpenDefense(host);
		string again = host.Show();
		host.Quit();
		Assert.Contains("Leaders/Grid/ada_rogue_leader/BannerLabel: Level 1 Rogue", again);
		Assert.Contains("Troops/Grid/ada_magician_troop/BannerLabel: Level 1 Magician", again);
	}

	/// <summary>The attack popup (the HUD's Battle button) with the player's two heroes picked, its Find Opponent tapped.</summary>
	static void FindOpponent(GameHost host)
	{
		string popup = Hud + "PVPChooseArmyPopupNew(Clone)/";
		foreach (string hero in new[] { "rogue_female", "magician_male" })
		{
			Tap(host, popup + "HeroScroll/Grid/QuestHero_e_hero_" + hero, 0f);
		}
		Assert.Contains("CTABlueLabel: Ready to fight!", host.Show());
		Tap(host, popup + "SelectOpponentButton", 0f);
	}

	/// <summary>Brom plays first (his town and defenders kept by the server), then Ada, a new player of the same server.</summary>
	static GameHost AdaAfterBrom(string dir)
	{
		string server = Path.Combine(dir, "server");
		TestGame.StartGame(TestGame.RunServer(server, "pvp-brom.json"), Path.Combine(dir, "brom")).Quit();
		return TestGame.StartGame(TestGame.RunServer(server, "pvp-ada.json"), Path.Combine(dir, "ada"));
	}

	[Fact]
	public void AnAttackFindsAnotherPlayersDefendedTownAndPaysForTheSearch()
	{
		GameHost host = AdaAfterBrom(Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N")));
		Tap(host, Hud + "HUD(Clone)/PvpButton", 1f);
		FindOpponent(host);
		// The fight's scene opens on Brom's town, his defenders and what is at stake (the fight itself is the combat scene's).
		Assert.True(host.RunUntil(() => host.ActiveSceneName() == "PvpMapScene", 10f), host.Show());
		PvpManager pvp = ServiceLocator.PvpManager;
		Assert.Equal("Brom", pvp.OpponentPlayer.ScreenName);
		Assert.Equal(new[] { "brom_fighter" }, pvp.OpponentPlayer.DefenseLeaders);
		Assert.Equal(new[] { "brom_magician" }, pvp.OpponentPlayer.DefenseTroops);
		Assert.True(pvp.OpponentMap.Fixtures.ContainsKey("fixture_gatehouse"));
		// Brom's 1000 coins less the guild hall's tenth; 300 trophies against 120 put 38 up for a win, 5 for a loss.
		Assert.Equal(900, pvp.TotalDefenderCoins);
		Assert.Equal(38, pvp.TrophiesOnWin);
		Assert.Equal(-5, pvp.TrophiesOnLose);
		Assert.Equal(990, GameState.Player.GetResourceValue("e_resource_coin"));
		// The fight to its end: Ada's two heroes beat Brom's defenders; the loot and trophies won are listed, then hers.
		string popup = Hud + "PVPVictoryPopupNew(Clone)/";
		Assert.True(host.RunUntil(() => host.Show().Contains("PvpCombatHUD(Clone)/Header/StarLabel: Defenders defeated!"), 300f), host.Show());
		Assert.True(host.RunUntil(() => host.Show().Contains(popup + "Rewards/Scroll/Grid/Reward-e_resource_coin/Amount"), 300f), host.Show());
		string won = host.Show();
		Assert.Contains("(PvpVictoryPopupWithLoot)", won);
		Assert.Contains("Reward-e_resource_pvp_trophy/Amount: <38", won);
		Assert.Contains("Reward-e_resource_coin/Amount: <900", won);
		// A taunt for Brom picked (the no-taunt row first), sent with Done.
		Tap(host, popup + "TauntContainer/TauntButton");
		Tap(host, Hud + "TauntPopup(Clone)/Scroll/Grid/TauntItem(Clone)#2");
		Assert.Contains(popup + "TauntContainer/TauntLabel: Sending your taunt:\\n\"Better luck next time!\"", host.Show());
		Tap(host, popup + "DoneButton", 0f);
		Assert.True(host.RunUntil(() => host.Show().Contains(Hud + "HUD(Clone)/CoinLabel: 1,890"), 10f), host.Show());
		Assert.Contains(Hud + "HUD(Clone)/PvpLeaderboardLabel: 158", host.Show());
		host.Quit();
	}

	[Fact]
	public void ARetreatLosesTheFightAndItsTrophiesAndTheDefeatsDoneLeadsBackToTown()
	{
		GameHost host = AdaAfterBrom(Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N")));
		Tap(host, Hud + "HUD(Clone)/PvpButton", 1f);
		FindOpponent(host);
		// Retreat once the fight is on.
		Assert.True(host.RunUntil(() => host.Show().Contains("PvpCombatHUD(Clone)/Header/Timer: 1m 2"), 30f), host.Show());
		Tap(host, Hud + "PvpCombatHUD(Clone)/EndBattleButton", 0f);
		string popup = Hud + "PVPDefeatPopupNew(Clone)/";
		Assert.True(host.RunUntil(() => host.Show().Contains(popup + "Trophies/Amount: -5"), 10f), host.Show());
		Tap(host, popup + "DoneButton", 0f);
		Assert.True(host.RunUntil(() => host.ActiveSceneName() == "MapScene", 10f), host.Show());
		Assert.Contains(Hud + "HUD(Clone)/PvpLeaderboardLabel: 115", host.Show());
		Assert.Contains(Hud + "HUD(Clone)/CoinLabel: 990", host.Show());
		host.Quit();
	}

	[Fact]
	public void AnAttackWithoutTheFoodForTheFightIsRefusedInTheGamesMessage()
	{
		GameHost host = TestGame.StartInTown("pvp-ada.json");
		Tap(host, Hud + "HUD(Clone)/PvpButton", 1f);
		GameState.Player.GrantResource("e_resource_food", -495);
		FindOpponent(host);
		host.RunSeconds(1f);
		Assert.Contains("FlyupText(Clone)/Text: Not enough Food!", host.Show());
		Assert.Equal("MapScene", host.ActiveSceneName());
		Assert.Equal(5, GameState.Player.GetResourceValue("e_resource_food"));
		host.Quit();
	}

	[Fact]
	public void WithNoOtherDefendedTownTheSearchEndsInTheGamesMessageAndCostsNothing()
	{
		GameHost host = TestGame.StartInTown("pvp-ada.json");
		Tap(host, Hud + "HUD(Clone)/PvpButton", 1f);
		FindOpponent(host);
		Assert.True(host.RunUntil(() => host.Show().Contains("No Opponents"), 10f), host.Show());
		Assert.Equal("MapScene", host.ActiveSceneName());
		Assert.Contains("HUD(Clone)/CoinLabel: 1,000", host.Show());
		host.Quit();
	}

	/// <summary>
	/// Brom's town kept by the server (his first start), then Ada's client calls from the search to the fight's start as
	/// the server gets them; the fight's end is left to the caller (Ada's calls, her account and Brom's id handed back).
	/// </summary>
	static Services AdaFightsBrom(string server, string dir, out JsonObject account, out string brom)
	{
		TestGame.StartGame(TestGame.RunServer(server, "pvp-brom.json"), Path.Combine(dir, "brom")).Quit();
		// Once the server has saved Brom's last calls, Ada's start from what it saved.
		string state = Path.Combine(server, "state.json");
		for (long saved = -1; File.GetLastWriteTimeUtc(state).Ticks != saved; System.Threading.Thread.Sleep(1000))
			saved = File.GetLastWriteTimeUtc(state).Ticks;
		Services ada = new Services(new Store(server, Path.Combine(AppContext.BaseDirectory, "Data", "pvp-ada.json")), new Settings { DataDir = server });
		account = ada.CreateAccount(new System.Collections.Specialized.NameValueCollection { { "deviceId", "ada-device" }, { "platformId", "android" } }, null);
		brom = (string)TestGame.Call(ada, account, "PvpService/InspectOpponent", new JsonObject { ["isFirstSearch"] = true })["opponentId"];
		TestGame.Call(ada, account, "UserService/RecordPreferredAttackConfiguration", new JsonObject { ["leaders"] = new JsonArray("ada_rogue"), ["troops"] = new JsonArray("ada_magician") });
		Assert.Null(TestGame.Call(ada, account, "PvpService/StartCombat", new JsonObject { ["opponentId"] = brom, ["heroIds"] = new JsonArray("ada_rogue", "ada_magician"), ["power"] = 48 })["errorCode"]);
		return ada;
	}

	[Fact]
	public void ABeatenDefenderFindsTheAttackInTheGatehouseLogWithItsReplayAndIsShielded()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		string server = Path.Combine(dir, "server");
		// Ada beats Brom.
		Services ada = AdaFightsBrom(server, dir, out JsonObject account, out string brom);
		Assert.Null(TestGame.Call(ada, account, "PvpService/FinishCombat", new JsonObject { ["victory"] = true, ["forfeitTime"] = -1 })["errorCode"]);
		Assert.NotNull(TestGame.Call(ada, account, "PvpService/FinishCombat", new JsonObject { ["victory"] = true })["errorCode"]);
		TestGame.Call(ada, account, "PvpService/SendTaunt", new JsonObject { ["tauntId"] = "e_taunt_01", ["opponentId"] = brom });
		// Brom's shield keeps him out of the next search.
		Assert.NotNull(TestGame.Call(ada, account, "PvpService/InspectOpponent", new JsonObject { ["isFirstSearch"] = false })["inspectMessage"]);
		Assert.Equal("Shield", (string)TestGame.Call(ada, account, "PvpService/TryGetOpponent", new JsonObject { ["opponentId"] = brom })["reason"]);

		GameHost host = TestGame.StartGame(TestGame.RunServer(server, "pvp-brom.json"), Path.Combine(dir, "brom"));
		// 900 of his 1000 coins and 38 trophies lost; a shield up against the next attacks.
		string town = host.Show();
		Assert.Contains("HUD(Clone)/CoinLabel: 100", town);
		Assert.Contains("HUD(Clone)/PvpLeaderboardLabel: 262", town);
		Assert.Matches("ShieldTimeRemainingLabel: (3h 59m|4h)", town);
		// The new battle's log pops up at login.
		string row = Hud + "GatehouseLogPopup(Clone)/ScrollPanel/DefenseDefeatItem(Clone)/";
		Assert.True(host.RunUntil(() => host.Show().Contains(row), 5f), town);
		string log = host.Show();
		Assert.Contains(row + "NameLabel: Ada", log);
		Assert.Contains(row + "TrophyLabel: -38", log);
		Assert.Contains(row + "CoinLabel: -900", log);
		Assert.Contains(row + "TauntRoot/TauntLabel: Better luck next time!", log);
		// The replay: Ada's army against his town, in the fight's scene.
		Tap(host, row + "ReplayButton", 0f);
		Assert.True(host.RunUntil(() => host.ActiveSceneName() == "PvpMapScene", 10f), host.Show());
		Assert.True(ServiceLocator.PvpManager.IsReplay);
		Assert.Equal("Ada", GameState.ReplayPlayer.ScreenName);
		Assert.Equal(new[] { "ada_rogue" }, ServiceLocator.PvpManager.LeaderIds);
		Assert.Contains(Hud + "PVPReplayHUD(Clone)/OpponentName: Brom", host.Show());
		host.Quit();
	}

	/// <summary>A defense log's replay, played from the replay's HUD to its end (a short one: the attacker retreated early), then left for the town and the log closed.</summary>
	[Fact]
	public void TheReplayOfARetreatEndsWhereTheAttackerRetreated()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		string server = Path.Combine(dir, "server");
		// Ada retreats at the fight's 30th step: Brom's defense is won.
		Services ada = AdaFightsBrom(server, dir, out JsonObject account, out string brom);
		Assert.Null(TestGame.Call(ada, account, "PvpService/FinishCombat", new JsonObject { ["victory"] = false, ["forfeitTime"] = 30 })["errorCode"]);

		GameHost host = TestGame.StartGame(TestGame.RunServer(server, "pvp-brom.json"), Path.Combine(dir, "brom"));
		string row = Hud + "GatehouseLogPopup(Clone)/ScrollPanel/DefenseVictoryItem(Clone)/";
		Assert.True(host.RunUntil(() => GameHost.FindPath(row + "ReplayButton") != null, 5f), host.Show());
		Tap(host, row + "ReplayButton", 0f);
		Assert.True(host.RunUntil(() => GameHost.FindPath(Hud + "PVPReplayHUD(Clone)/FooterRoot/FightButton") != null, 10f), host.Show());
		Tap(host, Hud + "PVPReplayHUD(Clone)/FooterRoot/FightButton", 0f);
		string done = Hud + "PVPReplayCompletePopup(Clone)/";
		Assert.True(host.RunUntil(() => GameHost.FindPath(done.TrimEnd('/')) != null, 20f), host.Show());
		Assert.Contains(done + "HeaderLabel: The attacker retreated", host.Show());
		Tap(host, done + "ExitButton", 0f);
		Assert.True(host.RunUntil(() => host.ActiveSceneName() == "MapScene", 10f), host.Show());
		// The log, left open under the replay, closes.
		Tap(host, Hud + "GatehouseLogPopup(Clone)/CloseButton");
		Assert.DoesNotContain("GatehouseLogPopup", host.Show());
		host.Quit();
	}

	[Fact]
	public void ThePvpTutorialRegistersThePlayerAndLeadsToTheFirstSearch()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		string server = Path.Combine(dir, "server");
		TestGame.StartGame(TestGame.RunServer(server, "pvp-brom.json"), Path.Combine(dir, "brom")).Quit();
		// Cato, past the first-time flow, has not opened PvP: the tutorial points at the Battle button.
		EngineHost.Reset();
		GameState.Authentication = new Authentication();
		GameHost host = new GameHost(null, Path.Combine(dir, "cato"));
		host.Start(TestGame.RunServer(server, "pvp-tutorial.json"));
		Assert.True(host.RunUntil(() => host.Show().Contains("HintTooltip/Text: Other towns await your heroes: tap Battle."), 30f), host.Show());
		Assert.True(GameState.Player.HasRegisteredForPVP);

		Tap(host, Hud + "HUD(Clone)/PvpButton", 1f);
		Assert.Contains("HintTooltip/Text: Send all your heroes: pick them, then tap Find Opponent.", host.Show());
		FindOpponent(host);
		Assert.True(host.RunUntil(() => host.ActiveSceneName() == "PvpMapScene", 10f), host.Show());
		Assert.Equal("Brom", ServiceLocator.PvpManager.OpponentPlayer.ScreenName);
		Assert.Equal(1, GameState.Player.GetCounterValue("e_uxscript_PVP_tutorial_complete_completions"));
		host.Quit();
	}

	[Fact]
	public void AStatuesInfoTellsTheBoostItGivesTheAttackingHeroes()
	{
		GameHost host = TestGame.StartInTown("pvp-brom.json");
		TapFixtureButton(host, "fixture_statue", "ContextInfo");
		string info = host.Show();
		host.Quit();
		Assert.Contains("StatueInfoPopup(Clone)/Title: Statue of Strength", info);
		Assert.Contains("StatueInfoPopup(Clone)/Capacity: +10% Strength for your attacking heroes", info);
	}

	[Fact]
	public void TheLeaderboardRanksThePlayersOfTheServerByTrophies()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		string server = Path.Combine(dir, "server");
		// Brom posts his heroes the other way round: the game reports their power with them.
		GameHost host = TestGame.StartGame(TestGame.RunServer(server, "pvp-brom.json"), Path.Combine(dir, "brom"));
		string popup = OpenDefense(host);
		foreach (string slot in new[] { "Leaders/Grid/brom_fighter_leader", "Troops/Grid/brom_magician_troop", "HeroScroll/Grid/QuestHero_e_hero_magician_male", "HeroScroll/Grid/QuestHero_e_hero_fighter_male", "SelectOpponentButton" })
		{
			Tap(host, popup + slot, 0.2f);
		}
		Assert.True(host.RunUntil(() => File.ReadAllText(Path.Combine(server, "state.json")).Contains("\"Power\": 48"), 10f));
		host.Quit();
		// Ada opens the leaderboard from her HUD.
		host = TestGame.StartGame(TestGame.RunServer(server, "pvp-ada.json"), Path.Combine(dir, "ada"));

		Assert.True(host.Tap("UI Roots/UI Root (HUD)/HUD(Clone)/PvpLeaderboardButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains("TrophyLabel"), 5f), host.Show());
		string board = host.Show();
		// Brom's row opens his details.
		Assert.True(host.Tap("UI Roots/UI Root (HUD)/PVPLeaderboardPopup(Clone)/ScrollRoot/ScrollPanel/LeaderboardItem(Clone)#1"));
		host.RunSeconds(0.5f);
		string details = host.Show();
		host.Quit();

		Assert.Contains("PlayerDetailsInterior(Clone)/PlayerName: Brom", details);
		Assert.Contains("PlayerDetailsInterior(Clone)/TrophyLabel: 300", details);
		Assert.Contains("PlayerDetailsInterior(Clone)/LevelLabel: Level 1", details);
		Assert.Contains("PlayerDetailsInterior(Clone)/PowerLabel: Power: 48", details);
		Assert.Contains("(PvpLeaderboardPopup)", board);
		// The rows in rank order, each with its player's name, rank and trophies.
		Assert.True(Regex.IsMatch(board, "PlayerName: Brom\n.*PlayerRank: 1\n.*TrophyLabel: 300\n.*PlayerName: Ada\n.*PlayerRank: 2\n.*TrophyLabel: 120\n", RegexOptions.Singleline), board);
		Assert.Contains("AttacksLabel: Attacks won: 7", board);
	}
}
