/// <summary>
/// Exchanges currency, asking for a target amount of one currency paid with another, through the
/// user service.
/// </summary>
public class CurrencyExchangeTransaction : BaseTransaction
{
    public CurrencyExchangeTransaction(string targetCurrency, int targetCurrencyAmount, string currencyToPurchaseWith)
        : base()
    {
        this.Service = "UserService";
        this.Method = "ExchangeNonPremiumCurrency";
        this.Args["targetCurrency"] = targetCurrency;
        this.Args["targetCurrencyAmount"] = targetCurrencyAmount;
        this.Args["currencyToPurchaseWith"] = currencyToPurchaseWith;
    }
}
