// Stands in for the game's server: the guilds it keeps beside the players (state.json's "Guilds": {guildId: guild}) and
// the chat channels' messages ("Chat": {channelId: [message]}) and the reports on players ("Reports").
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

		/// <summary>Every account by user id.</summary>
		public JsonObject Accounts
		{
			get { return Section("Accounts"); }
		}

		public JsonObject FindGuild(string guildId)
		{
			return string.IsNullOrEmpty(guildId) ? null : Guilds[guildId] as JsonObject;
		}

		/// <summary>The messages kept for a chat channel, oldest first.</summary>
		public JsonArray ChatChannel(string channelId)
		{
			JsonObject chat = Section("Chat");
			if (!(chat[channelId] is JsonArray))
			{
				chat[channelId] = new JsonArray();
			}
			return (JsonArray)chat[channelId];
		}

		/// <summary>The reports made on a player ("Reports": {userId: [{By, On}]}).</summary>
		public JsonArray Reports(string userId)
		{
			JsonObject reports = Section("Reports");
			if (!(reports[userId] is JsonArray))
			{
				reports[userId] = new JsonArray();
			}
			return (JsonArray)reports[userId];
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
