/// <summary>
/// Asks the admin service to send a test chat message back to this client.
/// </summary>
public class AdminTestChatReceiveMessage : BaseTransaction
{
    public AdminTestChatReceiveMessage()
        : base()
    {
        Service = "AdminService";
        Method = "ReceiveTestChatMessage";
        FlushImmediately = true;
    }


    public override void onComplete()
    {
    }
}
