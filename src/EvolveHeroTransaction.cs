/*
 * Asks HeroService to evolve one hero by ID; completion does nothing.
 */
using System;

public class EvolveHeroTransaction : BaseTransaction {
	public EvolveHeroTransaction(String heroId) {
		Service = "HeroService";
		Method = "EvolveHero";
		Args["id"] = heroId;
	}
	
	public override void onComplete() {
	}

}
