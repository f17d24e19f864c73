/// <summary>
/// One chat channel: the id the chat service knows it by and the name the game shows and looks
/// it up by ("Alliance" for the guild's channel).
/// </summary>
public class ChannelConfiguration
{
	public string ChannelId;
	public string ChannelName;

	public ChannelConfiguration()
	{
	}
}
