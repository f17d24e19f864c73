/*
 * Relates placed map fixtures to the building template named by CounterName by walking upgrade
 * chains of entity templates within the same Inherits family. UpgradeTarget finds a fixture that
 * can upgrade into the target. Check counts owned buildings against either Value or a player
 * counter named by StringValue. GetLocSubs builds text substitutions, including a level derived
 * from the guildhall's upgrade chain. Delta always returns 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BuildingsOwnedRequirement : Requirement
{
  public BuildingsOwnedRequirement()
  {

  }

  public static double Delta(Requirement req)
  {
    return 0.0d;
  }

  /// <summary>
  /// Returns the key of the first fixture, in Fixtures key order, that shares the target's Inherits
  /// value and whose upgrade chain reaches CounterName by following UpgradeEntityTemplateId links.
  /// Returns string.Empty when no fixture qualifies.
  /// </summary>
  public static string UpgradeTarget(Requirement req)
  {
    foreach (string fixID in GameState.Map.Fixtures.Keys) 
    { 
      var templateID = GameState.Map.Fixtures[fixID].EntityTemplateId;
      GameObject currTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(templateID);
      JuiceboxGameObjectComponent cComp = currTemplate.GetComponent<JuiceboxGameObjectComponent>();

      GameObject targetBuilding = ServiceLocator.EntityTemplates.getEntityTemplateByName(req.CounterName);
      
      // A building that already is the target, by Inherits or by template ID, needs no upgrade, so
      // it is never returned.
      if (cComp.Inherits == req.CounterName || cComp.EntityTemplateId == req.CounterName) { continue; }

      if (targetBuilding.GetComponent<JuiceboxGameObjectComponent>().Inherits == cComp.Inherits && currTemplate.HasComponent<UpgradeComponent>())
      {
        GameObject nextBuilding = null;
        string upgradeTID = currTemplate.GetComponent<UpgradeComponent>().UpgradeEntityTemplateId;
        do
        {
          // Each pass tests the next chain entry before loading it. For a chain A→B→C with target
          // C, the loop tests B, loads B, then tests C and returns.
          if (upgradeTID == req.CounterName) { return fixID; }
          // increment upgrade target
          nextBuilding= ServiceLocator.EntityTemplates.getEntityTemplateByName(upgradeTID);
          if (nextBuilding.HasComponent<UpgradeComponent>() && nextBuilding.GetComponent<UpgradeComponent>().UpgradeEntityTemplateId != string.Empty)
          {
            upgradeTID = nextBuilding.GetComponent<UpgradeComponent>().UpgradeEntityTemplateId;
          }
          else
          {
            break;
          }
        } while(nextBuilding.HasComponent<UpgradeComponent>());
      }
    }

    return string.Empty;
  }

  public static bool Check(Requirement req)
  {
    bool success = false;
    double currentCount = 0.0d;

    double neededCount = 0.0d;
    // A non-empty StringValue names a player counter whose value replaces Value as the threshold,
    // so the required count can change at runtime.
    if (req.StringValue != null && req.StringValue != string.Empty)
    {
      neededCount = GameState.Player.GetCounterValue(req.StringValue);
    }
    else 
    {
      neededCount = req.Value; 
    }


    foreach (string fixID in GameState.Map.Fixtures.Keys) 
    { 
      var templateID = GameState.Map.Fixtures[fixID].EntityTemplateId;
      GameObject currTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(templateID);
      JuiceboxGameObjectComponent cComp = currTemplate.GetComponent<JuiceboxGameObjectComponent>();

      GameObject targetBuilding = ServiceLocator.EntityTemplates.getEntityTemplateByName(req.CounterName);
      
      // A fixture counts directly when its template ID equals the target or its Inherits value
      // equals the target name.
      if (cComp.Inherits == req.CounterName || cComp.EntityTemplateId == req.CounterName)
      {
        currentCount += 1;
      }
      else if (targetBuilding.GetComponent<JuiceboxGameObjectComponent>().Inherits == cComp.Inherits && targetBuilding.HasComponent<UpgradeComponent>())
      {
        // Otherwise the fixture counts if its template appears later in the target's own upgrade
        // chain, so an upgraded building still counts as owning its lower tier. With target A and
        // chain A→B→C, a fixture built as C counts.
        GameObject nextBuilding = null;
        string upgradeTID = targetBuilding.GetComponent<UpgradeComponent>().UpgradeEntityTemplateId;
        do
        {
          if (upgradeTID == templateID)
          {
            currentCount += 1;
            break;
          }
          // Go to next upgrade
          nextBuilding = ServiceLocator.EntityTemplates.getEntityTemplateByName(upgradeTID);
          if (nextBuilding.HasComponent<UpgradeComponent>() && nextBuilding.GetComponent<UpgradeComponent>().UpgradeEntityTemplateId != string.Empty)
          {
            upgradeTID = nextBuilding.GetComponent<UpgradeComponent>().UpgradeEntityTemplateId;
          }
          else
          {
            break;
          }
        } while(nextBuilding.HasComponent<UpgradeComponent>());
      }
    }

    // Any CheckType other than the five listed leaves success false.
    switch(req.CheckType)
    {
      case ">":
        success = currentCount > neededCount;
        break;
      
      case "<":
        success = currentCount < neededCount;
        break;

      case CHECK_TYPE_EQ:
        success = currentCount == neededCount;
        break;

      case CHECK_TYPE_GTE:
        success = currentCount >= neededCount;
        break;

      case CHECK_TYPE_LTE:
        success = currentCount <= neededCount;
        break;
    }

    return success;
  }

  /// <summary>
  /// With an empty StringValue, only buildingName is set, and only for the General::building_cap
  /// LocKey. Otherwise the method searches the first fixture whose template ID contains guildhall
  /// for an OnUpgradeComplete trigger whose ActionKey equals StringValue. When found, level is set
  /// from the GuildhallLevel counter plus the number of steps along the chain to that template.
  /// </summary>
  public static Dictionary<string,string> GetLocSubs(Requirement req)
  {
    Dictionary<string, string> locSubs = new Dictionary<string, string>();
    if (req.StringValue != null && req.StringValue != string.Empty)
    {
      if (req.LocKey == "General::building_cap")
      {
        locSubs["buildingName"] = JB.Loc(req.CounterName+"_title", "Buildings");
      }
      string upgradeKey = req.StringValue;
      // This offset is 1 when the trigger sits on the current guildhall template, 2 on its first
      // upgrade, and so on. A counter of 3 with the trigger on the first upgrade gives level "5".
      double bonusLevelsHasStartingBuilding = 1;
      foreach (string fixID in GameState.Map.Fixtures.Keys) 
      { 
        var templateID = GameState.Map.Fixtures[fixID].EntityTemplateId;
        // Only the first guildhall fixture found is examined: the break after the chain walk ends
        // the search whether or not a trigger matched.
        if (templateID.Contains("guildhall"))
        {
          GameObject currTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(templateID);
          JuiceboxGameObjectComponent cComp = currTemplate.GetComponent<JuiceboxGameObjectComponent>();

          if (currTemplate.HasComponent<UpgradeComponent>())
          {
            if (currTemplate.HasComponent<TriggerComponent>())
            {
              TriggerComponent trigComp = currTemplate.GetComponent<TriggerComponent>();

              TriggerData[] triggersToRun = trigComp.GetTriggersByKey("OnUpgradeComplete");
              if (triggersToRun != null)
              {
                for (int t = 0; t < triggersToRun.Length; ++t)
                {
                  TriggerData td = (TriggerData)triggersToRun[t];

                  if (td.ActionKey == upgradeKey)
                  {
                    locSubs["level"] = (GameState.Player.GetCounterValue("GuildhallLevel")+bonusLevelsHasStartingBuilding).ToString();
                    return locSubs;
                  }
                }
              }
            }
            GameObject nextBuilding = null;
            string upgradeTID = currTemplate.GetComponent<UpgradeComponent>().UpgradeEntityTemplateId;
            do
            {
              
              // increment upgrade target
              nextBuilding = ServiceLocator.EntityTemplates.getEntityTemplateByName(upgradeTID);
              // The offset is raised before this template's triggers are read, so it matches the
              // template's position in the chain.
              bonusLevelsHasStartingBuilding += 1;
              if (nextBuilding.HasComponent<UpgradeComponent>() && nextBuilding.GetComponent<UpgradeComponent>().UpgradeEntityTemplateId != string.Empty)
              {
                upgradeTID = nextBuilding.GetComponent<UpgradeComponent>().UpgradeEntityTemplateId;
              }
              else
              {
                break;
              }
              if (nextBuilding.HasComponent<TriggerComponent>())
              {
                TriggerComponent trigComp = nextBuilding.GetComponent<TriggerComponent>();

                TriggerData[] triggersToRun = trigComp.GetTriggersByKey("OnUpgradeComplete");
                if (triggersToRun != null)
                {
                  for (int t = 0; t < triggersToRun.Length; ++t)
                  {
                    TriggerData td = (TriggerData)triggersToRun[t];

                    if (td.ActionKey == upgradeKey)
                    {
                      locSubs["level"] = (GameState.Player.GetCounterValue("GuildhallLevel")+bonusLevelsHasStartingBuilding).ToString();
                      return locSubs;
                    }
                  }
                }
              }
            } while(nextBuilding.HasComponent<UpgradeComponent>());
          }

          break;
        }
      }
    } else if (req.LocKey == "General::building_cap")
    {
      locSubs["buildingName"] = JB.Loc(req.CounterName+"_title", "Buildings");
    }

    return locSubs;
  }

  public static string GetLocalizedString(Requirement req)
  {
    return JB.Loc("requirement_undefined");
  }
}
