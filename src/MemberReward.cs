/*
 * Holds one reward record parsed from a server dictionary. The nested "grants" and "details"
 * dictionaries are flattened into typed fields, and any key that is missing leaves its field
 * unchanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class MemberReward {

	public string RewardId;
	public long RewardedOn;
	
	public Dictionary<string, object> Grants;
	public string GrantType;
	public string EntityTemplateId;
	public int Quantity;

	public Dictionary<string, object> Details;
	public string DetailsType;
	public string EventId;

	public MemberReward()  {}

	public void loadFromServerObject(Dictionary<string, object> data) {
		if(data.ContainsKey("rewardId")) {
			RewardId = data["rewardId"] as string;
		}

		if(data.ContainsKey("rewardedOn")) {
			// Convert.ToInt64 throws on values that cannot be converted; string fields use "as",
			// so non-string values become null.
			RewardedOn = Convert.ToInt64(data["rewardedOn"]);
		}

		if(data.ContainsKey("grants")) {
			Grants = data["grants"] as Dictionary<string, object>;
		}

		if(Grants != null) {
			if(Grants.ContainsKey("GrantType")) {
				GrantType = Grants["GrantType"] as string;
			}

			if(Grants.ContainsKey("EntityTemplateId")) {
				EntityTemplateId = Grants["EntityTemplateId"] as string;
			}

			if(Grants.ContainsKey("Quantity")) {
				Quantity = Convert.ToInt32(Grants["Quantity"]);
			}
		}

		if(data.ContainsKey("details")) {
			Details = data["details"] as Dictionary<string, object>;
		}

		if(Details != null) {
			if(Details.ContainsKey("type")) {
				DetailsType = Details["type"] as string;
			}

			if(Details.ContainsKey("eventId")) {
				EventId = Details["eventId"] as string;
			}
		}
	}
}
