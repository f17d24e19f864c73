/// <summary>
/// Cancels an inbox message by id through the user service. The override only defers to the empty
/// base handler.
/// </summary>
public class CancelInboxItemTransaction : BaseTransaction
{
    public CancelInboxItemTransaction(string messageId)
        : base()
    {
        this.Service = "UserService";
        this.Method = "CancelInboxItem";
        this.Args["messageId"] = messageId;
    }
    
    public override void onComplete()
    {
        base.onComplete();
    }
}
