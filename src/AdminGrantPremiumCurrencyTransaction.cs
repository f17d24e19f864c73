/// <summary>
/// Asks the admin service to grant premium currency, sending the package id, the amount and the
/// amount paid as given, with no local change on success.
/// </summary>
public class AdminGrantPremiumCurrencyTransaction : BaseTransaction
{

    public AdminGrantPremiumCurrencyTransaction(int packageId, int amount, float amountPaid) : base()
    {
        Service = "AdminService";
        Method = "GrantPremiumCurrency";
        Args["packageId"] = packageId;
        Args["amount"] = amount;
        Args["amountPaid"] = amountPaid;
        FlushImmediately = true;
    }

    public override void onComplete()
    {
    }
}
