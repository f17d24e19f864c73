/*
 * Compares a stat of the combat entry in ExtraData with Value, and returns false when ExtraData or
 * its Entry is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CombatEntryStatsRequirement : Requirement
{
  public CombatEntryStatsRequirement()
  {
  }

  public static bool Check(Requirement req, Dictionary<string, object> ExtraData)
  {
    if (ExtraData != null && ExtraData.ContainsKey("Entry"))
    {
      var entry = ExtraData["Entry"] as CombatEntryComponent;

      // This stat is not stored in combat compiled stats, but in the combat round store. Fetch it.
      double currentValue = 0.0d;
      if (req.CounterName == "Hp")
      {
        currentValue = ServiceLocator.CombatManager.round.GetHealth(entry.EntityId);
      }
      else if (req.CounterName == "PercentHp")
      {
        // PercentHp is a fraction, not a percentage: current health 30 with MaxHitPoints 120 gives
        // 0.25. A threshold of one quarter is therefore written as 0.25.
        var data = ServiceLocator.CombatManager.round.GetHealth(entry.EntityId);
        var maxHp = entry.GetStats()["MaxHitPoints"];
        currentValue = data / maxHp;
      }
      else
      {
        currentValue = entry.GetStats()[req.CounterName];
      }

      return Requirement.RunComparison(req.CheckType, currentValue, req.Value);
    }
    return false;
  }

  public static string GetLocalizedString(Requirement req)
  {
    return JB.Loc("requirement_undefined");
  }
}
