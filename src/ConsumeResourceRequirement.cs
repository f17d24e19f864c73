/*
 * Checks that the player holds enough of the resource named by CounterName, then spends it. Check
 * compares the balance with Value, and Delta returns Value minus the balance. Process subtracts
 * Value and records the spend with the event manager without testing the balance again, so Check
 * is what gates it.
 */
using System;
using UnityEngine;

[Serializable]
public class ConsumeResourceRequirement : Requirement
{
  public ConsumeResourceRequirement()
  {

  }

  public static double Delta(Requirement req)
  {
    double currentCount = GameState.Player.GetResourceValue(req.CounterName);
    double neededCount = req.Value;

    return neededCount - currentCount;
  }

  public static bool Check(Requirement req)
  {
    bool success = false;
    double currentCount = GameState.Player.GetResourceValue(req.CounterName);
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

  public static void Process(Requirement req)
  {
    GameState.Player.GrantResource(req.CounterName, req.Value * -1);
    // The tracked amount is cast to int, which drops any fraction: 12.7 is granted as -12.7 but
    // tracked as -12.
    ServiceLocator.EventManager.Track(req.CounterName, (int)(req.Value * -1), "Spend");
  }

  public static string GetLocalizedString(Requirement req)
  {
    return JB.LocWithParams("requirement_resources", Hash.Create("resource", GameObjectExtensions.FormatResourceAmount(req.CounterName, System.Convert.ToInt32(req.Value))));
  }
}
