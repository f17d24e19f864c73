/// <summary>
/// Adds amount, 1 by default, to an achievement history through UserService; the flag is sent under
/// historyName.
/// </summary>
public class TrackAchievementTransaction : BaseTransaction {

    public TrackAchievementTransaction(string historyFlag, double amount = 1) : base() {
        Service = "UserService";
        Method = "TrackAchievement";
        Args.Add("historyName", historyFlag);
        Args.Add("amount", amount);
    }

    public override void onComplete() {
        base.onComplete();
    }
}
