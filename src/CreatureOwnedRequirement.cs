/*
 * Counts the stored units, across every map fixture's PvpCrafting data, whose template ID equals
 * CounterName, and compares that count with a threshold. The threshold is the player counter named
 * by StringValue when that is non-empty, otherwise Value. Delta and Check count the same way, and
 * Delta returns threshold minus count.
 */
using UnityEngine;

public class CreatureOwnedRequirement : Requirement
{
  public CreatureOwnedRequirement()
  {

  }

  public static double Delta(Requirement req)
  {
    double currentCount = 0.0d;
    double neededCount = 0.0d;
    if (req.StringValue != null && req.StringValue != string.Empty)
    {
      neededCount = GameState.Player.GetCounterValue(req.StringValue);
    }
    else 
    {
      neededCount = req.Value; 
    }

    // Fixtures without PvpCrafting data add nothing, so an empty map gives a count of 0 and Delta
    // returns the whole threshold. A threshold of 3 with two matching stored units gives Delta 1.
    foreach (string fixID in GameState.Map.Fixtures.Keys) 
    { 
      var data = GameState.Map.Fixtures[fixID];
      // Don't check if we don't have data
      if (data.PvpCrafting != null)
      {
        foreach (var entry in data.PvpCrafting.StoredUnits)
        {
          if (entry.Value.EntityTemplateId == req.CounterName)
          {
            currentCount += 1;
          }
        }
      }
    }

    return neededCount - currentCount;
  }

  public static bool Check(Requirement req)
  {
    bool success = false;
    double currentCount = 0.0d;

    double neededCount = 0.0d;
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
      var data = GameState.Map.Fixtures[fixID];
      // Don't check if we don't have data
      if (data.PvpCrafting != null)
      {
        foreach (var entry in data.PvpCrafting.StoredUnits)
        {
          if (entry.Value.EntityTemplateId == req.CounterName)
          {
            currentCount += 1;
          }
        }
      }
    }

    // An unlisted CheckType leaves success false.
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

  public static string GetLocalizedString(Requirement req)
  {
    return JB.Loc("requirement_undefined");
  }
}
