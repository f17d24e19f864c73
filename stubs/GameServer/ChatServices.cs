// Stands in for the game's server: chat (UserService/SendChatMessageTransaction and PollForNewChatMessages), the
// messages of each channel kept for the players who poll it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>Messages a channel keeps for later polls.</summary>
		internal const int CHAT_MESSAGES_KEPT = 50;

		/// <summary>
		/// SendChatMessageTransaction: the message joins its channel (the guild channel only from its members), with the
		/// sender as the server knows them (ChatMessage.LoadFromServerObject's keys). Transient messages (guild updates)
		/// are not kept.
		/// </summary>
		[Answers("UserService/SendChatMessageTransaction")]
		private JsonObject SendChatMessage(Call call)
		{
			string channel = Protocol.Text(call.Args, "toChannel");
			string text = Protocol.Text(call.Args, "message");
			string type = Protocol.Text(call.Args, "messageType");
			JsonObject guild = PlayerGuild(call);
			if (channel == "" || (type == "BASIC" && text.Trim() == ""))
			{
				return new JsonObject();
			}
			if (channel.StartsWith("guild-") && Protocol.Text(guild, "ChatChannel") != channel)
			{
				return Error(ERROR_OPERATION_FAILED, "Not a member of " + channel, false);
			}
			if (string.Equals(Protocol.Text(call.Args, "transient"), "true", StringComparison.OrdinalIgnoreCase))
			{
				return new JsonObject();
			}
			string playerId = Protocol.Text(call.Account, "PlatformUserId");
			JsonObject membership = call.Player["GuildMembership"] as JsonObject;
			JsonObject message = new JsonObject
			{
				["MessageId"] = Protocol.Text(call.Args, "messageId"),
				["Type"] = type,
				["Message"] = text,
				["SenderUserId"] = playerId,
				["SenderScreenName"] = Protocol.Text(call.Account, "ScreenName"),
				["SentOn"] = call.Now,
				["Language"] = Protocol.Text(call.Args, "language"),
				["MessageArgs"] = call.Args["payload"]?.DeepClone() ?? new JsonObject(),
				["UserMetaData"] = new JsonObject
				{
					["ScreenName"] = Protocol.Text(call.Account, "ScreenName"),
					["PlayerId"] = playerId,
					["GuildId"] = guild != null ? Protocol.Text(guild, "Id") : "None",
					["GuildName"] = guild != null ? Protocol.Text(guild, "Name") : "None",
					["HeraldShapeChoice"] = guild != null ? Protocol.Text(guild, "HeraldShapeChoice") : "None",
					["HeraldColorChoice"] = guild != null ? Protocol.Text(guild, "HeraldColorChoice") : "None",
					["HeraldForegoundColorChoice"] = guild != null ? Protocol.Text(guild, "HeraldForegoundColorChoice") : "None",
					["Role"] = membership != null ? Protocol.Text(membership, "Role") : "None",
					["Trophies"] = Number(call.Player["Wallet"] as JsonObject, "e_resource_pvp_trophy").ToString(System.Globalization.CultureInfo.InvariantCulture)
				}
			};
			JsonArray log = m_Store.ChatChannel(channel);
			log.Add(message);
			while (log.Count > CHAT_MESSAGES_KEPT)
			{
				log.RemoveAt(0);
			}
			return new JsonObject();
		}

		/// <summary>
		/// PollForNewChatMessagesTransaction: for each channel the player polls ({channelId: last time seen}), the messages
		/// sent after that time; a guild channel only for its members.
		/// </summary>
		[Answers("UserService/PollForNewChatMessages")]
		private JsonObject PollForNewChatMessages(Call call)
		{
			JsonObject answer = new JsonObject();
			JsonObject channels = call.Args["ChatChannels"] as JsonObject ?? new JsonObject();
			JsonObject guild = PlayerGuild(call);
			foreach (KeyValuePair<string, JsonNode> channel in channels)
			{
				if (channel.Key.StartsWith("guild-") && Protocol.Text(guild, "ChatChannel") != channel.Key)
				{
					continue;
				}
				double since = Number(channels, channel.Key);
				JsonArray messages = new JsonArray();
				foreach (JsonObject message in m_Store.ChatChannel(channel.Key).OfType<JsonObject>().Where(m => Number(m, "SentOn") > since))
				{
					messages.Add(message.DeepClone());
				}
				answer[channel.Key] = messages;
			}
			return new JsonObject { ["chatMessages"] = answer };
		}

		/// <summary>
		/// What InitUser hands a named player for chat (ChatConfiguration.loadFromServerData, PubChatManager.HandleRawMessages):
		/// the channels they are in (the public one, and their guild's as "Alliance"), whether the moderators banned them
		/// from the public channels (the account's ChatBanned), and the messages each channel keeps.
		/// </summary>
		private void ChatAtLogin(JsonObject answer, JsonObject account, JsonObject guild)
		{
			JsonArray channels = new JsonArray { new JsonObject { ["ChannelId"] = "global", ["ChannelName"] = "Global" } };
			if (guild != null)
			{
				channels.Add(new JsonObject { ["ChannelId"] = Protocol.Text(guild, "ChatChannel"), ["ChannelName"] = "Alliance" });
			}
			JsonObject messages = new JsonObject();
			foreach (JsonObject channel in channels.OfType<JsonObject>())
			{
				messages[Protocol.Text(channel, "ChannelId")] = m_Store.ChatChannel(Protocol.Text(channel, "ChannelId")).DeepClone();
			}
			answer["chatConfig"] = new JsonObject { ["Enabled"] = true, ["Banned"] = account["ChatBanned"]?.DeepClone() ?? false, ["Channels"] = channels };
			answer["chatMessages"] = messages;
		}

		/// <summary>ReportUserTransaction: the report on that player is kept (who reported them and when) for the moderators.</summary>
		[Answers("UserService/ReportUser")]
		private JsonObject ReportUser(Call call)
		{
			string userId = Protocol.Text(call.Args, "userId");
			if (m_Store.FindAccount(userId) == null)
			{
				return Error(ERROR_OPERATION_FAILED, "Unknown user " + userId, false);
			}
			m_Store.Reports(userId).Add(new JsonObject { ["By"] = Protocol.Text(call.Account, "PlatformUserId"), ["On"] = call.Now });
			Console.WriteLine("report: " + userId + " reported by " + Protocol.Text(call.Account, "PlatformUserId"));
			return new JsonObject();
		}
	}
}
