/*
 * Compares the combat manager counter named by CounterName with Value, through
 * Requirement.RunComparison and the CheckType operator. ExtraData is not read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CombatCounterRequirement : Requirement
{
  public CombatCounterRequirement()
  {
  }

  // Check that a given counter has an amount
  public static bool Check(Requirement req, Dictionary<string, object> ExtraData)
  {
    double currentValue = ServiceLocator.CombatManager.GetCounterValue(req.CounterName);
    return Requirement.RunComparison(req.CheckType, currentValue, req.Value);
  }

  public static string GetLocalizedString(Requirement req)
  {
    return JB.Loc("requirement_undefined");
  }
}
