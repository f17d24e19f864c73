// Stands in for the game's server: a console program on 127.0.0.1 that answers the HTTP protocol the
// client code defines (version, liveContent, createAccount, login, accountCheck, inventoryReport, batch,
// readonlybatch) and, under static/, the game's static files (StaticFiles: the asset manifest and bundles).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// The command line: --port N, --data DIR, --key SECRET, --newplayer FILE, --stage ACCOUNT.
	/// </summary>
	public class Settings
	{
		public int Port = 62337;
		public string DataDir = Path.Combine(Path.GetTempPath(), "GameServer");
		// The shared secret of the response hash; the client's GameConstants.PHASMERS_EMBERS holds the same placeholder.
		public string Key = "YOUR_SECRET_KEY";
		// The content version the version call hands out (the client's GameConstants.MANIFEST_VERSION placeholder).
		public string ManifestVersion = "dev";
		// The starting state of each new player (a town of its own for a run or a test).
		public string NewPlayer = Path.Combine(AppContext.BaseDirectory, "newplayer.json");
		// The account the batch answers mark as a staging account (its user id or screen name; * for every account).
		public string Stage = "";

		public static Settings Parse(string[] args)
		{
			Settings s = new Settings();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port": s.Port = int.Parse(args[i + 1]); break;
					case "--data": s.DataDir = args[i + 1]; break;
					case "--key": s.Key = args[i + 1]; break;
					case "--newplayer": s.NewPlayer = args[i + 1]; break;
					case "--stage": s.Stage = args[i + 1]; break;
					default: throw new ArgumentException("Unknown option " + args[i]);
				}
			}
			return s;
		}
	}

	public static class Program
	{
		public static int Main(string[] args)
		{
			Settings settings;
			try
			{
				settings = Settings.Parse(args);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine("usage: GameServer [--port 62337] [--data DIR] [--key SECRET] [--newplayer FILE] [--stage ACCOUNT]");
				return 2;
			}

			Store store = new Store(settings.DataDir, settings.NewPlayer);
			Services services = new Services(store, settings);
			StaticFiles files = new StaticFiles(Path.Combine(AppContext.BaseDirectory, "manifest.txt"));

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + settings.Port + "/");
			listener.Start();
			Console.WriteLine("GameServer listening on http://127.0.0.1:" + settings.Port + "/ (data " + settings.DataDir + ")");

			while (listener.IsListening)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Handle(context, services, files);
				}
				catch (Exception e)
				{
					Console.WriteLine("Error on " + context.Request.Url.AbsolutePath + ": " + e);
					Reply(context, 500, "Server error");
				}
			}
			return 0;
		}

		private static void Handle(HttpListenerContext context, Services services, StaticFiles files)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath.Trim('/');
			if (path.StartsWith("static/"))
			{
				byte[] file = files.Get(path.Substring("static/".Length), services.ManifestVersion);
				if (file == null)
				{
					Console.WriteLine("No static file /" + path);
					Reply(context, 404, "Not found");
				}
				else
					Reply(context, 200, file);
				return;
			}
			System.Collections.Specialized.NameValueCollection query = request.QueryString;
			switch (path)
			{
				case "version":
					Reply(context, 200, Protocol.Plain(services.Version(query["platform"], query["clientVersion"])));
					break;
				case "liveContent":
					Reply(context, 200, Protocol.Plain(services.LiveContent(query["platform"], query["clientVersion"], query["manifestVersion"])));
					break;
				case "createAccount":
					Reply(context, 200, Protocol.Plain(services.CreateAccount(query, Protocol.ReadJson(request))));
					break;
				case "login":
					Reply(context, 200, Protocol.Plain(services.Login(query["platformId"], query["platformUserId"], query["userPIN"])));
					break;
				case "accountCheck":
					Reply(context, 200, Protocol.Plain(services.AccountCheck(query["platformId"], query["platformUserId"])));
					break;
				case "inventoryReport":
					Reply(context, 200, Protocol.Plain(services.InventoryReport(Protocol.ReadJson(request) ?? new JsonObject())));
					break;
				case "batch":
				case "readonlybatch":
					JsonObject top = Protocol.ReadJson(request);
					if (top == null)
					{
						Reply(context, 400, "Expected a JSON batch");
						return;
					}
					JsonObject body = services.Batch(top, path == "readonlybatch");
					Reply(context, 200, Protocol.Framed(body, top, services.Key));
					break;
				default:
					Console.WriteLine("Unknown endpoint " + request.HttpMethod + " /" + path);
					Reply(context, 404, "Not found");
					break;
			}
		}

		private static void Reply(HttpListenerContext context, int status, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			context.Response.ContentType = "text/plain; charset=utf-8";
			Reply(context, status, bytes);
		}

		private static void Reply(HttpListenerContext context, int status, byte[] bytes)
		{
			context.Response.StatusCode = status;
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.OutputStream.Close();
		}
	}
}
