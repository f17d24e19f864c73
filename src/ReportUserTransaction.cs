/// <summary>
/// Reports another user to UserService by user id.
/// </summary>
public class ReportUserTransaction : BaseTransaction {

    public ReportUserTransaction(string userId) {
        Service = "UserService";
        Method = "ReportUser";
        Args.Add("userId", userId);
    }
}
