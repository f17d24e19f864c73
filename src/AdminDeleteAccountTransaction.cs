/// <summary>
/// Sends the admin deleteAccount call immediately and does nothing locally when it succeeds.
/// </summary>
public class AdminDeleteAccountTransaction : BaseTransaction
{
    public AdminDeleteAccountTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "deleteAccount";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
    }
}
