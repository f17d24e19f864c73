/// <summary>
/// Sends the DesyncScore admin call immediately. The constructor flags the local PvP leaderboard as
/// dirty before the call is sent.
/// </summary>
public class AdminDesyncScoreTransaction : BaseTransaction
{
    public AdminDesyncScoreTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "DesyncScore";
        FlushImmediately = true;

        // hammer our leaderboard:
        ServiceLocator.PvpManager.LeaderboardDirty = true;
    }

    public override void onComplete()
    {
    }
}
