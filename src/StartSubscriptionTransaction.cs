/// <summary>
/// Starts a subscription for the given template through UserService and flushes immediately.
/// </summary>
public class StartSubscriptionTransaction : BaseTransaction {

    public StartSubscriptionTransaction(string entityTemplateId) : base() {
        Service = "UserService";
        Method = "StartSubscription";
        Args.Add("entityTemplateId", entityTemplateId);

        FlushImmediately = true;
    }
}
