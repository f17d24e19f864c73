// Stands in for the game's server: what the PvP answers read across accounts.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Store
	{
		/// <summary>The PvP fights' replays by replay id, as GetReplay hands them out.</summary>
		public JsonObject Replays()
		{
			return Section("Replays");
		}

		/// <summary>Each player's state ({"player", "map"}) by user id.</summary>
		public IEnumerable<KeyValuePair<string, JsonObject>> PlayerStates()
		{
			foreach (KeyValuePair<string, JsonNode> entry in Section("Players"))
			{
				if (entry.Value is JsonObject state)
				{
					yield return new KeyValuePair<string, JsonObject>(entry.Key, state);
				}
			}
		}
	}
}
