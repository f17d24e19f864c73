/// <summary>
/// Sends the ResetAchievements admin call immediately and does nothing locally when it succeeds.
/// </summary>
public class AdminResetAchievements : BaseTransaction
{
    public AdminResetAchievements()
        : base()
    {
        Service = "AdminService";
        Method = "ResetAchievements";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
    }
}
