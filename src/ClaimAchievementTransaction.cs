/// <summary>
/// Claims an achievement by id through the user service, with deferred flushing.
/// </summary>
public class ClaimAchievementTransaction : BaseTransaction
{
    public ClaimAchievementTransaction(string achievementId)
        : base()
    {
        this.Service = "UserService";
        this.Method = "ClaimAchievement";
        this.Args["achievementId"] = achievementId;
    }
}
