/*
 * Sends a hero ID to the PromoteHero method of HeroService; completion does nothing.
 */
using System;

public class GearPromoteTransaction : BaseTransaction {
	public GearPromoteTransaction(String heroId) {
		Service = "HeroService";
		Method = "PromoteHero";
		Args["id"] = heroId;
	}

	public override void onComplete() {
	}
}
