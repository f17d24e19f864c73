/// <summary>
/// Sends the ForceSync admin call immediately and does nothing locally when it succeeds.
/// </summary>
public class AdminForceSyncTransaction : BaseTransaction
{
    public AdminForceSyncTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "ForceSync";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
    }
}
