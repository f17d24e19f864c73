/*
 * Compares the player counter named by CounterName with a threshold, and supplies text for a few
 * named level counters. Check takes the threshold from Value, or from a second player counter when
 * StringValue is set, while Delta always uses Value. GetLocSubs and GetLocalizedString branch on
 * specific CounterName values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CounterRequirement : Requirement
{
  public CounterRequirement()
  {

  }

  public static double Delta(Requirement req)
  {
    double currentCount = GameState.Player.GetCounterValue(req.CounterName);
    double neededCount = req.Value;

    return neededCount - currentCount;
  }

  public static bool Check(Requirement req)
  {
    bool success = false;
    double currentCount = GameState.Player.GetCounterValue(req.CounterName);
    double neededCount = req.Value;
    // evaluate stringvalue if its there.
    if (!string.IsNullOrEmpty(req.StringValue)) { neededCount = GameState.Player.GetCounterValue(req.StringValue); }

    if (req.CounterName == "StatuesBasePlaced") { GameLog.warn("Checking Statues "+currentCount+" vs "+neededCount+" "+req.CheckType); }

    switch(req.CheckType)
    {
      case ">":
        success = currentCount > neededCount;
        break;
      
      case "<":
        success = currentCount < neededCount;
        break;

      case CHECK_TYPE_EQ:
        success = currentCount == neededCount;
        break;

      case CHECK_TYPE_GTE:
        success = currentCount >= neededCount;
        break;

      case CHECK_TYPE_LTE:
        success = currentCount <= neededCount;
        break;
    }

    return success;
  }

  public static Dictionary<string,string> GetLocSubs(Requirement req)
  {
    Dictionary<string, string> locSubs = new Dictionary<string, string>();
    // Both branches set the same level key from unformatted Value, unlike GetLocalizedString,
    // which uses N0 grouping. Other counters give an empty dictionary.
    if (req.CounterName == "GuildhallLevel")
    {
      locSubs["level"] = req.Value.ToString();
    }
    if (req.CounterName == "StatueWorkshopLevel")
    {
      locSubs["level"] = req.Value.ToString();
    }

    return locSubs;
  }

  public static string GetLocalizedString(Requirement req)
  {
    if (req.CounterName == "GuildhallLevel")
    {
      return JB.LocWithParams("requirement_guildhall_level", Hash.Create("guildhall_level", req.Value.ToString("N0")));
    }
    if (req.CounterName == "StatueWorkshopLevel")
    {
      return JB.LocWithParams("requirement_workshop_level", Hash.Create("level", req.Value.ToString("N0")));
    }
    if (req.CounterName == "GatehouseLevel")
    {
      return JB.LocWithParams("requirement_gatehouse_level", Hash.Create("gatehouse_level", req.Value.ToString("N0")));
    }
    if (req.CounterName == "ForgeLevel")
    {
      // ForgeLevel passes its own name as the key and no level parameter, unlike the other level
      // counters.
      return JB.Loc("ForgeLevel");
    }
    if (req.CounterName == "LabLevel")
    {
      return JB.LocWithParams("requirement_lab_level", Hash.Create("level", req.Value.ToString("N0")));
    }

    // Counters not listed fall back to requirement_undefined.
    return JB.Loc("requirement_undefined");
  }
}
