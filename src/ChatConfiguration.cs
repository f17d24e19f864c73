using System.Collections.Generic;

/// <summary>
/// The player's chat setup: whether chat is on for them, whether they are banned from the public
/// channels (the guild channel stays open), and the channels they are in, looked up by id or by
/// name.
/// </summary>
public class ChatConfiguration
{
	public const string DEFAULT_CHANNEL_ID = "global";
	public const string DEFAULT_CHANNEL_NAME = "Global";

	public bool Enabled;
	public bool Banned;
	public List<ChannelConfiguration> JoinedChannels = new List<ChannelConfiguration>();
	public Dictionary<string, ChannelConfiguration> ChannelById = new Dictionary<string, ChannelConfiguration>();
	public Dictionary<string, ChannelConfiguration> ChannelByName = new Dictionary<string, ChannelConfiguration>();

	public ChatConfiguration()
	{
	}

	/// <summary>
	/// Reads "Enabled", "Banned" and "Channels", a list of { "ChannelId", "ChannelName" }. Chat is
	/// on unless the server says otherwise.
	/// </summary>
	public void loadFromServerData(Dictionary<string, object> data)
	{
		JoinedChannels = new List<ChannelConfiguration>();
		ChannelById = new Dictionary<string, ChannelConfiguration>();
		ChannelByName = new Dictionary<string, ChannelConfiguration>();

		if (data == null)
		{
			return;
		}

		Enabled = data.SafeGetBool("Enabled", true);
		Banned = data.SafeGetBool("Banned", false);

		List<object> channels = data.ContainsKey("Channels") ? data["Channels"] as List<object> : null;
		if (channels != null)
		{
			foreach (object raw in channels)
			{
				Dictionary<string, object> channelData = raw as Dictionary<string, object>;
				if (channelData == null)
				{
					continue;
				}
				string id = channelData.SafeGetString("ChannelId", null);
				if (string.IsNullOrEmpty(id))
				{
					continue;
				}
				AddChannel(id, channelData.SafeGetString("ChannelName", id));
			}
		}
	}

	/// <summary>
	/// The setup used when the server sent none: chat on, not banned, in the public channel.
	/// </summary>
	public void DoInitialConfiguration()
	{
		Enabled = true;
		Banned = false;
		JoinedChannels = new List<ChannelConfiguration>();
		ChannelById = new Dictionary<string, ChannelConfiguration>();
		ChannelByName = new Dictionary<string, ChannelConfiguration>();
		AddChannel(DEFAULT_CHANNEL_ID, DEFAULT_CHANNEL_NAME);
	}

	protected void AddChannel(string channelId, string channelName)
	{
		ChannelConfiguration channel = new ChannelConfiguration();
		channel.ChannelId = channelId;
		channel.ChannelName = channelName;
		ChannelById[channelId] = channel;
		ChannelByName[channelName] = channel;
		JoinedChannels.Add(channel);
	}
}
