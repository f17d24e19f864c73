/*
 * Compares a hero's level with req.Value. The hero is chosen by ExtraData["HeroID"], and the level
 * is derived from the hero's XP through the growth curve manager. Delta, Check and
 * GetLocalizedString index ExtraData["HeroID"] without checking, so they need a non-null
 * dictionary that holds that key. Only GetLocSubs tolerates its absence.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class HeroLevelRequirement : Requirement
{
	public HeroLevelRequirement()
    {
    }

    static public double Delta(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        EntityPersistentData heroData = ServiceLocator.HeroManager.GetHeroData(ExtraData["HeroID"].ToString());

        // The level is computed from the XP total via GetCurrentHeroLevel, so Delta and Check both
        // follow the growth curve rather than a stored level.
        double heroLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel((int)heroData.Stats.XP);
        double remainingValue = req.Value - heroLevel;

        return remainingValue;
    }

    static public bool Check(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        bool success = false;
        EntityPersistentData heroData = ServiceLocator.HeroManager.GetHeroData(ExtraData["HeroID"].ToString());
        double heroLevel = ServiceLocator.GrowthCurveManager.GetCurrentHeroLevel((int)heroData.Stats.XP); 

        switch( req.CheckType )
        {
            case Requirement.CHECK_TYPE_GTE:
                success = heroLevel >= req.Value;
                break;
            case Requirement.CHECK_TYPE_LTE:
                success = heroLevel <= req.Value;
                break;
            case Requirement.CHECK_TYPE_EQ:
                success = heroLevel == req.Value;
                break;
            case ">":
                success = heroLevel > req.Value;
                break;
            case "<":
                success = heroLevel < req.Value;
                break;
        }

        return success;
    }

    static public Dictionary<string, string> GetLocSubs(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        Dictionary<string, string> subs = new Dictionary<string, string>();
        // "level" is always set from req.Value. "characterName" is added only when ExtraData holds
        // "HeroID", and it is read from GameState.Player.Heroes rather than from HeroManager.
        subs["level"] = req.Value.ToString();

        if (ExtraData != null && ExtraData.ContainsKey("HeroID"))
        {
            subs["characterName"] = GameState.Player.Heroes[ExtraData["HeroID"].ToString()].GetNameLabel();
        }
        return subs;
    }
    static public string GetLocalizedString(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        EntityPersistentData heroData = ServiceLocator.HeroManager.GetHeroData(ExtraData["HeroID"].ToString());
        StatisticsComponent stats = ServiceLocator.EntityTemplates.getEntityTemplateByName(heroData.EntityTemplateId).GetComponent<StatisticsComponent>();

        // The "N0" format rounds req.Value and adds group separators, for example 1500 shows as
        // 1,500 under an en-US culture. "building" is the HouseName from the StatisticsComponent
        // of the hero's template.
        return JB.LocWithParams("requirement_herolevel", Hash.Create("level",  req.Value.ToString("N0"), "building", stats.HouseName));
    }
}
