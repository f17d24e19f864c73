/// <summary>
/// Claims the daily bonus through the user service, with deferred flushing.
/// </summary>
public class DailyBonusTransaction : BaseTransaction
{
    public DailyBonusTransaction() : base()
    {
        this.Service = "UserService";
        this.Method = "ClaimDailyBonus";
    }
}
