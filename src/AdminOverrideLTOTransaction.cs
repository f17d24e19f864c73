/// <summary>
/// Asks the admin service to apply OverrideLTO with the given etid, then restarts the main game on
/// success.
/// </summary>
public class AdminOverrideLTOTransaction : BaseTransaction
{
    public AdminOverrideLTOTransaction(string etid)
        : base()
    {
        Service = "AdminService";
        Method = "OverrideLTO";
        Args["etid"] = etid;
        FlushImmediately = true;
    }

    public override void onComplete()
    {
        ServiceLocator.MainGame.Restart();
    }
}
