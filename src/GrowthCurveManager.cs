/*
 * Loads the account and hero level curves from their templates into LevelDistances, a map from
 * level to XP threshold, and converts between XP and level. The getters for LoadedTargets,
 * LoadedHitRates and LoadedCurves throw when a name is missing, and nothing here fills those maps.
 * init must run before the level methods, which index LevelDistances by curve name directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GrowthCurveManager
{
    public Dictionary<string, TargetValue> LoadedTargets = new Dictionary<string, TargetValue>();
    public Dictionary<string, TargetValue> LoadedHitRates = new Dictionary<string, TargetValue>();
    public Dictionary<string, GrowthCurve> LoadedCurves = new Dictionary<string, GrowthCurve>();
    public Dictionary<string, Dictionary<int, int>> LevelDistances = new Dictionary<string, Dictionary<int, int>>();

    public GrowthCurveManager()
    { }

    public void init()
    {
        LoadLevels();
    }

    public void LoadLevels()
    {
        LoadNamedLevelCurve("e_level_account");
        LoadNamedLevelCurve("e_level_hero");
    }

    /// <summary>
    /// Rebuilds the map for the curve; if CurveData repeats a level, the last XP listed for it
    /// wins.
    /// </summary>
    public void LoadNamedLevelCurve(string name)
    {
        GameObject ete = ServiceLocator.EntityTemplates.getEntityTemplateByName(name);
        LevelCurveComponent component = ete.GetComponent<LevelCurveComponent>();

        LevelDistances[name] = new Dictionary<int, int>();
        for (int i = 0; i < component.CurveData.Length; i++)
        {
            int level = component.CurveData[i].Level;
            int XP = component.CurveData[i].XP;
            LevelDistances[name][level] = XP;
        }
    }

    public int GetXpRequiredForAccountLevel(int level)
    {
        return GetXpRequiredForLevel("e_level_account", level);
    }

    public int GetXpRequiredForHeroLevel(int level)
    {
        return GetXpRequiredForLevel("e_level_hero", level);
    }

    /// <summary>
    /// A missing level gives 0, while an unloaded curve name throws KeyNotFoundException from the
    /// indexer.
    /// </summary>
    public int GetXpRequiredForLevel(string curveName, int level)
    {
        if (!LevelDistances[curveName].ContainsKey(level))
        {
            return 0;
        }
        return LevelDistances[curveName][level];
    }

    public int GetCurrentAccountLevel(int xp)
    {
        return GetCurrentLevel("e_level_account", xp);
    }

    public int GetCurrentHeroLevel(int xp)
    {
        return GetCurrentLevel("e_level_hero", xp);
    }

    /// <summary>
    /// Walks the entries in insertion order, keeps each level whose threshold xp reaches and stops
    /// at the first it misses, so CurveData must be in ascending order. With 1:0, 2:100 and 3:250,
    /// xp 180 gives 2. Xp below the first threshold gives 0.
    /// </summary>
    public int GetCurrentLevel(string curveName, int xp)
    {
        int level = 0;
        foreach( KeyValuePair<int, int> kvp in LevelDistances[curveName])
        {
            if (xp >= kvp.Value)
            {
                level = kvp.Key;
            }
            else { break; }
        }
        return level;
    }

    public GrowthCurve getCurve(string curveName)
    {
        if (!LoadedCurves.ContainsKey(curveName))
        {
            throw new Exception("Couldn't find a curve identified by " + curveName);
        }
        return LoadedCurves[curveName];
    }

    public TargetValue getTarget(string statValue)
    {
        if (!LoadedTargets.ContainsKey(statValue))
        {
            throw new Exception("Couldn't find a stat value target identified by " + statValue);
        }
        return LoadedTargets[statValue];
    }

    public int getHitRateForLevel(int level)
    {
        if(!LoadedHitRates.ContainsKey("HitRating"))
        {
            throw new Exception("Couldn't find a stat value HitRating");
        }
        // Values are keyed by level, so a level with no entry throws KeyNotFoundException.
        return LoadedHitRates["HitRating"].Values[level];
    }

}

public class GrowthCurve
{
    public string Name;
    public Dictionary<int, int> Values;
    public KeyValuePair<int, int> MaxValue;
    public KeyValuePair<int, int> MinValue;
}


public class TargetValue
{
    public string Name;
    public Dictionary<int, int> Values;
}
