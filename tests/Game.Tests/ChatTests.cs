/*
 * Tests chat in two ways. The first test runs a ChatManager inside the test against OtherPlayer, a
 * second chat client listening on the same channels that keeps each delivered message as a decoded
 * dictionary; both clients are pumped every frame until they are connected, subscribed and have
 * received. The second test starts a local server and a running game for one account. A second
 * account acts only through direct server calls (Send and PvpDefenseTests.Call), so messages cross
 * both ways and the alliance history is read after a restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using Xunit;

public class ChatTests : GameTest
{
	/// <summary>Another player's chat client on the same channels, keeping what reaches it.</summary>
	class OtherPlayer : IChatClientListener
	{
		public ChatClient Client;
		/// <summary>
		/// Each entry is one delivered message decoded from its JSON text; the "as" cast keeps null
		/// for a message that isn't a JSON object.
		/// </summary>
		public List<Dictionary<string, object>> Received = new List<Dictionary<string, object>>();
		/// <summary>
		/// Set by the subscribe callback; the first test waits for it before its first send.
		/// </summary>
		public bool Subscribed;

		public OtherPlayer(params string[] channels)
		{
			Client = new ChatClient(this);
			// Connect runs before m_Channels is set, and OnConnected reads m_Channels; callbacks
			// reach this listener only when Client.Service() is called, which the test does later
			// in its frame loops.
			Client.Connect("app", "1.0", "other-player", null);
			m_Channels = channels;
		}

		string[] m_Channels;
		/// <summary>
		/// Subscribes with a history count of 0, so only messages sent after subscribing arrive.
		/// </summary>
		public void OnConnected() { Client.Subscribe(m_Channels, 0); }
		public void OnSubscribed(string[] channels, bool[] results) { Subscribed = true; }
		public void OnGetMessages(string channelName, string[] senders, object[] messages)
		{
			foreach (object message in messages)
			{
				// The cast assumes every message is a string, and anything else throws here.
				Received.Add(Json.Deserialize((string)message) as Dictionary<string, object>);
			}
		}
		public void OnDisconnected() { }
		public void OnChatStateChange(ChatState state) { }
		public void OnPrivateMessage(string sender, object message, string channelName) { }
		public void OnUnsubscribed(string[] channels) { }
		public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { }
	}

	[Fact]
	public void APlayersMessageReachesTheChannelAndABanKeepsOnlyTheAllianceChannel()
	{
		// The received message must carry this sender id and screen name, as the asserts below
		// check.
		GameState.Authentication.PlatformUserId = "player-1";
		GameState.Authentication.ScreenName = "Aria";
		Player player = TestGame.LoadPlayer(TestGame.InitUserAnswer());
		// Chat opens once the first-time flow is done.
		player.SetCounterValue("e_uxscript_ftue_complete_completions", 1);
		player.ChatConfiguration = new ChatConfiguration();
		// Only Global is configured; the Alliance channel used later is not in this data and only
		// appears after JoinGuildChat.
		player.ChatConfiguration.loadFromServerData(new Dictionary<string, object>
		{
			{ "Enabled", true },
			{ "Channels", new List<object> { new Dictionary<string, object> { { "ChannelId", "global-en" }, { "ChannelName", "Global" } } } }
		});
		ChatManager chat = new GameObject("ChatManager").AddComponent<ChatManager>();
		ServiceLocator.Chat = chat;
		// Listens on both the global and the guild channel, so it can show which sends the ban
		// lets through.
		OtherPlayer other = new OtherPlayer("global-en", "guild-7");

		chat.init();
		// Each frame also pumps the other client, which would never connect or subscribe without
		// Service(); the limit is 60 frames.
		Assert.True(TestGame.RunFramesUntil(() => { other.Client.Service(); return chat.IsConnected && other.Subscribed; }, 60));
		// Before joining a guild, only the one configured channel is subscribed.
		Assert.Equal(new[] { "global-en" }, chat.ChatClient.SubscribedChannels);
		chat.SendBasicMessageToChannel(chat.ChatConfiguration.ChannelByName["Global"], "hello town");
		// The wait's result isn't asserted; Assert.Single below fails if no message or more than
		// one arrived.
		TestGame.RunFramesUntil(() => { other.Client.Service(); return other.Received.Count > 0; }, 30);

		Dictionary<string, object> got = Assert.Single(other.Received);
		Assert.Equal("player-1", got["SenderUserId"]);
		Assert.Equal("Aria", got["SenderScreenName"]);
		Assert.Equal("global-en", got["ChannelId"]);
		// The text travels nested, as MessageArgs.raw.
		Assert.Equal("hello town", (got["MessageArgs"] as Dictionary<string, object>)["raw"]);

		chat.JoinGuildChat("guild-7");
		// Waits for two subscriptions: global-en plus guild-7.
		Assert.True(TestGame.RunFramesUntil(() => chat.IsConnected && chat.ChatClient.SubscribedChannels.Length == 2, 60));
		// The ban is set locally after both subscriptions are in place, and then one message goes
		// to each channel.
		chat.ChatConfiguration.Banned = true;
		chat.SendBasicMessageToChannel(chat.ChatConfiguration.ChannelByName["Global"], "spam");
		chat.SendBasicMessageToChannel(chat.ChatConfiguration.ChannelByName["Alliance"], "to my guild");
		TestGame.RunFramesUntil(() => { other.Client.Service(); return other.Received.Count > 1; }, 30);

		// Exactly two in total: the earlier hello and the guild message. The Global spam therefore
		// never arrived, and the second entry must come from guild-7.
		Assert.Equal(2, other.Received.Count);
		Assert.Equal("guild-7", other.Received[1]["ChannelId"]);
	}

	/// <summary>
	/// Path prefix of the HUD chat view; the asserts look for lines of the form path: text in what
	/// Show prints.
	/// </summary>
	const string Chat = "UI Roots/UI Root (HUD)/ChatView(Clone)/Container/";

	/// <summary>
	/// Two players at once on one server: Brom's game runs here (the engine is static: one game at a time) and Aria's
	/// calls reach the server as her running game sends them (as PvpDefenseTests does). Brom, named and in Aria's
	/// alliance since his last game, starts on Global; each reads the other's message without restarting, and his chat's
	/// Alliance button shows the alliance's messages.
	/// </summary>
	[Fact]
	public void AMessageReachesTheOtherRunningGameAndAMemberReadsTheAllianceChannelAfterARestart()
	{
		// A fresh temp folder for each run keeps this server's and game's saved files apart from
		// other tests.
		string dir = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		string url = TestGame.RunServer(Path.Combine(dir, "server"), "pvp-brom.json");
		TestGame.CreateAccount(url, out string ariaId, out string ariaHash);
		JsonObject aria = new JsonObject { ["platformUserId"] = ariaId, ["authHash"] = ariaHash };
		PvpDefenseTests.Call(url, aria, "UserService/SetScreenName", new JsonObject { ["screenName"] = "Aria" });
		// The new guild's id names its chat channel, guild-<id>, in the Send calls below.
		string guildId = (string)PvpDefenseTests.Call(url, aria, "GuildService/CreateGuild", new JsonObject { ["guildName"] = "Iron Wolves", ["joinPolicy"] = "Open" })["guild"]["Id"];
		GameHost host = TestGame.StartGame(url, Path.Combine(dir, "brom"));
		// The running game's credentials are read from the static game state. The game is then
		// closed, so the server calls below act on the account with no game open.
		JsonObject brom = new JsonObject { ["platformUserId"] = GameState.Authentication.PlatformUserId, ["authHash"] = GameState.Authentication.AuthenticationToken };
		host.Quit();
		PvpDefenseTests.Call(url, brom, "UserService/SetScreenName", new JsonObject { ["screenName"] = "Brom" });
		// Joining happens on the server while the game is closed, so the restart below loads the
		// player as a member.
		Assert.Equal("OK", (string)PvpDefenseTests.Call(url, brom, "GuildService/JoinGuild", new JsonObject { ["guildId"] = guildId })["result"]);
		// Sent before the restart, so the running game can only see it through the alliance
		// channel.
		Send(url, aria, "guild-" + guildId, "Raid at dawn");

		host = TestGame.StartGame(url, Path.Combine(dir, "brom"));
		// The game opens on Global, and the alliance message must not appear in that log.
		Assert.True(host.RunUntil(() => host.Show().Contains(Chat + "ChannelLabel: Global"), 5f), host.Show());
		Assert.DoesNotContain("Raid at dawn", host.Show());
		Send(url, aria, "global", "Hello Brom");
		// Sent after the game started, so it must arrive while the game runs; up to 12 seconds.
		Assert.True(host.RunUntil(() => host.Show().Contains(Chat + "LogScrollView/Grid/ChatLogItem(Clone)/BodyLabel: Hello Brom"), 12f), host.Show());
		// Typing into the message input sends the reply. The next check polls the server's global
		// channel from position 0 until the reply is there.
		Assert.True(host.Type(Chat + "MessageInput Hello Aria"));
		Assert.True(host.RunUntil(() => PvpDefenseTests.Call(url, aria, "UserService/PollForNewChatMessages", new JsonObject { ["ChatChannels"] = new JsonObject { ["global"] = 0 } }).ToJsonString().Contains("Hello Aria"), 10f));
		// Switching to Alliance shows the message that was sent before the restart.
		Assert.True(host.Tap(Chat + "AllianceButton"));
		Assert.Contains(Chat + "ChannelLabel: Alliance", host.Show());
		Assert.Contains(Chat + "LogScrollView/Grid/ChatLogItem(Clone)/BodyLabel: Raid at dawn", host.Show());
		host.Quit();
	}

	/// <summary>Aria's game sending what she typed to the channel.</summary>
	static void Send(string url, JsonObject player, string channel, string text)
	{
		// Each call gets a fresh messageId. The text goes both in message and in payload.raw,
		// typed BASIC and not transient.
		JsonObject args = new JsonObject { ["message"] = text, ["messageType"] = "BASIC", ["payload"] = new JsonObject { ["raw"] = text }, ["toChannel"] = channel, ["transient"] = false, ["messageId"] = Guid.NewGuid().ToString() };
		// A null errorCode counts as the send succeeding.
		Assert.Null(PvpDefenseTests.Call(url, player, "UserService/SendChatMessageTransaction", args)["errorCode"]);
	}
}
