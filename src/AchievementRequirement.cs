/*
 * Tests the player history counter named by CounterName against Value. Delta gives Value minus the
 * current count, so a positive result is how far the player still has to go: Value 10 with a
 * history of 7 gives 3. Check applies CheckType and yields false for any operator it does not
 * list.
 */
using System;
using UnityEngine;

[Serializable]
public class AchievementRequirement : Requirement
{
  public AchievementRequirement()
  {

  }

  public static double Delta(Requirement req)
  {
    double currentCount = GameState.Player.GetPlayerHistoryValue(req.CounterName);
    double neededCount = req.Value;

    return neededCount - currentCount;
  }

  public static bool Check(Requirement req)
  {
    bool success = false;
    double currentCount = GameState.Player.GetPlayerHistoryValue(req.CounterName);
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
