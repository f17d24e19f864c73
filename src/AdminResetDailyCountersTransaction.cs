/// <summary>
/// Sends the ResetDailyCounters admin call immediately and does nothing locally when it succeeds.
/// </summary>
public class AdminResetDailyCountersTransaction : BaseTransaction
{
    public AdminResetDailyCountersTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "ResetDailyCounters";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
    }
}
