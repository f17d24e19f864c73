/*
 * Asks HospitalService to admit a hero into the given hospital; completion does nothing.
 */
using System;

public class HospitalAdmitTransaction : BaseTransaction {
	public HospitalAdmitTransaction(String hospitalId, String heroId) {
		Service = "HospitalService";
		Method = "AdmitHero";
		Args["hospitalId"] = hospitalId;
		Args["heroId"] = heroId;
	}

	public override void onComplete() {
	}
}
