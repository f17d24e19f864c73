/*
 * Loads guild levels from the "e_guild_level_curve" template into two maps keyed by level: the
 * aether needed for the level and the grants for reaching it. init must run first, and both
 * getters use the indexer, so an unknown level throws KeyNotFoundException.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuildLevelCurveManager
{
    public Dictionary<int, int> LevelDistances = new Dictionary<int, int>();
    public Dictionary<int, List<Grant>> LevelRewards = new Dictionary<int, List<Grant>>();

    public GuildLevelCurveManager()
    {
    }

    public void init()
    {
        GameObject ete = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_guild_level_curve");
        GuildLevelCurveComponent component = ete.GetComponent<GuildLevelCurveComponent>();

        for (int i = 0; i < component.CurveData.Length; i++)
        {
            int level = component.CurveData[i].Level;
            int AetherDistance = component.CurveData[i].AetherDistance;
            List<Grant> LevelUpGrants = component.CurveData[i].LevelRewards;

            LevelDistances[level] = AetherDistance;
            LevelRewards[level] = LevelUpGrants;
        }
    }

    public int GetAetherRequiredForLevel(int level)
    {
        return LevelDistances[level];
    }

    public List<Grant> GetRewardsForLevel(int level)
    {
        return LevelRewards[level];
    }

    /// <summary>
    /// Scans keys from level up to Count - 1 for the first level whose grants include relic active
    /// capacity, which may be the given level itself. It returns -1 if none is found. With levels
    /// 0–9 and the grant at 6, a call with 4 gives 6 and a call with 7 gives -1.
    /// </summary>
    public int GetNextRelicUnlock(int level)
    {
        for (int i = level; i < LevelRewards.Count; i++)
        {
            if (LevelRewards[i] != null)
            {
                List<Grant> Grants = LevelRewards[i];
                for (int j = 0; j < Grants.Count; j++)
                {
                    Grant GrantEntry = Grants[j];
                    if (GrantEntry.EntityTemplateId == "e_resource_relic_active_capacity")
                    { return i; }
                }
            }
        }
        return -1;
    }
}
