/*
 * Checks a hero taken from ExtraData against two conditions: Requirement.RunHeroCheck with
 * req.StringValue, and a level comparison against req.Value. Check needs both to pass, and the &&
 * skips the level test when the first fails. GetData prefers an EntityPersistentData passed under
 * "HeroData" and otherwise looks up ExtraData["HeroID"] in the player's heroes.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class HeroRequirement : Requirement
{
    public HeroRequirement()
    {
    }

    static public bool Check(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        return CheckStringValue(req, ExtraData) && CheckValue(req, ExtraData);
    }

    static public EntityPersistentData GetData(Dictionary<string, System.Object> ExtraData)
    {
        if(ExtraData.ContainsKey("HeroData"))
        {
            // If the value under "HeroData" is not an EntityPersistentData, the as cast yields
            // null; it does not fall back to "HeroID".
            return ExtraData["HeroData"] as EntityPersistentData;
        }
        return GameState.Player.Heroes[ExtraData["HeroID"].ToString()];
    }

    static public bool CheckStringValue(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        return Requirement.RunHeroCheck(GetData(ExtraData), req.StringValue);
    }

    static public bool CheckValue(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        bool success = true;
        // A null or empty CheckType skips the level test, so success stays true. A non-empty but
        // unrecognized CheckType also leaves success true.
        if (!string.IsNullOrEmpty(req.CheckType))
        {
            double heroLevel = Convert.ToDouble(GetData(ExtraData).Stats.Level);
            switch (req.CheckType)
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
        }

        return success;
    }

    static public string GetLocalizedString(Requirement req)
    {
        // The level suffix appears only when req.Value is above 0. The name is the parsed hero's
        // CustomName, or JB.Loc(req.StringValue, "Quests") when ParseHero returns null.
        string levelText = req.Value > 0 ? " " + JB.LocWithParams("level_label", Hash.Create("level", req.Value.ToString())) : string.Empty;

        EntityPersistentData heroData = GameState.Player.ParseHero(req.StringValue);
        string heroName = heroData != null ? heroData.Stats.CustomName : JB.Loc(req.StringValue, "Quests");
        return heroName + "\n" + levelText;
    }
}
