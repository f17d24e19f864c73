/*
 * Passes when ExtraData's Entry matches the config ID in StringValue. Only if that fails does it
 * test ExtraData's HeroData with RunHeroCheck and the same string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CombatEntryRequirement : Requirement
{
  public CombatEntryRequirement()
  {
  }

  public static bool Check(Requirement req, Dictionary<string, object> ExtraData)
  {
    return ServiceLocator.CombatManager.CheckCombatConfigId(ExtraData["Entry"] as CombatEntryComponent, req.StringValue)
          || Requirement.RunHeroCheck(ExtraData["HeroData"] as EntityPersistentData, req.StringValue);
  }

  public static string GetLocalizedString(Requirement req)
  {
    return JB.Loc("requirement_undefined");
  }
}
