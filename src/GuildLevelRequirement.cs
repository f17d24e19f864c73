/*
 * Tests the level of the player's guild against req.Value. When the player has no guild, Delta
 * reports 0 remaining while Check fails. A guildless player therefore looks finished by distance
 * but never satisfies the requirement.
 */
using System;
using UnityEngine;

[Serializable]
public class GuildLevelRequirement : Requirement
{
    public GuildLevelRequirement()
    {
    }

    static public double Delta(Requirement req)
    {
        if (GameState.Player.Guild == null)
        {
            return 0;
        }

        double guildLevel = GameState.Player.Guild.Level;
        // A positive result is the number of levels still needed. For example, Value 5 with guild
        // level 3 gives 2.
        double remainingValue = req.Value - guildLevel;
        return remainingValue;
    }

    static public bool Check(Requirement req)
    {
        if(GameState.Player.Guild == null)
        {
            return false;
        }

        bool success = false;
        double guildLevel = GameState.Player.Guild.Level;

        // A check type that is not one of the five handled cases leaves success false.
        switch (req.CheckType)
        {
            case Requirement.CHECK_TYPE_GTE:
                success = guildLevel >= req.Value;
                break;
            case Requirement.CHECK_TYPE_LTE:
                success = guildLevel <= req.Value;
                break;
            case Requirement.CHECK_TYPE_EQ:
                success = guildLevel == req.Value;
                break;
            case ">":
                success = guildLevel > req.Value;
                break;
            case "<":
                success = guildLevel < req.Value;
                break;
        }

        return success;
    }
    static public string GetLocalizedString(Requirement req)
    {
        return JB.Loc("requirement_undefined");
    }
}
