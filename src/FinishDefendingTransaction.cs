/*
 * Tells PvpService that a building's defense has finished, then passes the reply's hero IDs and XP
 * reward to PvpManager.ShowDefendResults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FinishDefendingTransaction : BaseTransaction {
	
	public FinishDefendingTransaction(string buildingId) {
		Service = "PvpService";
		Method = "FinishDefending";
		Args["buildingId"] = buildingId;
	}
	
	public override void onComplete() {
		List<string> heroIds = new List<string>();
		int xpReward = 0;
		// A missing key leaves an empty hero list or zero XP, and the results are still shown.
		if (ResultsRaw.ContainsKey("heroIds")) {
			List<object> rawIds = ResultsRaw["heroIds"] as List<object>;
			foreach (object rawId in rawIds) {
				heroIds.Add(rawId.ToString());
			}
		}
		if (ResultsRaw.ContainsKey("xpReward")) {
			xpReward = System.Convert.ToInt32(ResultsRaw["xpReward"]);
		}
		ServiceLocator.PvpManager.ShowDefendResults(heroIds, xpReward);
	}
}
