/*
 * Starts a PvP attack. It uses StartCombat once the used_fake_pvp counter reaches 1, and
 * StartFakeCombat before that. A null guild hero id is sent as an empty string. Power, the battle
 * timestamp and the combat manager's current random seed go with the heroes and units, and the
 * request flushes immediately.
 */
using System.Collections.Generic;
using UnityEngine;

public class StartCombatTransaction : BaseTransaction {
    public StartCombatTransaction(string opponentId, int power, List<string> heroIds, string guildHeroId,
        List<string> unitIds, Dictionary<string, int> attackUnits, bool isRevenge, double battleTimestamp) : base() {

        Service = "PvpService";
        if (GameState.Player.GetCounterValue("used_fake_pvp") >= 1) {
            Method = "StartCombat";
        }
        else {
            Method = "StartFakeCombat";
        }

        Args.Add("opponentId", opponentId);
        Args.Add("heroIds", heroIds);

		if (guildHeroId == null)
		{
			guildHeroId = string.Empty;
		}

		Args.Add("guildHeroId", guildHeroId);
        Args.Add("unitIds", unitIds);
        Args.Add("attackUnits", attackUnits);
        Args.Add("isRevenge", isRevenge);
        Args.Add("power", power);

        Args.Add("timeStamp", battleTimestamp);
        Args.Add("randSeed", ServiceLocator.CombatManager.RandomSeed);

        FlushImmediately = true;
    }
}
