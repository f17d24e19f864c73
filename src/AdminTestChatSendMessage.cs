/// <summary>
/// Sends the given text through the admin service as a test chat message.
/// </summary>
public class AdminTestChatSendMessage : BaseTransaction
{
    public AdminTestChatSendMessage(string message) : base()
    {
        Service = "AdminService";
        Method = "SendTestChatMessage";
        Args["message"] = message;
        FlushImmediately = true;
    }


    public override void onComplete()
    {
    }
}
