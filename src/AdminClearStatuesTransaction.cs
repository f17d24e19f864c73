/// <summary>
/// Asks the admin service to clear statues and, once the server confirms, restarts the main game.
/// </summary>
public class AdminClearStatuesTransaction : BaseTransaction
{
    public AdminClearStatuesTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "ClearStatues";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
        ServiceLocator.MainGame.Restart();
    }
}
