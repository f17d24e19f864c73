/// <summary>
/// Sends the FillInbox admin call immediately and does nothing locally when it succeeds.
/// </summary>
public class AdminInboxFillTransaction : BaseTransaction
{
    public AdminInboxFillTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "FillInbox";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
    }
}
