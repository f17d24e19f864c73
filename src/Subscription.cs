/*
 * Holds a subscription's id, start time, last claim time, claim count and template id, loaded from
 * a server dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Subscription 
{
	public string SubscriptionId;
	public double StartTime;
	public double LastClaimTime;
	public int NumClaims;
	public string EntityTemplateId;
	
	public void loadFromServerData(Dictionary<string, object> data)
	{
		// Each field is overwritten only when its key is present; strings use an as cast, so
		// non-string values become null.
		if (data.ContainsKey("SubscriptionId")) this.SubscriptionId =  data["SubscriptionId"] as string;
		if (data.ContainsKey("StartTime"))      this.StartTime =       Convert.ToDouble(data["StartTime"]);
		if (data.ContainsKey("LastClaimTime"))  this.LastClaimTime =   Convert.ToDouble(data["LastClaimTime"]);
		if (data.ContainsKey("NumClaims"))      this.NumClaims =       Convert.ToInt32 (data["NumClaims"]);
		if (data.ContainsKey("EntityTemplateId"))      this.EntityTemplateId =   data["EntityTemplateId"] as string;
	}
}
