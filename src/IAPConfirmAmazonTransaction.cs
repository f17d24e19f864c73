/// <summary>
/// Verifies a purchase with UserService's verifyKindlePurchase, sending the signature as receipt
/// and keeping it as TransactionId, along with SKU, local currency, cost, failOnDupe and extra
/// data. A success key in the reply sets Successful; IsRetry stores the retry flag.
/// </summary>
public class IAPConfirmAmazonTransaction : BaseTransaction {
	public bool IsRetry;
	public bool DoGrantOnSuccess;
	public bool Successful = false;
	public InAppPurchaseComponent IAPPurchased;
	public string TransactionId;

	public IAPConfirmAmazonTransaction(string signature, string sku, string localCurrency, double cost, bool retry = false, bool failOnDupe = false, object extraData = null) {
		Args["receiptSignature"] = signature;
		this.TransactionId = signature;
		Args["localCurrency"] = localCurrency;
		Args["failOnDupe"] = failOnDupe;
		Args["purchasedItem"] = sku;
		Args["cost"] = cost;
		Args["extraData"] = extraData;
		IsRetry = retry;
		Service = "UserService";
		Method = "verifyKindlePurchase";
		FlushImmediately = true;
	}

	public override void onComplete() {
		if (ResultsRaw.ContainsKey("success")) {
			Successful = true;
		}
		base.onComplete();
	}
}
