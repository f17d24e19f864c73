/*
 * Checks whether one placed building, named by the BuildingID entry of ExtraData, has an active
 * combat blessing. Check walks from the map fixture to its saved blessing data, then to the
 * BlessComponent on its entity template, and returns false at the first absent link. Delta always
 * returns 0, and GetLocSubs always returns an empty dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BlessedBuildingRequirement : Requirement
{
  public BlessedBuildingRequirement()
  {    
  }

  public static double Delta(Requirement req, Dictionary<string, object> ExtraData)
  {
    return 0;
  }

  public static bool Check(Requirement req, Dictionary<string, object> ExtraData)
  {
    bool success = false;
    double currentCount = 0.0d;
    if (!ExtraData.ContainsKey("BuildingID")){ return false; }
    if (!GameState.Map.Fixtures.ContainsKey(ExtraData["BuildingID"].ToString())){ return success; }
    EntityPersistentData bedata = GameState.Map.Fixtures[ExtraData["BuildingID"].ToString()];
    if (bedata == null) { return success; }
    BlessComponentData bcdata = bedata.Blessing;
    if (bcdata == null) { return success; }
    // The template's BlessComponent holds the blessing configuration, while bcdata holds this
    // building's saved state, and IsCombatBlessActive is given both.
    GameObject bed = ServiceLocator.EntityTemplates.getEntityTemplateByName(bedata.EntityTemplateId);
    var comp = bed.GetComponent<BlessComponent>();
    if (comp == null) { return success; }

    return bcdata.IsCombatBlessActive(comp);
  }

  public static Dictionary<string,string> GetLocSubs(Requirement req)
  {
    Dictionary<string, string> locSubs = new Dictionary<string, string>();

    return locSubs;
  }

  public static string GetLocalizedString(Requirement req)
  {
    return JB.LocWithParams("requirement_buildinglevel", Hash.Create("level", req.Value.ToString("N0")));
  }
}
