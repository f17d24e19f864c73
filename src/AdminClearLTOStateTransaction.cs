/// <summary>
/// Asks the admin service to run ClearLTOState and, once the server confirms, restarts the main
/// game.
/// </summary>
public class AdminClearLTOStateTransaction : BaseTransaction
{
    public AdminClearLTOStateTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "ClearLTOState";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
        ServiceLocator.MainGame.Restart();
    }
}
