/*
 * Asks HospitalService to discharge a hero from the given hospital; completion does nothing.
 */
using System;
using UnityEngine;

public class HospitalDischargeTransaction : BaseTransaction {

	public HospitalDischargeTransaction(String hospitalId, String heroId) {
		Service = "HospitalService";
		Method = "DischargeHero";
		Args["hospitalId"] = hospitalId;
		Args["heroId"] = heroId;
	}

	public override void onComplete() {
	}
}
