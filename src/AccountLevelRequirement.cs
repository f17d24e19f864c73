/*
 * Compares the player's account level with the requirement's Value. The level comes from the
 * e_resource_accountxp resource, looked up through the growth curve manager. Delta returns the
 * signed gap to the needed level, and Check applies the operator in CheckType. Neither keeps
 * state, so both read the current XP on every call.
 */
using System;
using UnityEngine;

[Serializable]
public class AccountLevelRequirement : Requirement
{
  public AccountLevelRequirement()
  {

  }

  public static double Delta(Requirement req)
  {
    // The XP is truncated to int before the lookup, so 149.9 XP is looked up as 149.
    double currentLevel = ServiceLocator.GrowthCurveManager.GetCurrentAccountLevel((int)GameState.Player.GetResourceValue("e_resource_accountxp"));
    double neededLevel = req.Value;

    return neededLevel - currentLevel;
  }

  public static bool Check(Requirement req)
  {
    bool success = false;
    double currentLevel = ServiceLocator.GrowthCurveManager.GetCurrentAccountLevel((int)GameState.Player.GetResourceValue("e_resource_accountxp"));
    switch(req.CheckType)
    {
      case ">":
        success = currentLevel > req.Value;
        break;
      
      case "<":
        success = currentLevel < req.Value;
        break;

      case CHECK_TYPE_EQ:
        success = currentLevel == req.Value;
        break;

      case CHECK_TYPE_GTE:
        success = currentLevel >= req.Value;
        break;

      case CHECK_TYPE_LTE:
        success = currentLevel <= req.Value;
        break;
    }

    return success;
  }

  public static string GetLocalizedString(Requirement req)
  {
    return JB.LocWithParams("requirement_influence", Hash.Create("influence_level",req.Value.ToString("N0")));
  }
}
