/// <summary>
/// Sends the GodMe admin call immediately, then quits the main game instead of restarting it.
/// </summary>
public class AdminGodMe : BaseTransaction
{
    public AdminGodMe()
        : base()
    {
        Service = "AdminService";
        Method = "GodMe";
        FlushImmediately = true;
    }


    public override void onComplete()
    {
        ServiceLocator.MainGame.Quit();
    }
}
