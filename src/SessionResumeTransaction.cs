/*
 * Reports a session resume, flushing at once, and refreshes PvP lock state from the reply; PvP is
 * unlocked when the reply has no pvpLocked key.
 */
using System;

public class SessionResumeTransaction : BaseTransaction
{
    public SessionResumeTransaction() : base()
    {
        Service = "UserService";
        Method = "Resume";
        FlushImmediately = true;
    }

    public override void onComplete()
    {
        if (ResultsRaw.ContainsKey("pvpLocked"))
        {
            ServiceLocator.PvpManager.PvpLocked = Convert.ToBoolean(ResultsRaw["pvpLocked"]);
            // pvpLockTime is added as an offset in seconds to the current server time, so 120 at
            // server second 5000 gives a timestamp of 5120.
            ServiceLocator.PvpManager.PvpLockTimestamp = Convert.ToInt32(ResultsRaw["pvpLockTime"]) + (int)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0);
        }
        else
        {
            ServiceLocator.PvpManager.PvpLocked = false;
        }

        base.onComplete();
    }
}
