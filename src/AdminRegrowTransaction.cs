/// <summary>
/// Sends the DoRegrow admin call immediately, then restarts the main game once it succeeds.
/// </summary>
public class AdminRegrowTransaction : BaseTransaction
{
    public AdminRegrowTransaction()
       : base()
    {
        Service = "AdminService";
        Method = "DoRegrow";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
        ServiceLocator.MainGame.Restart();
    }
}
