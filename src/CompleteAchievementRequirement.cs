/*
 * Treats whether the achievement named by CounterName has been claimed as a count of 1 or 0, and
 * compares that with Value. Delta returns Value minus that count, so with Value 1 it is 1 before
 * the claim and 0 after. Check applies CheckType, and an unlisted operator gives false.
 */
using System;
using UnityEngine;

[Serializable]
public class CompleteAchievementRequirement : Requirement
{
  public CompleteAchievementRequirement()
  {

  }

  public static double Delta(Requirement req)
  {
    double currentCount = GameState.Player.CheckClaimedAchievement(req.CounterName) ? 1 : 0;
    double neededCount = req.Value;

    return neededCount - currentCount;
  }

  public static bool Check(Requirement req)
  {
    bool success = false;
    double currentCount = GameState.Player.CheckClaimedAchievement(req.CounterName) ? 1 : 0;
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

  public static string GetLocalizedString(Requirement req)
  {
    return JB.Loc("requirement_undefined");
  }
}
