/*
 * Passes only when CounterName is Event and the PvP manager's current combat template resolves to
 * an entity whose CombatComponent is marked as event combat. Every other case, including an empty
 * template ID, returns false, and ExtraData is never read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CombatContextRequirement : Requirement
{
  public CombatContextRequirement()
  {
  }

  public static bool Check(Requirement req, Dictionary<string, object> ExtraData)
  {
    if (req.CounterName == "Event" && !string.IsNullOrEmpty(ServiceLocator.PvpManager.CombatEntityTemplateId))
    {
      GameObject combatant = ServiceLocator.EntityTemplates.getEntityTemplateByName(ServiceLocator.PvpManager.CombatEntityTemplateId);
      if (combatant != null)
      {
        var combatComp = combatant.GetComponent<CombatComponent>();
        if (combatComp != null && combatComp.IsEventCombat)
        {
          return true;
        }
      }
    }
    return false;
  }
}
