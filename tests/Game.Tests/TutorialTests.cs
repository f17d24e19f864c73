using System;
using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The first-time flow as a new player (the server stand-in's newplayer.json) plays it: the portal pointed at on the
/// board, its Info button, the hero selection and naming, the Build button; then the town with the full HUD.
/// </summary>
public class TutorialTests
{
	const string Ui = "UI Roots/UI Root (HUD)/";
	const string Hud = Ui + "HUD(Clone)/";

	/// <summary>
	/// The game started by the host's code as the client kept in clientDir, run until the town shows (the push prompt
	/// waits for the tutorials).
	/// </summary>
	static GameHost StartTown(string url, string clientDir)
	{
		EngineHost.Reset();
		GameHost host = new GameHost(null, clientDir);
		host.Start(url);
		Assert.True(host.RunUntil(() => host.ActiveSceneName() == "MapScene" && !host.Show().Contains("LoadingUI"), 30f), host.Show());
		return host;
	}

	/// <summary>A new player in the town, run until the flow's first hint shows.</summary>
	static GameHost StartNewPlayer(out string url, out string clientDir)
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		url = TestGame.RunServer("YOUR_SECRET_KEY", "--data", Path.Combine(dir, "server"));
		clientDir = Path.Combine(dir, "client");
		GameHost host = StartTown(url, clientDir);
		// The board's camera turns to the portal pointed at.
		Assert.True(host.RunUntil(() => host.Show().Contains("HintTooltip/Text: Touch the Portal to call your first hero.") && host.Show().Contains("fixture fixture_recruitment"), 5f), host.Show());
		host.RunSeconds(2f);
		return host;
	}

	/// <summary>The portal touched where show puts it, its Info opened and closed: the hero selection opens.</summary>
	static void CallTheFirstHero(GameHost host)
	{
		Match portal = Regex.Match(host.Show(), @"fixture fixture_recruitment \(e_building_recruitment_01\) at (\d+) (\d+)");
		Assert.True(portal.Success, host.Show());
		host.Touch(new Vector2(float.Parse(portal.Groups[1].Value), float.Parse(portal.Groups[2].Value)));
		host.RunSeconds(0.5f);
		Assert.Contains("HintTooltip/Text: Tap Info to learn about the Portal.", host.Show());
		Assert.True(host.Tap(Ui + "ContextMenuRoot(Clone)/ContextInfo"));
		host.RunSeconds(1f);
		Assert.Contains("RecruitInfoPopup(Clone)/Title: Portal", host.Show());
		Assert.True(host.Tap(Ui + "RecruitInfoPopup(Clone)/ClickInterceptor(Clone)"));
		Assert.True(host.RunUntil(() => host.Show().Contains("FtueHeroSelectNewPopup(Clone)/MainContainer/PickFighterFemaleButton/Label"), 5f), host.Show());
		Assert.Contains("HintTooltip/Text: Choose the hero who will lead your town.", host.Show());
		Assert.True(host.Tap(Ui + "FtueHeroSelectNewPopup(Clone)/MainContainer/PickFighterFemaleButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains("(FTUENameHeroPopup)"), 3f), host.Show());
		Assert.Contains("FTUENameHeroPopup(Clone)/ClassText: Fighter", host.Show());
		Assert.Contains("HintTooltip/Text: Name your hero, then tap Select this hero.", host.Show());
	}

	[Fact]
	public void ANewPlayerPlaysTheFirstTimeFlowIntoTheTownAndASecondStartGoesStraightThere()
	{
		string url, clientDir;
		GameHost host = StartNewPlayer(out url, out clientDir);
		// The first-time HUD: the town's buttons wait for the flow.
		string first = host.Show();
		Assert.DoesNotContain("BuildButton/Label", first);
		Assert.DoesNotContain("ShopButton/Label", first);
		Assert.False(host.Tap(Hud + "BuildButton"));

		CallTheFirstHero(host);
		Assert.True(host.Type(Ui + "FTUENameHeroPopup(Clone)/NameField Althea"));
		Assert.True(host.Tap(Ui + "FTUENameHeroPopup(Clone)/ProcessButton"));
		Assert.True(host.RunUntil(() => host.Show().Contains("HintTooltip/Text: Your town is yours to grow: tap Build."), 5f), host.Show());
		Assert.DoesNotContain("popup:", host.Show());
		Assert.Equal("Althea", GameState.Player.Heroes[GameState.Player.InitialHero].Stats.CustomName);

		// The Build button pointed at ends the flow: its menu opens, and closing it leaves the full HUD.
		Assert.True(host.Tap(Hud + "BuildButton"));
		host.RunSeconds(1f);
		Assert.Contains("BuildPopup(Clone)/ShopTitle: Build", host.Show());
		Assert.True(host.Tap(Ui + "BuildPopup(Clone)/CloseButton"));
		host.RunSeconds(1f);
		string town = host.Show();
		Assert.True(GameState.Player.HasCompletedFTUE);
		// The PvP tutorial comes next, in the full HUD.
		Assert.Contains("HintTooltip/Text: Other towns await your heroes: tap Battle.", town);
		foreach (string button in new[] { "ShopButton/Label: Shop", "BuildButton/Label: Build", "QuestButton/Label: Quests", "PvpButton/Label: Battle", "HeroesButton/Label: Heroes" })
			Assert.Contains(Hud + button, town);
		host.Quit();

		// The same player again: the server kept the flow's counters and the hero, so the town shows at once.
		TextWriter console = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		try
		{
			host = StartTown(url, clientDir);
			host.RunSeconds(2f);
		}
		finally
		{
			Console.SetError(console);
		}
		string again = host.Show();
		host.Quit();
		// The first hero walks the town (its template's animations).
		Assert.DoesNotContain("NullReferenceException", log.ToString());
		Assert.True(GameState.Player.HasCompletedFTUE);
		Assert.Equal("Althea", GameState.Player.Heroes[GameState.Player.InitialHero].Stats.CustomName);
		Assert.Contains("HintTooltip/Text: Other towns await your heroes: tap Battle.", again);
		Assert.DoesNotContain("popup:", again);
		Assert.Contains(Hud + "ShopButton/Label: Shop", again);
		Assert.Contains(Hud + "BuildButton/Label: Build", again);
	}

	[Fact]
	public void AHeroNameLeftEmptyEndsInTheGamesMessageAndTheFlowWaits()
	{
		string url, clientDir;
		GameHost host = StartNewPlayer(out url, out clientDir);
		CallTheFirstHero(host);

		Assert.True(host.Type(Ui + "FTUENameHeroPopup(Clone)/NameField "));
		Assert.True(host.Tap(Ui + "FTUENameHeroPopup(Clone)/ProcessButton"));
		host.RunSeconds(0.2f);
		string screen = host.Show();
		host.Quit();
		Assert.Contains("Your hero needs a name.", screen);
		Assert.Contains("(FTUENameHeroPopup)", screen);
		Assert.False(GameState.Player.HasCompletedFTUE);
		Assert.False(GameState.Player.Heroes.ContainsKey(GameState.Player.InitialHero));
	}
}
