/*
 * Sends a hero's new priority number to HospitalService; completion does nothing.
 */
using System;

public class HospitalPriorityTransaction : BaseTransaction {

	public HospitalPriorityTransaction(String heroId, int priority) {
		Service = "HospitalService";
		Method = "UpdatePriority";
		Args["priority"] = priority;
		Args["heroId"] = heroId;
	}

	public override void onComplete() {
	}
}
