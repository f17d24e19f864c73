/// <summary>
/// Asks the admin service to reset the install. On success it mirrors the reset locally by setting
/// the install date to the current game time and zeroing the referral-code counter.
/// </summary>
public class AdminResetInstallTransaction : BaseTransaction
{
    public AdminResetInstallTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "ResetInstall";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
        GameState.Player.InstallDate = ServiceLocator.time.gameTime;
        GameState.Player.SetCounterValue("hasEnteredReferralCode", 0);
    }
}
