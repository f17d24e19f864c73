/*
 * Puts heroes into defence at a PvP building, sending their ids along with the combined power of
 * leaders and troops. calculatePower looks up each id in the player's heroes, finds the
 * StatisticsComponent on that hero's template and adds its power.
 */
using System.Collections.Generic;
using UnityEngine;

public class StartDefendingTransaction : BaseTransaction {

    public StartDefendingTransaction(string buildingId, List<string> leaderIds, List<string> troopIds) : base() {

        Service = "PvpService";
        Method = "StartDefendingRevised";
        Args.Add("buildingId", buildingId);
        Args.Add("defensePower", calculatePower(leaderIds) + calculatePower(troopIds));
        Args.Add("leaderIds", leaderIds);
        Args.Add("troopIds", troopIds);
    }

    protected int calculatePower(List<string> ids) {
        int pow = 0;
        for (int i = 0; i < ids.Count; i++) {
            string heroId = ids[i];

            EntityPersistentData pdat = GameState.Player.Heroes[heroId];
            GameObject d = ServiceLocator.EntityTemplates.getEntityTemplateByName(pdat.EntityTemplateId);
            StatisticsComponent statsCom = d.GetComponent<StatisticsComponent>();
            // Each power is cast to an int before it is added, so 10.7 and 5.2 sum to 15; an empty
            // list gives 0.
            pow += (int)statsCom.GetPower(pdat);
        }
        return pow;
    }

}
