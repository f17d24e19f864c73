/// <summary>
/// Sends the SimulateLoss admin call immediately and does nothing locally when it succeeds.
/// </summary>
public class AdminSimulateLossTransaction : BaseTransaction
{
    public AdminSimulateLossTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "SimulateLoss";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
    }
}
