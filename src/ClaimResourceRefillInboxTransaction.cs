/// <summary>
/// Claims a resource refill inbox message by id, with no local handling.
/// </summary>
public class ClaimResourceRefillInboxTransaction : BaseTransaction
{
    public ClaimResourceRefillInboxTransaction(string messageId)
        : base()
    {
        this.Service = "UserService";
        this.Method = "ClaimResourceRefillInboxItem";
        this.Args["messageId"] = messageId;
    }
}
