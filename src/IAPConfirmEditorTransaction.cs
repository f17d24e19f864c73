/*
 * Sends a purchase to IapService's VerifyEditorPurchase with the transaction ID, SKU, currency,
 * cost, extra data and ltoId, keeping the SKU and transaction ID on the object; completion adds
 * nothing beyond the base class.
 */
using UnityEngine;

public class IAPConfirmEditorTransaction : BaseTransaction {
	public string SkuName;
	public string TransactionId;

	public IAPConfirmEditorTransaction(string transactionId, string skuName, string localCurrency, double cost, object extraData = null, string ltoId = null) {
		Args["transactionId"] = transactionId;
		Args["skuName"] = skuName;
		Args["localCurrency"] = localCurrency;
		Args["cost"] = cost;
		Args["extraData"] = extraData;
		Args["ltoId"] = ltoId;
		SkuName = skuName;
		TransactionId = transactionId;
		Service = "IapService";
		Method = "VerifyEditorPurchase";
		FlushImmediately = true;
	}
	
	public override void onComplete() {
		base.onComplete();
	}
}
