using System;
using System.Collections.Generic;
using System.IO;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

/// <summary>The HUD submenu's settings, language, account name, messages of the day, panic and restart, the developer panel.</summary>
public class SettingsTests
{
	const string Root = "UI Roots/UI Root (HUD)/";
	const string Hud = Root + "HUD(Clone)/";
	const string Settings = Root + "SettingsPanel(Clone)/";

	/// <summary>The game started on this machine's client data folder against the server at url, run until the town shows.</summary>
	static GameHost StartInTown(string url, string clientDir, string pushAnswer = "Cancel")
	{
		// A fresh process reads its preferences from PlayerPrefs again.
		PlayerPreferences.m_MusicLevel = null;
		PlayerPreferences.m_SoundLevel = null;
		EngineHost.Reset();
		GameHost host = new GameHost(null, clientDir);
		host.Start(url);
		Assert.True(host.RunUntil(() => host.ActiveSceneName() == "MapScene" && !host.Show().Contains("LoadingUI") && host.ClickAlert(pushAnswer), 30f), host.Show());
		return host;
	}

	/// <summary>A new process of the game on this client data folder, started against the server at url.</summary>
	static GameHost Launch(string url, string clientDir)
	{
		EngineHost.Reset();
		GameState.Authentication = new Authentication();
		GameHost host = new GameHost(null, clientDir);
		host.Start(url);
		return host;
	}

	static string Dir()
	{
		return Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
	}

	static string Server(string dir, params string[] options)
	{
		List<string> args = new List<string> { "--data", Path.Combine(dir, "server"), "--newplayer", Path.Combine(AppContext.BaseDirectory, "Data", "town.json") };
		args.AddRange(options);
		return TestGame.RunServer("YOUR_SECRET_KEY", args.ToArray());
	}

	[Fact]
	public void MusicAndSoundTurnedOffInTheSettingsStayOffAtTheNextStart()
	{
		string dir = Dir();
		string url = Server(dir);
		GameHost host = StartInTown(url, Path.Combine(dir, "client"));
		Assert.True(host.Tap(Hud + "Submenu/SettingsButton"));
		host.RunSeconds(0.5f);
		string screen = host.Show();
		Assert.Contains("(SettingsPopup)", screen);
		Assert.Contains("Music/OnCheck: On", screen);
		// Play Games: not signed in, as the sign-in stand-in answers.
		Assert.Contains("GPGS/OffButton/Label: Sign in", screen);

		Assert.True(host.Tap(Settings + "Music/OffButton"));
		Assert.True(host.Tap(Settings + "Sound/OffButton"));
		host.RunSeconds(0.5f);
		screen = host.Show();
		Assert.Contains("Music/OffCheck: Off", screen);
		Assert.Contains("Sound/OffCheck: Off", screen);
		Assert.Equal(0f, MasterAudio.PlaylistMasterVolume);
		host.Quit();

		// Kept in the preferences the next start reads (saved as the game quits).
		string prefs = File.ReadAllText(Path.Combine(dir, "client", "PlayerPrefs.txt"));
		Assert.Contains("PREFS_MUSIC_LEVEL\t0", prefs);
		Assert.Contains("PREFS_SOUND_LEVEL\t0", prefs);
	}

	/// <summary>The submenu's help button: the support popup's forums icon is served, its links open through the platform; Play Games sign-in fails as the stand-in answers.</summary>
	[Fact]
	public void TheSupportPopupOpensTheForumAndASupportMailAndPlayGamesSignInLeavesTheSettingsSignedOut()
	{
		GameHost host = TestGame.StartInTown("town.json");
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			Assert.True(host.Tap(Hud + "Submenu/HelpButton"));
			Assert.True(host.RunUntil(() => GameHost.FindPath(Root + "SupportPopup(Clone)/BannerRootGO")?.GetComponentInChildren<UIWidget>() != null, 10f));
			Assert.DoesNotContain("No static file", log.ToString());
			Assert.True(host.Tap(Root + "SupportPopup(Clone)/ForumsButton"));
			Assert.True(host.Tap(Root + "SupportPopup(Clone)/EmailButton"));
			Assert.Contains("Application.OpenURL: " + GameConstants.FORUM_URL, log.ToString());
			Assert.Contains("Application.OpenURL: mailto:" + Player.SUPPORT_EMAIL + "?subject=Support%20request", log.ToString());
			Assert.True(host.Tap(Root + "SupportPopup(Clone)/CloseButton"));

			foreach (string button in new[] { Hud + "Submenu/SettingsButton", Settings + "GPGS/OffButton", Hud + "Submenu/SettingsButton" })
			{
				Assert.True(host.Tap(button));
				host.RunSeconds(0.5f);
			}
			Assert.Contains("GPGS: authenticationFailedEvent: Sign-in failed", log.ToString());
			Assert.Contains("SettingsPanel(Clone)/GPGS/OffButton/Label: Sign in", host.Show());
			Assert.DoesNotContain("GPGS/OnButton", host.Show());
		}
		finally
		{
			Console.SetOut(console);
		}
		host.Quit();
	}

	/// <summary>
	/// The town's push prompt answered OK: the device asks the push service, which is not reachable here, so the prompt
	/// stays due; going to the background schedules the local notifications and keeps their ids for the next start to cancel.
	/// </summary>
	[Fact]
	public void ThePushPromptsOkAsksThePushServiceAndAPauseSchedulesTheLocalNotifications()
	{
		string dir = Dir();
		string url = Server(dir);
		TextWriter console = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		GameHost host;
		try
		{
			host = StartInTown(url, Path.Combine(dir, "client"), "OK");
			host.RunSeconds(0.5f);
		}
		finally
		{
			Console.SetError(console);
		}
		Assert.Contains("registrationFailedEvent: SERVICE_NOT_AVAILABLE", log.ToString());
		Assert.Equal(PushNotifManager.pnAuthNotRegisteredValue, ServiceLocator.persistence.getProperty(PushNotifManager.pnAuthPersistenceKey));

		Assert.False(ServiceLocator.persistence.hasProperty("AndroidLNIDs"));
		EngineHost.SendApplicationPause(true);
		// The reactivation reminders (days 1 to 90) of a town with nothing under way.
		Assert.Equal(19, ServiceLocator.persistence.getProperty("AndroidLNIDs").Split('_').Length);
		// Back in the game: the scheduled ones are cancelled.
		EngineHost.SendApplicationPause(false);
		Assert.Equal(string.Empty, ServiceLocator.persistence.getProperty("AndroidLNIDs"));
		host.Quit();
	}

	/// <summary>
	/// Rate the app, switched on by the live settings the server keeps (its data folder's livesettings.json) for a player
	/// QA marked (the show_app_review_prompt counter): the town's start asks, with the incentive; its button opens the
	/// store's page and claims the reward, which the server hands to the inbox; the next start asks no more.
	/// </summary>
	[Fact]
	public void TheLiveSettingsRateAppPromptOpensTheStoreAndItsRewardReachesTheInbox()
	{
		string dir = Dir();
		Directory.CreateDirectory(Path.Combine(dir, "server"));
		File.WriteAllText(Path.Combine(dir, "server", "livesettings.json"), "{\"RATE_APP_ENABLED\": true, \"RATE_APP_INCENTIVE_ENABLED\": true, \"REPLAY_ENABLED\": true, \"ENABLE_W2E\": true}");
		string url = TestGame.RunServer(Path.Combine(dir, "server"), "rate-app.json");
		string forum = GameConstants.FORUM_URL;
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		GameHost host = null;
		try
		{
			host = Launch(url, Path.Combine(dir, "client"));
			Assert.True(host.RunUntil(() => host.Show().Contains("(RateAppPopup)"), 30f), host.Show());
			Assert.Contains("RateAppPopup(Clone)/IncentiveRoot/Amount: 25", host.Show());
			Assert.DoesNotContain("Submenu/InboxLabel: 1", host.Show());
			Console.SetOut(log);
			Assert.True(host.Tap(Root + "RateAppPopup(Clone)/IncentiveRoot/RightButton"));
			Assert.True(host.RunUntil(() => host.Show().Contains("Submenu/InboxLabel: 1"), 10f), host.Show());
			Assert.Contains("Application.OpenURL: " + GameConstants.GOOGLE_PLAY_LINK, log.ToString());
			Assert.Equal(-1, GameState.Player.GetFlagValue("has_seen_app_review_prompt"));
			host.Quit();
			// Rated: the server keeps the flag, and the next start asks no more.
			host = Launch(url, Path.Combine(dir, "client"));
			Assert.True(host.RunUntil(() => host.ActiveSceneName() == "MapScene" && !host.Show().Contains("LoadingUI"), 30f), host.Show());
			host.RunSeconds(2f);
			Assert.DoesNotContain("RateAppPopup", host.Show());
			host.Quit();
		}
		finally
		{
			Console.SetOut(console);
			GameConstants.RATE_APP_ENABLED = false;
			GameConstants.RATE_APP_INCENTIVE_ENABLED = false;
			GameConstants.FORUM_URL = forum;
		}
	}

	const string Naming = Root + "NamingPopup(Clone)/";

	static void TypeName(GameHost host, string name)
	{
		Assert.True(host.Tap(Naming + "NameButton"));
		Assert.True(host.Type(Naming + "NameButton/NameField " + name));
		Assert.True(host.Tap(Naming + "ConfirmButton"));
		host.RunSeconds(1f);
	}

	[Fact]
	public void TheFirstGuildHallUpgradeAsksForTheAccountNameAndTheHudShowsIt()
	{
		GameHost host = TestGame.StartInTown("town.json");
		host.Touch(new Vector2(633f, 171f));
		host.RunSeconds(0.5f);
		Assert.True(host.Tap(Root + "ContextMenuRoot(Clone)/ContextUpgrade"));
		host.RunSeconds(0.5f);
		Assert.Contains("NamingPopup(Clone)/TitleText: Name Your Guild", host.Show());

		// Too short a name leaves the confirm button off: nothing is sent.
		TypeName(host, "ab");
		Assert.Contains("(AccountNamingPopup)", host.Show());

		TypeName(host, "sir knight");
		Assert.True(host.RunUntil(() => !host.Show().Contains("(AccountNamingPopup)"), 5f), host.Show());
		string screen = host.Show();
		Assert.Contains("HUD(Clone)/UserName: Sir Knight", screen);
		host.Quit();
	}

	[Fact]
	public void TheMessageOfTheDayFromTheTemplatesOpensFromTheSubmenuAndItsButtonOpensTheShop()
	{
		GameHost host = TestGame.StartInTown("town.json");
		// The submenu counts the unseen message (e_motd_welcome).
		Assert.Contains("Submenu/MOTDLabel: 1", host.Show());
		Assert.True(host.Tap(Hud + "Submenu/MOTDRoot"));
		host.RunSeconds(0.5f);
		string screen = host.Show();
		Assert.Contains("MOTDPopup(Clone)/Header: Welcome, Commander!", screen);
		Assert.Contains("MOTDPopup(Clone)/ActionButton/ButtonText: Visit the Shop", screen);
		Assert.Equal(0, GameState.NumberOfUnseenMOTDs);

		Assert.True(host.Tap(Root + "MOTDPopup(Clone)/ActionButton"));
		host.RunSeconds(0.5f);
		screen = host.Show();
		Assert.DoesNotContain("(MOTDPopup)", screen);
		Assert.Contains("(ShopPopup)", screen);
		host.Quit();
	}

	[Fact]
	public void WithTheServerDownTheGamePanicsAndItsButtonRestartsIntoTheTownOnceTheServerIsBack()
	{
		string dir = Dir();
		int port = TestGame.FreePort();

		PlayerPreferences.m_MusicLevel = null;
		PlayerPreferences.m_SoundLevel = null;
		EngineHost.Reset();
		GameHost host = new GameHost(null, Path.Combine(dir, "client"));
		host.Start("http://127.0.0.1:" + port + "/");
		Assert.True(host.RunUntil(() => host.Show().Contains("popup: RootScreen/PanicPopup"), 30f), host.Show());
		Assert.Contains("PanicPopup/Button1/ButtonLabel: Try Again", host.Show());

		// The server comes back on the same address; the panic popup's button restarts the game.
		System.Threading.Thread server = new System.Threading.Thread(() => GameServer.Program.Main(new[] { "--port", port.ToString(), "--data", Path.Combine(dir, "server"), "--newplayer", Path.Combine(AppContext.BaseDirectory, "Data", "town.json") }));
		server.IsBackground = true;
		server.Start();
		System.Threading.Thread.Sleep(2000);
		Assert.True(host.Tap("RootScreen/PanicPopup/Button1"));
		Assert.True(host.RunUntil(() => host.ActiveSceneName() == "MapScene" && !host.Show().Contains("LoadingUI") && host.ClickAlert("Cancel"), 30f), host.Show());
		string screen = host.Show();
		Assert.DoesNotContain("PanicPopup", screen);
		Assert.Contains("HUD(Clone)/CoinLabel: 1,000", screen);
		host.Quit();
	}

	[Fact]
	public void AnAccountTheServerSuspendedEndsInTheGamesBanMessage()
	{
		string dir = Dir();
		TestGame.StartGame(Server(dir), Path.Combine(dir, "client")).Quit();
		// The operator suspends the account in the server's data and starts the server again on it.
		string path = Path.Combine(dir, "server", "state.json");
		System.Text.Json.Nodes.JsonObject state = (System.Text.Json.Nodes.JsonObject)System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(path));
		foreach (KeyValuePair<string, System.Text.Json.Nodes.JsonNode> account in (System.Text.Json.Nodes.JsonObject)state["Accounts"])
			account.Value["Banned"] = 1;
		File.WriteAllText(path, state.ToJsonString());
		string url = Server(dir);

		try
		{
			GameHost host = Launch(url, Path.Combine(dir, "client"));
			Assert.True(host.RunUntil(() => host.Show().Contains("PanicPopup/TitleLabel: Account Suspended"), 30f), host.Show());
			host.Quit();
		}
		finally
		{
			GameConstants.PANIC_COUNTER = 0;
		}
	}

	const string Dev = Root + "DeveloperPopup(Clone)/ScrollContainer/Grid/";

	/// <summary>
	/// A device the server marks as staging (its --stage option: the DEV_DEVICE preference TransactionManager keeps when a
	/// batch answer says Stage): at its next start it stays on the game's server setting, the developer panel lists the options of a
	/// non-dev environment, and they run against the server stand-in.
	/// </summary>
	[Fact]
	public void OnAStagingDeviceTheDeveloperPanelListsTheProdOptionsAndItsResetForgetsTheDevice()
	{
		string dir = Dir();
		string url = Server(dir, "--stage", "*");
		// The server's staging mark reaches the device with the first batch.
		TestGame.StartGame(url, Path.Combine(dir, "client")).Quit();
		Assert.Contains("DEV_DEVICE\tTRUE", File.ReadAllText(Path.Combine(dir, "client", "PlayerPrefs.txt")));
		// The next start, with the preference the device saved (a reset engine starts with none in memory).
		EngineHost.Reset();
		PlayerPrefs.SetString("DEV_DEVICE", "TRUE");
		GameHost host = new GameHost(null, Path.Combine(dir, "client"));
		try
		{
			host.Start(url);
			Assert.True(host.RunUntil(() => host.ActiveSceneName() == "MapScene" && !host.Show().Contains("LoadingUI") && host.Show().Contains("Continue on Staging?"), 30f), host.Show());
			Assert.Equal(url, GameConstants.BASE_SERVER_URL);
			Assert.Equal("staging", GameEnvironment.ENVIRONMENT);
			Assert.True(host.Tap(Root + "DefaultPopup(Clone)/Button2"));
			// Then the town's push prompt, when due, else the day's offer.
			host.RunUntil(() => host.ClickAlert("Cancel") || host.Tap(Root + "LTOPopup(Clone)/CloseButton"), 3f);

			Assert.True(host.Tap(Hud + "DevSettingsButton"));
			host.RunSeconds(1f);
			string screen = host.Show();
			foreach (string option in new[] { "RestartApp", "SaveAccount", "AssumeIdentity", "ResetAccount", "LTO", "TimeTracker", "ClearCache" })
			{
				Assert.Contains("Grid/Dev_" + option + "/NameLabel", screen);
			}
			// Listed only in the editor or the dev environment.
			Assert.DoesNotContain("Dev_DemiGod", screen);
			Assert.DoesNotContain("Dev_GrantResources", screen);

			Assert.True(host.Tap(Dev + "Dev_TimeTracker"));
			host.RunSeconds(0.5f);
			// The timings TimeTracker measured, longest first: the start's among them.
			Assert.Matches(@"LoadTimesPopup\(Clone\)/TimesLabel: .*Total\.Init: [\d,]+ ms", host.Show());
			Assert.True(host.Tap(Root + "LoadTimesPopup(Clone)/CloseButton"));
			host.RunSeconds(0.5f);

			// The panel's restart: the game starts again into the town, with the staging question as at any start.
			Assert.True(host.Tap(Hud + "DevSettingsButton"));
			host.RunSeconds(1f);
			Assert.True(host.Tap(Dev + "Dev_RestartApp"));
			Assert.True(host.RunUntil(() => host.ActiveSceneName() == "MapScene" && !host.Show().Contains("LoadingUI") && host.Show().Contains("Continue on Staging?"), 30f), host.Show());
			Assert.True(host.Tap(Root + "DefaultPopup(Clone)/Button2"));
			host.RunUntil(() => host.ClickAlert("Cancel") || host.Tap(Root + "LTOPopup(Clone)/CloseButton"), 3f);
			host.RunSeconds(0.5f);
			Assert.Contains("HUD(Clone)/CoinLabel: 1,000", host.Show());

			// Save account: this state kept by the server under the name typed; assume identity of a name no account
			// has: the game's message.
			const string Find = Root + "PVPFindOpponentPopup(Clone)/";
			Assert.True(host.Tap(Hud + "DevSettingsButton"));
			host.RunSeconds(1f);
			Assert.True(host.Tap(Dev + "Dev_SaveAccount"));
			host.RunSeconds(1f);
			Assert.True(host.Type(Find + "NameButton/NameField My Town"));
			Assert.True(host.Tap(Find + "ConfirmButton"));
			Assert.True(host.RunUntil(() => host.Show().Contains("FlyupText(Clone)/Text: Saved blob as My Town"), 5f), host.Show());
			Assert.True(host.Tap(Hud + "DevSettingsButton"));
			host.RunSeconds(1f);
			Assert.True(host.Tap(Dev + "Dev_AssumeIdentity"));
			host.RunSeconds(1f);
			Assert.True(host.Type(Find + "NameButton/NameField Nobody Here"));
			Assert.True(host.Tap(Find + "ConfirmButton"));
			Assert.True(host.RunUntil(() => host.Show().Contains("FlyupText(Clone)/Text: Couldn't find a user with screen name Nobody Here"), 5f), host.Show());
			Assert.True(host.Tap(Find + "CloseButton"));
			host.RunSeconds(0.5f);

			Assert.True(host.Tap(Hud + "DevSettingsButton"));
			host.RunSeconds(1f);
			Assert.True(host.Tap(Dev + "Dev_ResetAccount"));
			host.RunSeconds(0.5f);
			Assert.Contains("DefaultPopup(Clone)/TitleLabel: Reset Account?", host.Show());
			Assert.True(host.Tap(Root + "DefaultPopup(Clone)/Button1"));
			Assert.True(host.RunUntil(() => host.Show().Contains("DefaultNoXPopup(Clone)/TitleLabel: Reset Complete!"), 10f), host.Show());
			host.Quit();

			// The server forgot the device: it gets a new account from the start.
			System.Text.Json.Nodes.JsonObject state = (System.Text.Json.Nodes.JsonObject)System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "server", "state.json")));
			Assert.Single((System.Text.Json.Nodes.JsonObject)state["Accounts"]);
			Assert.NotNull(state["Blobs"]["My Town"]["map"]["Fixtures"]["fixture_guildhall"]);
			Assert.Empty((System.Text.Json.Nodes.JsonObject)state["Devices"]);
		}
		finally
		{
			GameConstants.IS_STAGE_DEVICE = false;
			GameConstants.ENABLE_DEV_PANEL = false;
			GameEnvironment.ENVIRONMENT = "prod";
		}
	}
}
