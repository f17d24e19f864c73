/// <summary>
/// Sends the CheckSubscriptions call immediately, with no local handling.
/// </summary>
public class CheckSubscriptionsTransaction : BaseTransaction
{
    public CheckSubscriptionsTransaction()
        : base()
    {
        this.Service = "UserService";
        this.Method = "CheckSubscriptions";
        FlushImmediately = true;
    }
}
