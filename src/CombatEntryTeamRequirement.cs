/*
 * Tests which side the combat entry in ExtraData fights on. StringValue Offense passes for an
 * offense team, and Defense passes for any other team. Any other StringValue, or absent ExtraData
 * or Entry, returns false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CombatEntryTeamRequirement : Requirement
{
  public CombatEntryTeamRequirement()
  {
  }

  public static bool Check(Requirement req, Dictionary<string, object> ExtraData)
  {
    if (ExtraData != null && ExtraData.ContainsKey("Entry"))
    {
      var entry = ExtraData["Entry"] as CombatEntryComponent;
      if (req.StringValue == "Offense")
      {
        return entry.Team.IsOffense;
      }
      else if (req.StringValue == "Defense")
      {
        return !entry.Team.IsOffense;
      }
    }
    return false;
  }

  public static string GetLocalizedString(Requirement req)
  {
    return JB.Loc("requirement_undefined");
  }
}
