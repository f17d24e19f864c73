/*
 * Reports a PvE combat to PvpService by its combat template ID and whether the player won.
 */
using System;
using UnityEngine;

public class FinishPveCombatTransaction : BaseTransaction {
	public FinishPveCombatTransaction(String combatEntityTemplateId, bool victorious) {
		Service = "PvpService";
		Method = "FinishPveCombat";
		Args["combatId"] = combatEntityTemplateId;
		Args["victory"] = victorious;
		FlushImmediately = true;
	}
}
