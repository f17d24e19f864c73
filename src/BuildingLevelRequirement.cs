/*
 * Compares a building's upgrade level with Value. The level comes from the BuildingLevel entry of
 * ExtraData when present, otherwise from the UpgradeData of the map fixture keyed by ExtraData's
 * BuildingID. GetLocSubs and GetLocalizedString format Value with N0 for the level substitution.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BuildingLevelRequirement : Requirement
{
  public BuildingLevelRequirement()
  {
  }

  public static double Delta(Requirement req, Dictionary<string, object> ExtraData)
  {
    double currentCount = 0.0d;
    double neededCount = req.Value;

    // A fixture not on the map, or one without UpgradeData, counts as level 0, so Delta returns
    // the full Value.
    if (!GameState.Map.Fixtures.ContainsKey(ExtraData["BuildingID"].ToString())) { return neededCount - currentCount; }
    UpgradeData data = GameState.Map.Fixtures[ExtraData["BuildingID"].ToString()].Upgrade;
    if (data == null) { return neededCount - currentCount; }

    currentCount = (double)data.UpgradeLevel;

    return neededCount - currentCount;
  }

  public static bool Check(Requirement req, Dictionary<string, object> ExtraData)
  {
    bool success = false;
    double currentCount = 0.0d;
    // A caller-supplied BuildingLevel takes priority over the map, so a level can be tested
    // without reading the fixture. Unlike Delta, Check returns false outright when the fixture or
    // its UpgradeData is absent.
    if (ExtraData.ContainsKey("BuildingLevel"))
    {
      currentCount = Convert.ToDouble(ExtraData["BuildingLevel"]);
    }
    else
    {
      if (!GameState.Map.Fixtures.ContainsKey(ExtraData["BuildingID"].ToString())){ return success; }
      UpgradeData data = GameState.Map.Fixtures[ExtraData["BuildingID"].ToString()].Upgrade;
      if (data == null){ return success; }

      currentCount = (double)data.UpgradeLevel;
    }


    switch(req.CheckType)
    {
      case ">":
        success = currentCount > req.Value;
        break;
      
      case "<":
        success = currentCount < req.Value;
        break;

      case CHECK_TYPE_EQ:
        success = currentCount == req.Value;
        break;

      case CHECK_TYPE_GTE:
        success = currentCount >= req.Value;
        break;

      case CHECK_TYPE_LTE:
        success = currentCount <= req.Value;
        break;
    }

    return success;
  }

  public static Dictionary<string,string> GetLocSubs(Requirement req)
  {
    Dictionary<string, string> locSubs = new Dictionary<string, string>();
    locSubs["level"] = req.Value.ToString("N0");

    return locSubs;
  }

  public static string GetLocalizedString(Requirement req)
  {
    return JB.LocWithParams("requirement_buildinglevel", Hash.Create("level", req.Value.ToString("N0")));
  }
}
