/// <summary>
/// Clears repeat quest cooldowns through the admin service, flushing immediately.
/// </summary>
public class ClearRepeatQuestCoolDownsTransaction : BaseTransaction
{
    public ClearRepeatQuestCoolDownsTransaction()
        : base()
    {
        this.Service = "AdminService";
        this.Method = "ClearRepeatQuestCoolDowns";
        FlushImmediately = true;
    }
}
