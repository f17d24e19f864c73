/*
 * Sends an EnchantGear call to EnchantmentService for one hero's gear slot, with the gear to
 * consume and the catalyst and protection template IDs, then reads from the reply whether the
 * enchant worked and whether the gear broke.
 */
using System;
using System.Collections.Generic;

public class EnchantGearTransaction : BaseTransaction {
	public GearEntry Gear;
	public bool Enchanted = false;
	public bool Broken = false;
	public String CatalystEtID;
	public String ProtectionEtID;

	public EnchantGearTransaction(GearEntry gear, Dictionary<string, double> selectedGearToConsume, string catalystEtID, string protectionEtID)
	{
		this.CatalystEtID = catalystEtID;
		this.ProtectionEtID = protectionEtID;
		Service = "EnchantmentService";
		Method = "EnchantGear";
		Gear = gear;
		Args["heroID"] = gear.Hero.EntityId;
		Args["gearSlot"] = gear.Slot;
		Args["selectedGearToConsume"] = selectedGearToConsume;
		Args["catalystEtID"] = catalystEtID;
		Args["protectionEtID"] = protectionEtID;
		FlushImmediately = true;
	}

	public override void onComplete() {
		// Each flag keeps its default of false when the reply has no key for it.
		if (ResultsRaw.ContainsKey("enchanted")) {
			Enchanted = System.Convert.ToBoolean(ResultsRaw["enchanted"]);
		}
		if (ResultsRaw.ContainsKey("broken")) {
			Broken = System.Convert.ToBoolean(ResultsRaw["broken"]);
		}
		base.onComplete();
	}
}
