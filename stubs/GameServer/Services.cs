// Stands in for the game's server: the answers to each endpoint and to each Service/Method of a batch,
// computed from the request and the accounts and player state the Store keeps. The calls of each part of the
// game are answered in a file of their own (a part of this class): a method marked [Answers("Service/Method")]
// taking the Call.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>Marks a method of Services as the answer to these batch calls ("Service/Method").</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class AnswersAttribute : Attribute
	{
		public readonly string[] Calls;

		public AnswersAttribute(params string[] calls)
		{
			Calls = calls;
		}
	}

	/// <summary>One call of a batch: the account that sent it, its player state and the call's arguments.</summary>
	public class Call
	{
		public JsonObject Account;
		public JsonObject Player;
		public JsonObject Map;
		public JsonObject Args;
		public long Now;
	}

	public partial class Services
	{
		internal const int ERROR_OPERATION_FAILED = 1;
		private const int ERROR_INVALID_USER_ID = 2;
		private const int ERROR_INVALID_USER_PIN = 3;

		private readonly Store m_Store;
		private readonly Settings m_Settings;

		private readonly Dictionary<string, Func<Call, JsonObject>> m_Answers = new Dictionary<string, Func<Call, JsonObject>>();

		public Services(Store store, Settings settings)
		{
			m_Store = store;
			m_Settings = settings;
			foreach (System.Reflection.MethodInfo method in typeof(Services).GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			{
				AnswersAttribute answers = (AnswersAttribute)Attribute.GetCustomAttribute(method, typeof(AnswersAttribute));
				if (answers != null)
				{
					foreach (string call in answers.Calls)
					{
						m_Answers[call] = (Func<Call, JsonObject>)method.CreateDelegate(typeof(Func<Call, JsonObject>), this);
					}
				}
			}
		}

		public string Key
		{
			get { return m_Settings.Key; }
		}

		private static long NowMs
		{
			get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
		}

		/// <summary>
		/// The version check (ManifestLoadDependencyAction): this server's version and the content version whose asset
		/// manifest the client fetches from the static files (StaticFiles).
		/// </summary>
		public JsonObject Version(string platform, string clientVersion)
		{
			Console.WriteLine("version: platform " + platform + ", client " + clientVersion);
			return new JsonObject { ["serverVersion"] = typeof(Services).Assembly.GetName().Version.ToString(), ["manifestVersion"] = m_Settings.ManifestVersion };
		}

		public string ManifestVersion
		{
			get { return m_Settings.ManifestVersion; }
		}

		/// <summary>
		/// liveContent?platform=..&amp;clientVersion=..&amp;manifestVersion=.. (LiveContentDependencyAction): the seasons of
		/// time-limited content the server runs, {seasonId: {StartTime, EndTime, type, contents}}: those of its data
		/// folder's livecontent.json not yet ended (LiveContentServices.cs); none without it.
		/// </summary>
		public JsonObject LiveContent(string platform, string clientVersion, string manifestVersion)
		{
			JsonObject seasons = RunningSeasons(NowMs / 1000);
			Console.WriteLine("liveContent: platform " + platform + ", client " + clientVersion + ", manifest " + manifestVersion + ": " + seasons.Count + " season(s)");
			return seasons;
		}

		/// <summary>
		/// createAccount?deviceId=..&amp;platformId=..&amp;reset=..&amp;rebind=..: a device that asks to rebind without a reset
		/// gets its account back; otherwise a new account (and player) is bound to the device.
		/// </summary>
		public JsonObject CreateAccount(NameValueCollection query, JsonObject extraInfo)
		{
			string deviceId = query["deviceId"] ?? Protocol.Text(extraInfo, "deviceId");
			string platformId = query["platformId"] ?? "";
			bool reset = string.Equals(query["reset"], "true", StringComparison.OrdinalIgnoreCase);
			bool rebind = string.Equals(query["rebind"], "true", StringComparison.OrdinalIgnoreCase);

			JsonObject account = (!reset && rebind) ? m_Store.FindAccountByDevice(platformId, deviceId) : null;
			if (account == null)
			{
				account = m_Store.CreateAccount(platformId, deviceId, NowMs);
				Console.WriteLine("createAccount: new user " + Protocol.Text(account, "PlatformUserId") + " for device " + deviceId);
			}
			else
			{
				Console.WriteLine("createAccount: device " + deviceId + " rebound to " + Protocol.Text(account, "PlatformUserId"));
			}
			m_Store.Save();
			return new JsonObject
			{
				["platformUserId"] = Protocol.Text(account, "PlatformUserId"),
				["authHash"] = Protocol.Text(account, "AuthHash")
			};
		}

		/// <summary>
		/// login?platformId=..&amp;platformUserId=..&amp;userPIN=..: the account's credentials when the PIN matches.
		/// </summary>
		public JsonObject Login(string platformId, string platformUserId, string userPin)
		{
			JsonObject account = m_Store.FindAccount(platformUserId);
			if (account == null || Protocol.Text(account, "PlatformId") != platformId)
			{
				return Error(ERROR_INVALID_USER_ID, "Unknown user " + platformUserId, true);
			}
			if (Protocol.Text(account, "Pin") != userPin)
			{
				return Error(ERROR_INVALID_USER_PIN, "Wrong PIN", true);
			}
			return new JsonObject
			{
				["authHash"] = Protocol.Text(account, "AuthHash"),
				["mapping"] = Protocol.Text(account, "ScreenName"),
				["platformId"] = platformId,
				["platformUserId"] = platformUserId
			};
		}

		/// <summary>
		/// inventoryReport (InventoryReportingManager, a new day's first session on a device): the device and session
		/// snapshot, logged. The client reads nothing of the answer.
		/// </summary>
		public JsonObject InventoryReport(JsonObject report)
		{
			Console.WriteLine("inventoryReport: user " + Protocol.Text(report, "Userid") + ", " + Protocol.Text(report, "ClientPlatform")
				+ " " + Protocol.Text(report, "AppVersion") + ", manifest " + Protocol.Text(report, "ManifestVersion"));
			return new JsonObject();
		}

		/// <summary>
		/// accountCheck?platformId=..&amp;platformUserId=..: no errorCode when the account exists.
		/// </summary>
		public JsonObject AccountCheck(string platformId, string platformUserId)
		{
			JsonObject account = m_Store.FindAccount(platformUserId);
			if (account == null || Protocol.Text(account, "PlatformId") != platformId)
			{
				Console.WriteLine("accountCheck: unknown user " + platformUserId);
				return Error(ERROR_INVALID_USER_ID, "Unknown user " + platformUserId, true);
			}
			return new JsonObject { ["platformUserId"] = platformUserId };
		}

		/// <summary>
		/// A batch (or read-only batch): each call answered in CallResponses under its SequenceNum. The account is the
		/// one whose user id and auth token the batch carries; the screen name it sends is kept.
		/// </summary>
		public JsonObject Batch(JsonObject top, bool readOnly)
		{
			long now = NowMs;
			string userId = Protocol.Text(top, "Userid");
			JsonObject account = m_Store.FindAccount(userId);
			bool authorized = account != null && Protocol.Text(account, "AuthHash") == Protocol.Text(top, "AuthHash");
			JsonObject state = authorized ? m_Store.PlayerState(userId) : null;
			if (authorized)
			{
				string screenName = Protocol.Text(top, "Screenname");
				if (screenName != "" && screenName != "none")
				{
					account["ScreenName"] = screenName;
				}
				account["LastSeen"] = now;
			}

			JsonArray responses = new JsonArray();
			JsonArray calls = (top["Batch"] as JsonObject)?["Calls"] as JsonArray ?? new JsonArray();
			foreach (JsonNode callNode in calls)
			{
				JsonObject call = callNode as JsonObject;
				string service = Protocol.Text(call, "ServiceInvoked");
				string method = Protocol.Text(call, "MethodInvoked");
				JsonObject data;
				if (account == null)
				{
					data = Error(ERROR_INVALID_USER_ID, "Unknown user " + userId, false);
				}
				else if (!authorized)
				{
					data = Error(ERROR_OPERATION_FAILED, "Bad auth hash", false);
				}
				else
				{
					data = Call(account, state, service, method, call["Args"] as JsonObject ?? new JsonObject(), now);
				}
				responses.Add(new JsonObject
				{
					["SequenceNum"] = call["SequenceNum"]?.DeepClone(),
					["ServiceInvoked"] = service,
					["MethodInvoked"] = method,
					["Data"] = data
				});
			}
			if (authorized)
			{
				m_Store.Save();
			}
			Console.WriteLine((readOnly ? "readonlybatch " : "batch ") + top["BatchId"]?.ToJsonString() + " from " + userId + ": " + calls.Count + " call(s)");
			// An account the operator suspended (its "Banned" set in the data folder's state.json) is told so at each batch.
			JsonObject answer = new JsonObject { ["Time"] = now, ["Banned"] = authorized ? account["Banned"]?.DeepClone() ?? 0 : 0, ["CallResponses"] = responses };
			if (authorized && (m_Settings.Stage == "*" || m_Settings.Stage == userId || (m_Settings.Stage != "" && m_Settings.Stage == Protocol.Text(account, "ScreenName"))))
			{
				answer["Stage"] = true;
			}
			if (LiveSettings() is JsonObject live)
			{
				answer["LiveSettings"] = live;
			}
			return answer;
		}

		private JsonObject Call(JsonObject account, JsonObject state, string service, string method, JsonObject args, long now)
		{
			JsonObject player = state["player"] as JsonObject;
			JsonObject map = state["map"] as JsonObject;
			if (PvpOutOfDate(player, service + "/" + method) is JsonObject outOfDate)
			{
				return outOfDate;
			}
			switch (service + "/" + method)
			{
				case "UserService/InitUser":
					return InitUser(account, player, map, now);
				case "UserService/Idle":
				case "UserService/IdleImmediately":
					// The session ends: the client reads LastLogoutDate back at the next InitUser.
					player["LastLogoutDate"] = now;
					return new JsonObject();
				case "UserService/PingOnlineStatus":
					// The batch itself marked the account as seen now.
					return new JsonObject();
				case "MapService/MoveFixture":
					return MoveFixture(map, args);
				default:
					Func<Call, JsonObject> answer;
					if (m_Answers.TryGetValue(service + "/" + method, out answer))
					{
						// The player's kept inbox messages the client has not had yet travel with the first answer after them.
						Call call = new Call { Account = account, Player = player, Map = map, Args = args, Now = now };
						JsonObject data = answer(call);
						return data["errorCode"] == null ? WithMessages(call, data) : data;
					}
					Console.WriteLine("Unhandled call " + service + "/" + method + ": answered with an empty result");
					return new JsonObject();
			}
		}

		/// <summary>
		/// What InitUserTransaction.onComplete reads: "player" (Player.loadFromServerData), "map" (Map.loadFromServerData,
		/// with "Sync" the server time in seconds), "newDAU" (first login of the UTC day) and the UTC date.
		/// </summary>
		private JsonObject InitUser(JsonObject account, JsonObject player, JsonObject map, long now)
		{
			DateTime today = DateTimeOffset.FromUnixTimeMilliseconds(now).UtcDateTime.Date;
			double lastLogin = player["LastLoginDate"] != null ? double.Parse(player["LastLoginDate"].ToJsonString(), CultureInfo.InvariantCulture) : 0;
			bool newDau = lastLogin <= 0 || DateTimeOffset.FromUnixTimeMilliseconds((long)lastLogin).UtcDateTime.Date != today;
			player["LastLoginDate"] = now;
			CompleteDueUpgrades(account, player, map, now);
			string screenName = Protocol.Text(account, "ScreenName");
			if (screenName != "")
			{
				player["ScreenName"] = screenName;
			}

			JsonObject mapOut = (JsonObject)map.DeepClone();
			mapOut["Sync"] = now / 1000;
			JsonObject answer = new JsonObject
			{
				["player"] = player.DeepClone(),
				["map"] = mapOut,
				["newDAU"] = newDau,
				["currentDay"] = today.Day,
				["currentMonth"] = today.Month,
				["currentYear"] = today.Year
			};
			JsonObject guild = m_Store.FindGuild(Protocol.Text(player["GuildMembership"] as JsonObject, "GuildId"));
			if (guild != null)
			{
				answer["guild"] = guild.DeepClone();
			}
			if (screenName != "")
			{
				ChatAtLogin(answer, account, guild);
			}
			PvpLockAtLogin(answer, player, now);
			return answer;
		}

		/// <summary>
		/// MapMoveFixtureTransaction: the fixture's tile becomes (toX, toY).
		/// </summary>
		private JsonObject MoveFixture(JsonObject map, JsonObject args)
		{
			string entityId = Protocol.Text(args, "entityId");
			JsonObject fixture = (map["Fixtures"] as JsonObject)?[entityId] as JsonObject;
			if (fixture == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No fixture " + entityId, false);
			}
			if (!(fixture["PersistentData"] is JsonObject))
			{
				fixture["PersistentData"] = new JsonObject();
			}
			JsonObject persistent = (JsonObject)fixture["PersistentData"];
			if (!(persistent["Fixture"] is JsonObject))
			{
				persistent["Fixture"] = new JsonObject();
			}
			persistent["Fixture"]["XPos"] = args["toX"]?.DeepClone();
			persistent["Fixture"]["YPos"] = args["toY"]?.DeepClone();
			return new JsonObject();
		}

		/// <summary>
		/// The error the client reads: the plain endpoints compare errorCode as a string, the batch calls as a number.
		/// </summary>
		internal static JsonObject Error(int code, string message, bool codeAsText)
		{
			Console.WriteLine("Error " + code + ": " + message);
			return new JsonObject
			{
				["errorCode"] = codeAsText ? (JsonNode)code.ToString() : code,
				["errorMessage"] = message
			};
		}
	}
}
