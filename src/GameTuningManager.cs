/*
 * Copies tuning tables from the "e_master_tuning" template's MasterTuningComponent into public
 * fields and answers lookups on them. init must run before any getter, since the tables stay unset
 * until then. Injury times and storage capacities are found by linear search and give 0 when
 * nothing matches. Opponent costs are read by level and give -1 when the level is out of range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class GameTuningManager
{
    protected Dictionary<string, object> rawData;

    // making a few of these members public to expedite speed/logistical decisions
    public double BaseSocialPoints;
    public double ActiveSocialPoints;
    public double SocialPointsHarvestCycle;
    public double GuildCost;
    public InjuryTimeElement[] InjuryTimes;
    public StorageCapacityMapping[] StorageCapacities;
    public List<int> FindOpponentCosts;
    public List<int> FindOpponentFoodCosts;

    public GameTuningManager()
    {

    }
    public double GlobalBaseXP { get; set; }
    public double GlobalXPMod { get; set; }
    public double MinXpGrant { get; set; }
    public double MaxXpGrant { get; set; }

    public void init()
    {
        GameObject ete = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_master_tuning");
        string rawTuning = ete.GetComponent<MasterTuningComponent>().RawTuning;
        InjuryTimes = ete.GetComponent<MasterTuningComponent>().InjuryTimes;
        StorageCapacities = ete.GetComponent<MasterTuningComponent>().StorageCapacities;
        FindOpponentFoodCosts = ete.GetComponent<MasterTuningComponent>().OpponentFoodCosts;
        FindOpponentCosts = ete.GetComponent<MasterTuningComponent>().FindOpponentCosts;
    }
    /// <summary>
    /// The first entry with the given severity wins; an unknown severity gives 0.
    /// </summary>
    public int GetInjuryTimeBySeverity(string severity)
    {
        foreach (var curve in InjuryTimes)
        {
            if (curve.Severity == severity) { return curve.TotalTime; }
        }
        return 0;
    }

    public int GetStorageCapacity(string entityTemplateId) 
    {
        foreach (var curve in StorageCapacities)
        {
            if (curve.EntityTemplateId == entityTemplateId) { return curve.Capacity; }
        }
        return 0;
    }

    /// <summary>
    /// Guild levels are 1-based: with three costs, level 3 reads index 2 and level 4 gives -1.
    /// </summary>
    public int GetFindOpponentCost(int guildLevel)
    {
        if (FindOpponentCosts == null || FindOpponentCosts.Count < guildLevel)
        { return -1; }
        return FindOpponentCosts[guildLevel - 1];
    }

    /// <summary>
    /// Garrison levels are 0-based here: a level equal to Count or above gives -1.
    /// </summary>
    public int GetFindOpponentFoodCost(int garrisonLevel)
    {
        if (FindOpponentFoodCosts == null || FindOpponentFoodCosts.Count <= garrisonLevel)
        { return -1; }
        return FindOpponentFoodCosts[garrisonLevel];
    }
}
