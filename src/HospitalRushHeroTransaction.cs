/*
 * Asks HospitalService to rush a hero, using RushHeroWithoutHospital and leaving out hospitalId
 * when the hospital ID is null.
 */
using System;

public class HospitalRushHeroTransaction : BaseTransaction {

	public HospitalRushHeroTransaction(String hospitalId, String heroId) {
		Service = "HospitalService";
		Args["heroId"] = heroId;
		if (hospitalId != null){
			Method = "RushHero";
			Args["hospitalId"] = hospitalId;
		}
		else {
			Method = "RushHeroWithoutHospital";
		}
	}

	public override void onComplete() {
	}
}
