/*
 * Asks HeroService to level up one trait, by template ID, on the given hero.
 */
using System;

public class HeroTraitLevelUpTransaction : BaseTransaction {
	public HeroTraitLevelUpTransaction(String heroId, String traitEtId) {
		Service = "HeroService";
		Method = "LevelUpTrait";
		Args["id"] = heroId;
		Args["trait"] = traitEtId;
	}

	public override void onComplete() {
	}
}
