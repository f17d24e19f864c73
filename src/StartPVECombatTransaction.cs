/*
 * Starts a PvE fight against a combat template with the chosen units and an optional guild hero,
 * sent at once. The constructor raises PvpManager's AwaitingPVEConfigurationData flag. onComplete
 * fills ExtraPVELoot from pveRewards, lowers the flag, and then asks an active PvP map scene to
 * check its loading again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StartPVECombatTransaction : BaseTransaction {
    public StartPVECombatTransaction(string combatEntityTemplateId, List<string> unitIds, string guildHeroId) {
        Service = "PvpService";
        Method = "StartPVECombat";
        Args.Add("combatETID", combatEntityTemplateId);

		if (guildHeroId == null)
		{
			guildHeroId = string.Empty;
		}

		Args.Add("guildHeroId", guildHeroId);
        Args.Add("unitIds", unitIds);

        FlushImmediately = true;
        ServiceLocator.PvpManager.AwaitingPVEConfigurationData = true;
    }

    public override void onComplete() {
        // A new dictionary is made on each reply, so loot from an earlier fight does not carry
        // over; it stays empty when the reply has no pveRewards.
        ServiceLocator.PvpManager.ExtraPVELoot = new Dictionary<string, int>();

        if (ResultsRaw.ContainsKey("pveRewards")) {
            GameLog.warn("FOUND PVE REWARDS");
            Dictionary<string, object> rewards = ResultsRaw["pveRewards"] as Dictionary<string, object>;
            if (rewards != null) {
                foreach (KeyValuePair<string, object> reward in rewards) {
                    ServiceLocator.PvpManager.ExtraPVELoot[reward.Key] = Convert.ToInt32(reward.Value);
                }
            }
        }
        // Cleared before CheckForAllLoaded so the scene is no longer waiting on this data.
        ServiceLocator.PvpManager.AwaitingPVEConfigurationData = false;

        PvpMapScene pms = ServiceLocator.SceneManager.GetActiveScene() as PvpMapScene;
        if (pms != null) {
            pms.CheckForAllLoaded();
        }

        base.onComplete();
    }
}
