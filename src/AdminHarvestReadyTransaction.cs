/// <summary>
/// Sends the HarvestReady admin call immediately and does nothing locally when it succeeds.
/// </summary>
public class AdminHarvestReadyTransaction : BaseTransaction
{
    public AdminHarvestReadyTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "HarvestReady";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
    }
}
