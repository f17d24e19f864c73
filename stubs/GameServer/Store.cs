// Stands in for the game's server: the accounts and each player's state, kept in memory and in a JSON file.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// state.json in the data folder: {"Accounts": {userId: account}, "Devices": {"platformId:deviceId": userId},
	/// "Players": {userId: {"player": {...}, "map": {...}}}}. A new player's state is a copy of newplayer.json.
	/// </summary>
	public partial class Store
	{
		private readonly string m_Path;
		private readonly string m_NewPlayerPath;
		private readonly JsonObject m_Root;

		public Store(string dataDir, string newPlayerPath)
		{
			Directory.CreateDirectory(dataDir);
			m_Path = Path.Combine(dataDir, "state.json");
			m_NewPlayerPath = newPlayerPath;
			m_Root = File.Exists(m_Path) ? JsonNode.Parse(File.ReadAllText(m_Path)) as JsonObject : new JsonObject();
			Section("Accounts");
			Section("Devices");
			Section("Players");
		}

		private JsonObject Section(string name)
		{
			if (!(m_Root[name] is JsonObject))
			{
				m_Root[name] = new JsonObject();
			}
			return (JsonObject)m_Root[name];
		}

		public void Save()
		{
			string temp = m_Path + ".tmp";
			File.WriteAllText(temp, m_Root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
			File.Move(temp, m_Path, true);
		}

		public JsonObject FindAccount(string userId)
		{
			return string.IsNullOrEmpty(userId) ? null : Section("Accounts")[userId] as JsonObject;
		}

		public JsonObject FindAccountByDevice(string platformId, string deviceId)
		{
			string userId = Protocol.Text(Section("Devices"), platformId + ":" + deviceId);
			return FindAccount(userId);
		}

		/// <summary>
		/// A new account bound to the device, with its auth token and PIN, and a new player made from newplayer.json.
		/// </summary>
		public JsonObject CreateAccount(string platformId, string deviceId, long nowMs)
		{
			string userId = Guid.NewGuid().ToString("N");
			JsonObject account = new JsonObject
			{
				["PlatformUserId"] = userId,
				["PlatformId"] = platformId,
				["DeviceId"] = deviceId,
				["AuthHash"] = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16)),
				["Pin"] = RandomNumberGenerator.GetInt32(100000, 1000000).ToString(),
				["ScreenName"] = "",
				["Created"] = nowMs
			};
			Section("Accounts")[userId] = account;
			Section("Devices")[platformId + ":" + deviceId] = userId;

			JsonObject state = JsonNode.Parse(File.ReadAllText(m_NewPlayerPath), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }) as JsonObject;
			JsonObject player = state["player"] as JsonObject;
			player["PlayerId"] = userId;
			player["InstallDate"] = nowMs / 1000;
			Section("Players")[userId] = state;
			return account;
		}

		public JsonObject PlayerState(string userId)
		{
			return Section("Players")[userId] as JsonObject;
		}
	}
}
