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
		// The day's offer first: the push prompt's flag is kept since the first start.
		Assert.True(host.RunUntil(() => host.Tap(Hud + "LTOPopup(Clone)/CloseButton"), 30f), host.Show());
		Assert.True(host.RunUntil(() => host.Show().Contains(row), 30f), host.Show());
		Assert.DoesNotContain(popup, host.Show());
		Assert.Contains("HUD(Clone)/CoinLabel: 100", host.Show());
		host.Quit();
	}
}
