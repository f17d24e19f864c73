/// <summary>
/// Asks the admin service to send a hero inbox message, with no local handling.
/// </summary>
public class AdminInboxHeroMessageTransaction : BaseTransaction
{
    public AdminInboxHeroMessageTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "SendHeroInboxMessage";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
    }
}
