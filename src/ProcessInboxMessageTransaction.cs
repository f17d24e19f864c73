/// <summary>
/// Asks the inbox service to process one message by id; completion defers entirely to the base
/// class.
/// </summary>
public class ProcessInboxMessageTransaction : BaseTransaction
{
	public ProcessInboxMessageTransaction(string msgId)
	{
		Service = "InboxService";
		Method = "processItem";
		Args["messageId"] = msgId;
	}

	public override void onComplete()
	{
		base.onComplete();
	}
}
