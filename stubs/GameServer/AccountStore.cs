// Stands in for the game's server: the accounts looked up by their screen names, devices forgotten, the player
// states the developer panel saves under a name ("Blobs": {name: {"player", "map"}}).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Store
	{
		/// <summary>The account whose screen name is this one (case ignored), or null.</summary>
		public JsonObject FindAccountByScreenName(string screenName)
		{
			foreach (KeyValuePair<string, JsonNode> entry in Section("Accounts"))
			{
				if (string.Equals(Protocol.Text(entry.Value as JsonObject, "ScreenName"), screenName, StringComparison.OrdinalIgnoreCase))
				{
					return entry.Value as JsonObject;
				}
			}
			return null;
		}
	
		/// <summary>
		/// The device is no longer bound to the account: its next createAccount makes a new account. False when the
		/// device is bound to another account (or none).
		/// </summary>
		public bool ForgetDevice(JsonObject account, string deviceId)
		{
			string key = Protocol.Text(account, "PlatformId") + ":" + deviceId;
			if (Protocol.Text(Section("Devices"), key) != Protocol.Text(account, "PlatformUserId"))
			{
				return false;
			}
			Section("Devices").Remove(key);
			return true;
		}
	
		/// <summary>A copy of the player state kept under the name (a blob of that name is replaced).</summary>
		public void SaveBlob(string name, JsonObject state, bool pvp)
		{
			JsonObject blob = (JsonObject)state.DeepClone();
			blob["Pvp"] = pvp;
			Section("Blobs")[name] = blob;
		}
	}
}
