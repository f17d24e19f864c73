using System;
using System.Collections.Generic;
using UnityEngine;

public class PurchaseOrder 
{
	
	// the transactionId that is for this order.
	public string transactionId;
	
	// the name of the sku for this order
	public string skuName;
	
	// the timestamp that the server processed the order
	public long processedOn;
	
	// whether or not the purchase has been verified for this order
	public bool verified;
	
	/// <summary>
	/// Missing keys leave fields unchanged, except verified, which resets to false.
	/// </summary>
	public void loadFromServerData(Dictionary<string, object> data)
	{
		if(data.ContainsKey("TransactionId"))
			this.transactionId = data["TransactionId"] as string;
		
		if(data.ContainsKey("Sku"))
			this.skuName = data["Sku"] as string;
		
		if(data.ContainsKey("verified"))
			this.verified = System.Convert.ToBoolean(data["verified"]);
		else
			this.verified = false;
		
		if(data.ContainsKey("Date"))
			this.processedOn = System.Convert.ToInt64(data["Date"]);
	}
}
