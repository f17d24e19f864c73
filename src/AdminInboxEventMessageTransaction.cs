/// <summary>
/// Asks the admin service to send an event inbox message, with no local handling.
/// </summary>
public class AdminInboxEventMessageTransaction : BaseTransaction
{
    public AdminInboxEventMessageTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "SendEventInboxMessage";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
    }
}
