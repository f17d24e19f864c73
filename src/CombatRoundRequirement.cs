using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CombatRoundRequirement : Requirement
{
  public CombatRoundRequirement()
  {
  }

  public static bool Check(Requirement req, Dictionary<string, object> ExtraData)
  {
    if (ExtraData != null && ExtraData.ContainsKey("CurrentRound"))
    {
      // "CurrentRound" is converted to double before it is compared with Value.
      return Requirement.RunComparison(req.CheckType, Convert.ToDouble(ExtraData["CurrentRound"]), req.Value);
    }
    return false;
  }

  public static string GetLocalizedString(Requirement req)
  {
    return JB.Loc("requirement_undefined");
  }
}
