/// <summary>
/// Sends the DemiGodMe admin call immediately, then restarts the main game once it succeeds.
/// </summary>
public class AdminDemiGodMe : BaseTransaction
{
    public AdminDemiGodMe()
        : base()
    {
        Service = "AdminService";
        Method = "DemiGodMe";
        FlushImmediately = true;
    }


    public override void onComplete()
    {
        ServiceLocator.MainGame.Restart();
    }
}
