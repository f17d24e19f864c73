/*
 * Verifies an iOS purchase with IapService using the transaction ID, receipt data and SKU, plus
 * currency, cost, failOnDupe, extra data and ltoId; the transaction ID is kept as TransactionId.
 */
using UnityEngine;

public class IAPConfirmIOSTransaction : BaseTransaction {
	public bool IsRetry;
	public bool DoGrantOnSuccess;
	public InAppPurchaseComponent IAPPurchased;
	public bool Successful = false;
	public string TransactionId;

	public IAPConfirmIOSTransaction (string transactionId, string receiptData, string skuName, string localCurrency, double cost, bool retry = false, bool failOnDupe = false, object extraData = null, string ltoId = null) {
		this.TransactionId = transactionId;
		Args["transactionId"] = transactionId;
		Args["receiptData"] = receiptData;
		Args["skuName"] = skuName;
		Args["localCurrency"] = localCurrency;
		Args["failOnDupe"] = failOnDupe;
		Args["cost"] = cost;
		Args["extraData"] = extraData;
		Args["ltoId"] = ltoId;
		IsRetry = retry;
		Service = "IapService";
		Method = "VerifyIOSPurchase";
		FlushImmediately = true;
	}

	public override void onComplete() {
		// Successful turns true when a success key is present, whatever its value, and stays false
		// otherwise.
		if (ResultsRaw.ContainsKey("success")) {
			Successful = true;
		}
		base.onComplete();
	}
}
