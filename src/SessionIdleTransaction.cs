/// <summary>
/// Tells UserService the session went idle and flushes at once.
/// </summary>
public class SessionIdleTransaction : BaseTransaction
{
    public SessionIdleTransaction() : base()
    {
        Service = "UserService";
        Method = "Idle";
        FlushImmediately = true;
    }
}
