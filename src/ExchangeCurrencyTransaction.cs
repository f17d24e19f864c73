/// <summary>
/// Asks UserService to exchange into an amount of a target currency, optionally for a purchase
/// entity, which is empty when omitted.
/// </summary>
public class ExchangeCurrencyTransaction : BaseTransaction {
	public ExchangeCurrencyTransaction(string targetCurrency, int targetCurrencyAmount, string purchaseEntity="") {
		Service = "UserService";
		Method = "ExchangeCurrency";
		Args["targetCurrency"] = targetCurrency;
		Args["targetCurrencyAmount"] = targetCurrencyAmount;
		Args["purchaseEntityId"] = purchaseEntity;
	}

	public override void onComplete() {
		base.onComplete();
	}
}
