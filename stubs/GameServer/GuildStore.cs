// Stands in for the game's server: the guilds it keeps beside the players (state.json's "Guilds": {guildId: guild}).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Store
	{
		/// <summary>Every guild by id, as the client reads a guild (Guild.loadFromServerData), roster and requests inside.</summary>
		public JsonObject Guilds
		{
			get { return Section("Guilds"); }
		}

		public JsonObject FindGuild(string guildId)
		{
			return string.IsNullOrEmpty(guildId) ? null : Guilds[guildId] as JsonObject;
		}

		/// <summary>The guild of that name, compared as players see names (case and outer spaces aside).</summary>
		public JsonObject FindGuildByName(string name)
		{
			foreach (KeyValuePair<string, JsonNode> guild in Guilds)
			{
				if (string.Equals(Protocol.Text(guild.Value as JsonObject, "Name").Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase))
				{
					return guild.Value as JsonObject;
				}
			}
			return null;
		}
	}
}
