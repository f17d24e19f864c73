/// <summary>
/// Sends an echo call immediately and logs the transaction id when it succeeds.
/// </summary>
public class EchoTransaction : BaseTransaction
{
    public EchoTransaction() : base()
    {
        this.Service = "UserService";
        this.Method = "echo";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
        GameLog.info("Successfully echod " + TransactionId);
    }
}
