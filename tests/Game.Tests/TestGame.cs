using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using GameServer;
using UnityEngine;
using Xunit;

// The engine's state is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What the boot steps set up for the parts under test: a fresh engine, the entity templates read from
/// Resources as in the editor, the game clock; and the server stand-in, in-process.
/// </summary>
public static class TestGame
{
	public static void Start()
	{
		EngineHost.Reset();
		EngineHost.ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
		GameConstants.PARSE_ENTITY_TEMPLATES = true;
		ServiceLocator.EntityTemplates = new EntityTemplateManager();
		ServiceLocator.EntityTemplates.loadTemplatesFromPrefab();
		// The clock as the frame loop and the first batch answer set it.
		ServiceLocator.time = new GameTime();
		ServiceLocator.time.updateTimers();
		ServiceLocator.time.serverAbsoluteTimeInMilliseconds = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		ServiceLocator.time.updateTimers();
		ServiceLocator.EventManager = new EventManager();
	}

	/// <summary>
	/// The server stand-in's answer to the InitUser call of a new account (its own data folder), as the client's JSON
	/// reader reads it.
	/// </summary>
	public static Dictionary<string, object> InitUserAnswer()
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		Services services = new Services(new Store(dir, Path.Combine(AppContext.BaseDirectory, "newplayer.json")), new Settings { DataDir = dir });
		JsonObject account = services.CreateAccount(new System.Collections.Specialized.NameValueCollection { { "deviceId", "test-device" }, { "platformId", "android" } }, null);
		JsonObject top = new JsonObject
		{
			["Userid"] = account["platformUserId"].DeepClone(),
			["AuthHash"] = account["authHash"].DeepClone(),
			["Batch"] = new JsonObject { ["Calls"] = new JsonArray { new JsonObject { ["SequenceNum"] = 0, ["ServiceInvoked"] = "UserService", ["MethodInvoked"] = "InitUser" } } }
		};
		Dictionary<string, object> body = Json.Deserialize(Protocol.Serialize(services.Batch(top, false))) as Dictionary<string, object>;
		return ((body["CallResponses"] as List<object>)[0] as Dictionary<string, object>)["Data"] as Dictionary<string, object>;
	}

	/// <summary>The server stand-in's answer to one call of the account, sent as a batch of its own.</summary>
	internal static JsonObject Call(Services services, JsonObject account, string method, JsonObject args)
	{
		JsonObject top = new JsonObject
		{
			["Userid"] = account["platformUserId"].DeepClone(),
			["AuthHash"] = account["authHash"].DeepClone(),
			["Batch"] = new JsonObject { ["Calls"] = new JsonArray { new JsonObject { ["SequenceNum"] = 0, ["ServiceInvoked"] = method.Split('/')[0], ["MethodInvoked"] = method.Split('/')[1], ["Args"] = args } } }
		};
		return (services.Batch(top, false)["CallResponses"] as JsonArray)[0]["Data"] as JsonObject;
	}

	/// <summary>The player InitUserTransaction makes from that answer.</summary>
	public static Player LoadPlayer(Dictionary<string, object> initUser)
	{
		GameState.Player = new GameObject("Player").AddComponent<Player>();
		GameState.Player.loadFromServerData(initUser["player"] as Dictionary<string, object>, true);
		return GameState.Player;
	}

	/// <summary>
	/// A free port of 127.0.0.1 below the system's range of outgoing ports (32768 and up), so that no connection made
	/// meanwhile takes it before the server binds it (a bind that fails ends the test process).
	/// </summary>
	public static int FreePort()
	{
		System.Random random = new System.Random();
		while (true)
		{
			int port = random.Next(20000, 32768);
			try
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, port);
				probe.Start();
				probe.Stop();
				return port;
			}
			catch (SocketException)
			{
			}
		}
	}

	/// <summary>The server stand-in's program on a free port of 127.0.0.1, serving until the test process ends.</summary>
	public static string RunServer(string key, params string[] options)
	{
		int port = FreePort();
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		List<string> args = new List<string> { "--port", port.ToString(), "--data", dir, "--key", key };
		args.AddRange(options);
		Thread thread = new Thread(() => GameServer.Program.Main(args.ToArray()));
		thread.IsBackground = true;
		thread.Start();
		for (int i = 0; i < 200; i++)
		{
			try
			{
				using (TcpClient client = new TcpClient("127.0.0.1", port))
				{
					break;
				}
			}
			catch (SocketException)
			{
				Thread.Sleep(50);
			}
		}
		return "http://127.0.0.1:" + port + "/";
	}

	/// <summary>
	/// The game started by the host's code against a server stand-in of its own, as a new player whose starting
	/// state is the file under tests/Data (null: the server's newplayer.json), run until the town shows and its
	/// prompt is answered.
	/// </summary>
	public static GameHost StartInTown(string newPlayer = null)
	{
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		return StartGame(RunServer(Path.Combine(dir, "server"), newPlayer), Path.Combine(dir, "client"));
	}

	/// <summary>
	/// The server stand-in on a free port, keeping its accounts in the data folder (a second server on the same
	/// folder finds the accounts the first one saved), its new players starting from the file under tests/Data.
	/// </summary>
	public static string RunServer(string dataDir, string newPlayer)
	{
		List<string> args = new List<string> { "--data", dataDir };
		if (newPlayer != null)
			args.AddRange(new[] { "--newplayer", Path.Combine(AppContext.BaseDirectory, "Data", newPlayer) });
		return RunServer("YOUR_SECRET_KEY", args.ToArray());
	}

	/// <summary>
	/// The game started by the host's code against the server at url, as the player whose PlayerPrefs are in
	/// clientDir (a new folder: a new player), run until the town shows and its prompt is answered.
	/// </summary>
	public static GameHost StartGame(string url, string clientDir)
	{
		EngineHost.Reset();
		// A new process: the credentials of a game run before in this one are gone.
		GameState.Authentication = new Authentication();
		GameHost host = new GameHost(null, clientDir);
		host.Start(url);
		Assert.True(host.RunUntil(() => host.ActiveSceneName() == "MapScene" && !host.Show().Contains("LoadingUI"), 30f), host.Show());
		// The start's prompt answered: the push prompt at a first start and again three days on (the server keeps
		// its flag), else the day's offer.
		if (!host.RunUntil(() => host.ClickAlert("Cancel"), 2f) && host.Tap("UI Roots/UI Root (HUD)/LTOPopup(Clone)/CloseButton"))
			host.RunSeconds(0.5f);
		return host;
	}

	/// <summary>A new account on the running server stand-in, made through its createAccount endpoint.</summary>
	public static void CreateAccount(string url, out string userId, out string authHash)
	{
		using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
		{
			Dictionary<string, object> data = (Json.Deserialize(http.GetStringAsync(url + "createAccount?deviceId=" + Guid.NewGuid().ToString("N") + "&platformId=android").Result) as Dictionary<string, object>)["Data"] as Dictionary<string, object>;
			userId = (string)data["platformUserId"];
			authHash = (string)data["authHash"];
		}
	}

	/// <summary>
	/// The game's transaction manager posting to the server at url as the signed-in account: what the boot
	/// steps set up for it (a clock not yet synced, update queue, coroutine runner, scene manager, inbox, stats, credentials).
	/// </summary>
	public static TransactionManager Transactions(string url, string userId, string authHash)
	{
		GameConstants.BASE_SERVER_URL = url;
		GameState.Authentication.PlatformUserId = userId;
		GameState.Authentication.AuthenticationToken = authHash;
		ServiceLocator.time = new GameTime();
		ServiceLocator.time.updateTimers();
		ServiceLocator.UpdateQueue = new UpdateQueue();
		ServiceLocator.CoroutineEngine = new GameObject("Coroutines").AddComponent<CoroutineRunner>();
		ServiceLocator.SceneManager = new GameObject("SceneManager").AddComponent<SceneManager>();
		ServiceLocator.Inbox = new InboxManager();
		ServiceLocator.Stats = new StatsManager();
		ServiceLocator.TransactionManager = new TransactionManager();
		ServiceLocator.TransactionManager.Init();
		return ServiceLocator.TransactionManager;
	}

	public static bool RunFramesUntil(Func<bool> condition, int maxFrames = 600)
	{
		for (int i = 0; i < maxFrames && !condition(); i++)
		{
			EngineHost.RunFrame(1f / 30f);
			Thread.Sleep(5);
		}
		return condition();
	}
}

/// <summary>
/// A test of the game: starts it as TestGame.Start does, and afterwards puts back the game's statics it set, so a
/// test after it (the host's start among them) begins from a fresh process's state.
/// </summary>
public abstract class GameTest : IDisposable
{
	// Read as each test begins, before TestGame.Start sets them.
	readonly string BaseServerUrl = GameConstants.BASE_SERVER_URL;
	readonly bool ParseEntityTemplates = GameConstants.PARSE_ENTITY_TEMPLATES;

	protected GameTest()
	{
		TestGame.Start();
	}

	public void Dispose()
	{
		foreach (string field in new[] { "EntityTemplates", "time", "EventManager", "Stats", "UpdateQueue", "CoroutineEngine", "SceneManager", "Inbox", "TransactionManager", "Chat", "PvpManager" })
		{
			typeof(ServiceLocator).GetField(field).SetValue(null, null);
		}
		// The billing plug-in's events outlive the managers that listen to them.
		foreach (System.Reflection.FieldInfo field in typeof(GoogleIABManager).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
		{
			if (typeof(Delegate).IsAssignableFrom(field.FieldType))
			{
				field.SetValue(null, null);
			}
		}
		GameState.Player = null;
		GameState.Map = GameState.PlayerMap = null;
		GameState.Authentication = new Authentication();
		GameConstants.BASE_SERVER_URL = BaseServerUrl;
		GameConstants.PARSE_ENTITY_TEMPLATES = ParseEntityTemplates;
		EngineHost.Reset();
	}
}

/// <summary>A plain script to run coroutines on, as the game's root object does.</summary>
public class CoroutineRunner : MonoBehaviour
{
}
