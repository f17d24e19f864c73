/// <summary>
/// Sends the ResetFreeRushes admin call immediately and does nothing locally when it succeeds.
/// </summary>
public class AdminResetFreeRushesTransaction : BaseTransaction
{
    public AdminResetFreeRushesTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "ResetFreeRushes";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
    }
}
