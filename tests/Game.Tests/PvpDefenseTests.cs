using System;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

/// <summary>Being attacked: the defender's town locked while another player's fight on it runs.</summary>
public class PvpDefenseTests
{
	const string Hud = "UI Roots/UI Root (HUD)/";

	/// <summary>A call of another player's client (Ada's), posted to the server at url as a batch of its own.</summary>
	internal static JsonObject Call(string url, JsonObject account, string method, JsonObject args)
	{
		JsonObject top = new JsonObject
		{
			["Userid"] = account["platformUserId"].DeepClone(),
			["AuthHash"] = account["authHash"].DeepClone(),
			["Batch"] = new JsonObject { ["Calls"] = new JsonArray { new JsonObject { ["SequenceNum"] = 0, ["ServiceInvoked"] = method.Split('/')[0], ["MethodInvoked"] = method.Split('/')[1], ["Args"] = args } } }
		};
		using (HttpClient http = new HttpClient())
		{
			string framed = http.PostAsync(url + "batch", new StringContent(top.ToJsonString())).Result.Content.ReadAsStringAsync().Result;
			return JsonNode.Parse(framed)["b"]["CallResponses"][0]["Data"] as JsonObject;
		}
	}

	[Fact]
	public void ATownAttackedWhileItsGameRunsIsLockedUntilTheFightEndsThenReloadsWithTheBattle()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		string server = Path.Combine(dir, "server");
		// Ada's account is in the folder before the server that Brom plays on starts from it.
		Services saved = new Services(new Store(server, Path.Combine(AppContext.BaseDirectory, "Data", "pvp-ada.json")), new Settings { DataDir = server });
		JsonObject ada = saved.CreateAccount(new System.Collections.Specialized.NameValueCollection { { "deviceId", "ada-device" }, { "platformId", "android" } }, null);
		string url = TestGame.RunServer(server, "pvp-brom.json");
		// A new process: no panic counted yet.
		GameConstants.PANIC_COUNTER = 0;
		GameHost host = TestGame.StartGame(url, Path.Combine(dir, "brom"));
		// His town's first calls answered.
		host.RunSeconds(3f);

		// Ada's fight on Brom's town begins.
		string brom = (string)Call(url, ada, "PvpService/InspectOpponent", new JsonObject { ["isFirstSearch"] = true })["opponentId"];
		Assert.Null(Call(url, ada, "PvpService/StartCombat", new JsonObject { ["opponentId"] = brom, ["heroIds"] = new JsonArray("ada_rogue", "ada_magician"), ["power"] = 48 })["errorCode"]);
		// Brom's next call (his guild hall's upgrade) finds his town changed: the game reloads it, locked, for the fight's 90 seconds.
		host.Touch(new UnityEngine.Vector2(633, 171));
		host.RunSeconds(0.5f);
		Assert.True(host.Tap(Hud + "ContextMenuRoot(Clone)/ContextUpgrade"), host.Show());
		host.RunSeconds(0.5f);
		Assert.True(host.Tap(Hud + "GuildHallUpgradePopup(Clone)/UpgradeButton"), host.Show());
		Assert.True(host.RunUntil(() => host.Show().Contains("PanicPopup/TitleLabel: Data Sync"), 5f), host.Show());
		Assert.True(host.Tap("RootScreen/PanicPopup/Button1"), host.Show());
		string popup = Hud + "UnderAttackPopup(Clone)/";
		Assert.True(host.RunUntil(() => host.Show().Contains(popup + "BodyLabel: Ada is attacking"), 30f), host.Show());
		Assert.Matches("TimerLabel: 1m (2|1)", host.Show());
		// Still locked at its polls; the fight's end lifts the lock at the next one, and the town reloads with the battle.
		host.RunSeconds(6f);
		Assert.Contains(popup, host.Show());
		Assert.Null(Call(url, ada, "PvpService/FinishCombat", new JsonObject { ["victory"] = true, ["forfeitTime"] = -1 })["errorCode"]);
		string row = Hud + "GatehouseLogPopup(Clone)/ScrollPanel/DefenseDefeatItem(Clone)/NameLabel: Ada";
		Assert.True(host.RunUntil(() => host.Show().Contains(row), 30f), host.Show());
		Assert.DoesNotContain(popup, host.Show());
		Assert.Contains("HUD(Clone)/CoinLabel: 100", host.Show());
		// The reloaded town asks for notifications again: answered, so that no alert outlives this game.
		Assert.True(host.RunUntil(() => host.ClickAlert("Cancel"), 10f), host.Show());
		host.Quit();
	}

	[Fact]
	public void TheLockLastsUntilTheFightsResultOrAMinutePastItsTimeAndTheNextLoginBringsTheDefenderUpToDate()
	{
		string server = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		System.Collections.Specialized.NameValueCollection device = new System.Collections.Specialized.NameValueCollection { { "deviceId", "brom-device" }, { "platformId", "android" } };
		JsonObject brom = new Services(new Store(server, Path.Combine(AppContext.BaseDirectory, "Data", "pvp-brom.json")), new Settings { DataDir = server }).CreateAccount(device, null);
		Store store = new Store(server, Path.Combine(AppContext.BaseDirectory, "Data", "pvp-ada.json"));
		Services services = new Services(store, new Settings { DataDir = server });
		JsonObject ada = services.CreateAccount(new System.Collections.Specialized.NameValueCollection { { "deviceId", "ada-device" }, { "platformId", "android" } }, null);
		JsonObject bromPlayer = store.PlayerState((string)brom["platformUserId"])["player"] as JsonObject;

		TownServerTests.Call(services, ada, "PvpService/InspectOpponent", new JsonObject { ["isFirstSearch"] = true });
		TownServerTests.Call(services, ada, "PvpService/StartCombat", new JsonObject { ["opponentId"] = brom["platformUserId"].DeepClone(), ["heroIds"] = new JsonArray("ada_rogue") });
		JsonObject login = TownServerTests.Call(services, brom, "UserService/InitUser", new JsonObject());
		Assert.True((bool)login["pvpLocked"]);
		Assert.Equal("Ada", (string)login["pvpLockedBy"]);
		Assert.InRange((long)login["pvpLockTime"] - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 88, 90);
		// Logged in again, his calls are taken; the lock holds a minute past the fight's time, then lapses.
		Assert.Null(TownServerTests.Call(services, brom, "UserService/PingOnlineStatus", new JsonObject())["errorCode"]);
		bromPlayer["PvpLockEnd"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 59000;
		Assert.True((bool)TownServerTests.Call(services, brom, "UserService/PollPVPStatus", new JsonObject())["pvpLocked"]);
		bromPlayer["PvpLockEnd"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 61000;
		Assert.False((bool)TownServerTests.Call(services, brom, "UserService/PollPVPStatus", new JsonObject())["pvpLocked"]);
		// The fight's result, however late, changes his town: refused as out of date until he logs in again, unlocked.
		TownServerTests.Call(services, ada, "PvpService/FinishCombat", new JsonObject { ["victory"] = false });
		Assert.Equal(6, (int)TownServerTests.Call(services, brom, "UserService/PingOnlineStatus", new JsonObject())["errorCode"]);
		Assert.Null(TownServerTests.Call(services, brom, "UserService/InitUser", new JsonObject())["pvpLocked"]);
		Assert.Null(TownServerTests.Call(services, brom, "UserService/PingOnlineStatus", new JsonObject())["errorCode"]);
	}
}
