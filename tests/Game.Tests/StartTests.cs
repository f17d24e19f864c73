using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The start as a player sees it: the server stand-in on a free 127.0.0.1 port (in-process), the host's
/// code driving the game from the root scene into the town and its first-time flow.
/// </summary>
public class StartTests
{
	[Fact]
	public void NewPlayerLandsInTheFirstTimeFlowWithTheHudShowingTheirResources()
	{
		string work = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));
		int port = TestGame.FreePort();
		Thread server = new Thread(() => GameServer.Program.Main(new[] { "--port", port.ToString(), "--data", Path.Combine(work, "server") }));
		server.IsBackground = true;
		server.Start();
		Assert.True(WaitForPort(port, TimeSpan.FromSeconds(20)), "the server stand-in did not start");

		EngineHost.Reset();
		GameHost host = new GameHost(null, Path.Combine(work, "client"));
		host.Start("http://127.0.0.1:" + port + "/");
		bool inTown = host.RunUntil(() => host.ActiveSceneName() == "MapScene" && host.Show().Contains("CoinLabel: 1,000") && !host.Show().Contains("LoadingUI")
			&& host.Show().Contains("HintTooltip"), 30f);
		string screen = host.Show();
		host.Quit();

		Assert.True(inTown, screen);
		// The game ran as the device it is built for, its purchase checks in force, templates from the GameData bundle.
		Assert.Equal(RuntimePlatform.Android, Application.platform);
		Assert.False(GameConstants.isEditor);
		Assert.Equal("prod", GameEnvironment.ENVIRONMENT);
		Assert.False(GameConstants.PARSE_ENTITY_TEMPLATES);
		Assert.Contains("scene: MapScene", screen);
		// The town reported ready: the loading screen is hidden.
		Assert.DoesNotContain("LoadingUI", screen);
		// The new player's wallet (stubs/GameServer/newplayer.json) on the town HUD.
		Assert.Contains("FoodLabel: 500/5000", screen);
		Assert.Contains("MaterialLabel: 100", screen);
		Assert.Contains("PremiumLabel: 50", screen);
		// The first-time flow (no completion counter in newplayer.json): its first hint, the town's buttons held back.
		Assert.Contains("HUD(Clone)/HintTooltip/Text: Touch the Portal to call your first hero.", screen);
		Assert.DoesNotContain("BuildButton", screen);
	}

	[Fact]
	public void TemplatesOfTheGameDataBundleKeepTheirDataThroughInstantiate()
	{
		EngineHost.Reset();
		EngineHost.ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
		GameDataBundle bundle = new GameDataBundle();

		Assert.Null(bundle.Asset("Gameboard", "EntityIndex"));
		GameObject index = (GameObject)bundle.Asset(GameDataBundle.BundleName, "EntityIndex");
		Assert.NotNull(index.GetComponent<EntityTemplateIndex>());
		Assert.False(index.activeSelf);

		// What createEntityByName makes of a template: a clone, keeping what Unity serializes.
		GameObject triggers = (GameObject)UnityEngine.Object.Instantiate(bundle.Asset(GameDataBundle.BundleName, "e_map_start_triggers"));
		TriggerData[] onStart = triggers.GetComponent<TriggerComponent>().GetTriggersByKey("OnStart");
		Assert.Equal(6, onStart.Length);
		Assert.Equal("EnableAllInteractions", onStart[0].ActionType);
		// The first-time flow's scripts, each started by its counters (requirements kept through the clone).
		Assert.Equal("StartScriptedUX", onStart[1].ActionType);
		Assert.Equal("e_uxscript_ftue_portal", onStart[1].ActionKey);
		Assert.Equal(2, onStart[1].Requirements.Requirements.Length);
		Assert.Null(triggers.GetComponent<TriggerComponent>().GetTriggersByKey("OnSell"));

		GameObject hall = (GameObject)UnityEngine.Object.Instantiate(bundle.Asset(GameDataBundle.BundleName, "e_building_guildhall_01"));
		AssetComponent asset = hall.GetComponent<AssetComponent>();
		Assert.Equal("e_building_guildhall_01", asset.Fixture);
		Assert.NotNull(asset.FixtureStates);
		Assert.Null(asset.FixtureStates.Default);
		Assert.Null(bundle.Asset(GameDataBundle.BundleName, "e_no_such_template"));
		EngineHost.Reset();
	}

	static bool WaitForPort(int port, TimeSpan timeout)
	{
		DateTime end = DateTime.UtcNow + timeout;
		while (DateTime.UtcNow < end)
		{
			try
			{
				using (TcpClient client = new TcpClient())
				{
					client.Connect(IPAddress.Loopback, port);
					return true;
				}
			}
			catch (SocketException)
			{
				Thread.Sleep(100);
			}
		}
		return false;
	}
}
