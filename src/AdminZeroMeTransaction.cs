/// <summary>
/// Sends the ZeroMe admin call immediately, with no local handling.
/// </summary>
public class AdminZeroMeTransaction : BaseTransaction
{
    public AdminZeroMeTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "ZeroMe";
        FlushImmediately = true;
    }


    public override void onComplete()
    {
    }
}
