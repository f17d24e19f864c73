/*
 * Compares the CurrentPhase entry of ExtraData, turned into a string, with StringValue through
 * Requirement.RunStringComparison and CheckType. Without that entry the check fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CombatPhaseRequirement : Requirement
{
  public CombatPhaseRequirement()
  {
  }

  public static bool Check(Requirement req, Dictionary<string, object> ExtraData)
  {
    if (ExtraData != null && ExtraData.ContainsKey("CurrentPhase"))
    {
      return Requirement.RunStringComparison(req.CheckType, ExtraData["CurrentPhase"].ToString(), req.StringValue);
    }
    return false;
  }

  public static string GetLocalizedString(Requirement req)
  {
    return JB.Loc("requirement_undefined");
  }
}
