using System.Collections.Generic;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using Xunit;

public class ChatTests : GameTest
{
	/// <summary>Another player's chat client on the same channels, keeping what reaches it.</summary>
	class OtherPlayer : IChatClientListener
	{
		public ChatClient Client;
		public List<Dictionary<string, object>> Received = new List<Dictionary<string, object>>();
		public bool Subscribed;

		public OtherPlayer(params string[] channels)
		{
			Client = new ChatClient(this);
			Client.Connect("app", "1.0", "other-player", null);
			m_Channels = channels;
		}

		string[] m_Channels;
		public void OnConnected() { Client.Subscribe(m_Channels, 0); }
		public void OnSubscribed(string[] channels, bool[] results) { Subscribed = true; }
		public void OnGetMessages(string channelName, string[] senders, object[] messages)
		{
			foreach (object message in messages)
			{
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
		GameState.Authentication.PlatformUserId = "player-1";
		GameState.Authentication.ScreenName = "Aria";
		Player player = TestGame.LoadPlayer(TestGame.InitUserAnswer());
		// Chat opens once the first-time flow is done.
		player.SetCounterValue("e_uxscript_ftue_complete_completions", 1);
		player.ChatConfiguration = new ChatConfiguration();
		player.ChatConfiguration.loadFromServerData(new Dictionary<string, object>
		{
			{ "Enabled", true },
			{ "Channels", new List<object> { new Dictionary<string, object> { { "ChannelId", "global-en" }, { "ChannelName", "Global" } } } }
		});
		ChatManager chat = new GameObject("ChatManager").AddComponent<ChatManager>();
		ServiceLocator.Chat = chat;
		OtherPlayer other = new OtherPlayer("global-en", "guild-7");

		chat.init();
		Assert.True(TestGame.RunFramesUntil(() => { other.Client.Service(); return chat.IsConnected && other.Subscribed; }, 60));
		Assert.Equal(new[] { "global-en" }, chat.ChatClient.SubscribedChannels);
		chat.SendBasicMessageToChannel(chat.ChatConfiguration.ChannelByName["Global"], "hello town");
		TestGame.RunFramesUntil(() => { other.Client.Service(); return other.Received.Count > 0; }, 30);

		Dictionary<string, object> got = Assert.Single(other.Received);
		Assert.Equal("player-1", got["SenderUserId"]);
		Assert.Equal("Aria", got["SenderScreenName"]);
		Assert.Equal("global-en", got["ChannelId"]);
		Assert.Equal("hello town", (got["MessageArgs"] as Dictionary<string, object>)["raw"]);

		chat.JoinGuildChat("guild-7");
		Assert.True(TestGame.RunFramesUntil(() => chat.IsConnected && chat.ChatClient.SubscribedChannels.Length == 2, 60));
		chat.ChatConfiguration.Banned = true;
		chat.SendBasicMessageToChannel(chat.ChatConfiguration.ChannelByName["Global"], "spam");
		chat.SendBasicMessageToChannel(chat.ChatConfiguration.ChannelByName["Alliance"], "to my guild");
		TestGame.RunFramesUntil(() => { other.Client.Service(); return other.Received.Count > 1; }, 30);

		Assert.Equal(2, other.Received.Count);
		Assert.Equal("guild-7", other.Received[1]["ChannelId"]);
	}
}
