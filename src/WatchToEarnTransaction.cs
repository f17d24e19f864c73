/// <summary>
/// Claims the watch-to-earn gem reward through UserService immediately.
/// </summary>
public class WatchToEarnTransaction : BaseTransaction {
    public WatchToEarnTransaction() {
        Service = "UserService";
        Method = "ClaimWatchToEarnGems";
        FlushImmediately = true;
    }
}
