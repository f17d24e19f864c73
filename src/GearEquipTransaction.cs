/*
 * Asks HeroService to equip a gear template on a numbered slot of a hero; completion does nothing.
 */
using System;

public class GearEquipTransaction : BaseTransaction {
	public GearEquipTransaction(String gearEtID, String heroId, int slot) {
		Service = "HeroService";
		Method = "EquipGear";
		Args["id"] = heroId;
		Args["gear"] = gearEtID;
		Args["slot"] = slot;
	}

	public override void onComplete() {
	}
}
