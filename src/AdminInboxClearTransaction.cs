/// <summary>
/// Sends the FlushInbox admin call immediately and does nothing locally when it succeeds.
/// </summary>
public class AdminInboxClearTransaction : BaseTransaction
{
    public AdminInboxClearTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "FlushInbox";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
    }
}
