/// <summary>
/// Polls the user service for chat messages, sending the chat's last update times when they exist.
/// After base completion, any chatMessages subtree is passed to the chat handler.
/// </summary>
public class PollForNewChatMessagesTransaction : BaseTransaction
{
	public PollForNewChatMessagesTransaction()
	{
		Service = "UserService";
		Method = "PollForNewChatMessages";
		// When Chat is absent or has no update times, the request goes out without ChatChannels.
		if (ServiceLocator.Chat != null && ServiceLocator.Chat.GetLastUpdateTimes() != null)
		{
			Args["ChatChannels"] = ServiceLocator.Chat.GetLastUpdateTimes();
		}
	}

	public override void onComplete()
	{
		base.onComplete();
		if (ResultsRaw.ContainsKey("chatMessages"))
		{
			ServiceLocator.Chat.HandleRawMessages(ResultsRaw.GetSubtree("chatMessages"));
		}
	}
}
