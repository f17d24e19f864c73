/*
 * Tests the number of members on the player's guild roster against req.Value. Without a guild,
 * Delta returns 0 and Check returns false, so the two disagree for a guildless player.
 */
using System;
using UnityEngine;

[Serializable]
public class GuildMembershipRequirement : Requirement
{
    public GuildMembershipRequirement()
    {
    }

    static public double Delta(Requirement req)
    {
        if (GameState.Player.Guild == null)
        {
            return 0;
        }

        double membership = GameState.Player.Guild.Roster.Count;
        // The roster count is the measure. Value 20 with 12 members gives 8 still needed, and a
        // roster larger than the target gives a negative result.
        double remainingValue = req.Value - membership;
        return remainingValue;
    }

    static public bool Check(Requirement req)
    {
        if(GameState.Player.Guild == null)
        {
            return false;
        }

        bool success = false;
        double membership = GameState.Player.Guild.Roster.Count;

        // Unrecognized check types match no case and leave success false.
        switch (req.CheckType)
        {
            case Requirement.CHECK_TYPE_GTE:
                success = membership >= req.Value;
                break;
            case Requirement.CHECK_TYPE_LTE:
                success = membership <= req.Value;
                break;
            case Requirement.CHECK_TYPE_EQ:
                success = membership == req.Value;
                break;
            case ">":
                success = membership > req.Value;
                break;
            case "<":
                success = membership < req.Value;
                break;
        }

        return success;
    }
    static public string GetLocalizedString(Requirement req)
    {
        return JB.Loc("requirement_undefined");
    }
}
