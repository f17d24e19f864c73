/// <summary>
/// Asks the admin service to send a resource inbox message, with no local handling.
/// </summary>
public class AdminInboxResourceMessageTransaction : BaseTransaction
{
    public AdminInboxResourceMessageTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "SendResourceInboxMessage";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
    }
}
