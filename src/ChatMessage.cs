using System;
using System.Collections.Generic;

/// <summary>
/// One chat message: its id, type ("BASIC", "SYSTEM", "GUILD_UPDATE"...), the sanitized text and
/// the arguments it carries, who sent it (with the sender's public details in UserMetaData), when,
/// in which language and on which channel. Transient messages are not kept in the history.
/// </summary>
public class ChatMessage
{
	public string MessageId;
	public string Type;
	public string SanitizedUserMessage;
	public Dictionary<string, string> MessageArgs = new Dictionary<string, string>();
	public string SenderUserId;
	public string SenderScreenName;
	public Dictionary<string, string> UserMetaData = new Dictionary<string, string>();
	/// <summary>
	/// Server times in milliseconds.
	/// </summary>
	public long SentOn;
	public long ReceivedOn;
	public string Language;
	public bool Transient;
	public ChannelConfiguration Channel;

	public ChatMessage()
	{
	}

	/// <summary>
	/// Builds a message from the server's (or the chat service's) object. The channel is not part
	/// of it; the caller sets it from the channel the message came on. A message without a
	/// receive time counts as received when it was sent.
	/// </summary>
	public static ChatMessage LoadFromServerObject(Dictionary<string, object> data)
	{
		ChatMessage cm = new ChatMessage();
		cm.MessageId = data.SafeGetString("MessageId", null);
		cm.Type = data.SafeGetString("Type", null);
		cm.SanitizedUserMessage = data.SafeGetString("Message", null);
		cm.SenderUserId = data.SafeGetString("SenderUserId", null);
		cm.SenderScreenName = data.SafeGetString("SenderScreenName", null);
		cm.SentOn = data.SafeGetLong("SentOn", 0);
		cm.ReceivedOn = data.SafeGetLong("ReceivedOn", cm.SentOn);
		cm.Language = data.SafeGetString("Language", null);
		cm.Transient = data.SafeGetBool("Transient", false);
		cm.MessageArgs = ReadStrings(data, "MessageArgs");
		cm.UserMetaData = ReadStrings(data, "UserMetaData");
		return cm;
	}

	/// <summary>
	/// The message as JSON text with the keys LoadFromServerObject reads, for publishing on the
	/// chat service.
	/// </summary>
	public string ToJSON()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["MessageId"] = MessageId;
		data["Type"] = Type;
		data["Message"] = SanitizedUserMessage;
		data["SenderUserId"] = SenderUserId;
		data["SenderScreenName"] = SenderScreenName;
		data["SentOn"] = SentOn;
		data["ReceivedOn"] = ReceivedOn;
		data["Language"] = Language;
		data["Transient"] = Transient;
		data["MessageArgs"] = ToObjects(MessageArgs);
		data["UserMetaData"] = ToObjects(UserMetaData);
		if (Channel != null)
		{
			data["ChannelId"] = Channel.ChannelId;
		}
		return MiniJSON.Json.Serialize(data);
	}

	protected static Dictionary<string, string> ReadStrings(Dictionary<string, object> data, string key)
	{
		Dictionary<string, string> result = new Dictionary<string, string>();
		Dictionary<string, object> raw = data.GetSubtree(key);
		if (raw != null)
		{
			foreach (KeyValuePair<string, object> kvp in raw)
			{
				result[kvp.Key] = kvp.Value != null ? kvp.Value.ToString() : null;
			}
		}
		return result;
	}

	protected static Dictionary<string, object> ToObjects(Dictionary<string, string> values)
	{
		Dictionary<string, object> result = new Dictionary<string, object>();
		foreach (KeyValuePair<string, string> kvp in values)
		{
			result[kvp.Key] = kvp.Value;
		}
		return result;
	}
}
