using System.Collections.Generic;

/// <summary>
/// The chat service ServiceLocator.Chat holds: ChatManager (Photon) or PubChatManager (polled),
/// chosen by GameConstants.USE_PUBNUB_CHAT.
/// </summary>
public interface IChatManager
{
	ChatConfiguration ChatConfiguration { get; set; }

	void init();

	void DoInitialChatConnect();

	void Reconnect();

	ChatView GetChatView();

	void ShowView();

	void HideView();

	void RetractView();

	void JoinGuildChat(string guildChannelId);

	void LeaveGuildChat();

	/// <summary>
	/// The player's guild changed (joined, left, renamed...): the chat view follows.
	/// </summary>
	void OnGuildStateUpdated();

	void MuteUser(string userId);

	void ReceiveMessage(ChatMessage message, bool isEcho);

	void HandleRawMessages(Dictionary<string, object> rawMessages);

	/// <summary>
	/// Last delivery time per channel, sent with polls so only newer messages come back; null
	/// while chat is off.
	/// </summary>
	Dictionary<string, long> GetLastUpdateTimes();

	void SendSystemMessageToChannel(ChannelConfiguration channel, string message, bool isOfficerOnly);

	void SendGuildUpdateToChannel(ChannelConfiguration channel, string type, string updateParam);
}
