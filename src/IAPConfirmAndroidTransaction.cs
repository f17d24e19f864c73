/*
 * Verifies an Android purchase with IapService from its receipt data and signature, plus local
 * currency, cost, failOnDupe, extra data and an optional ltoId. The signature doubles as
 * TransactionId, and a success key in the reply sets Successful.
 */
using UnityEngine;

public class IAPConfirmAndroidTransaction : BaseTransaction {
	public bool IsRetry;
	public bool DoGrantOnSuccess;
	public bool Successful = false;
	public InAppPurchaseComponent IAPPurchased;
	public string TransactionId;

	public IAPConfirmAndroidTransaction (string receiptData, string receiptSignature, string localCurrency, double cost, bool retry = false, bool failOnDupe = false, object extraData = null, string ltoId = null) {
		Args["receiptData"] = receiptData;
		Args["receiptSignature"] = receiptSignature;
		this.TransactionId = receiptSignature;
		Args["localCurrency"] = localCurrency;
		Args["failOnDupe"] = failOnDupe;
		Args["cost"] = cost;
		Args["extraData"] = extraData;
		Args["ltoId"] = ltoId;
		IsRetry = retry;
		Service = "IapService";
		Method = "VerifyAndroidPurchase";
		FlushImmediately = true;
	}

	public override void onComplete() {
		// Only the presence of the key matters; its value is not read.
		if (ResultsRaw.ContainsKey("success")) {
			Successful = true;
		}
		base.onComplete();
	}
}
