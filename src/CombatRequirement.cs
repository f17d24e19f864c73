using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CombatRequirement : Requirement
{
  public CombatRequirement()
  {
  }

  public static bool Check(Requirement req, Dictionary<string, object> ExtraData)
  {
    if (ExtraData != null && ExtraData.ContainsKey("Progress"))
    {
      // "Progress" may be any type that converts to double.
      return Requirement.RunComparison(req.CheckType, Convert.ToDouble(ExtraData["Progress"]), req.Value);
    }
    return false;
  }

  public static string GetLocalizedString(Requirement req)
  {
    return JB.Loc("requirement_undefined");
  }
}
