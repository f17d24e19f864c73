/// <summary>
/// Asks the admin service to grant an amount of one resource, named by its ETID, with no local
/// change on success.
/// </summary>
public class AdminGrantResourceTransaction : BaseTransaction
{

    public AdminGrantResourceTransaction(string resourceETID, int amount) : base()
    {
        Service = "AdminService";
        Method = "GrantResource";
        Args["resource"] = resourceETID;
        Args["amount"] = amount;
        FlushImmediately = true;
    }

    public override void onComplete()
    {
    }
}
