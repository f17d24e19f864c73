/*
 * Tests the guild's stored amount of the resource named by req.CounterName against req.Value.
 * Having no guild makes Delta return 0 and Check return false. Callers therefore cannot treat a
 * zero delta alone as proof that the requirement is met.
 */
using System;
using UnityEngine;

[Serializable]
public class GuildResourceRequirement : Requirement
{
    public GuildResourceRequirement()
    {
    }

    static public double Delta(Requirement req)
    {
        if (GameState.Player.Guild == null)
        {
            return 0;
        }

        double resourceAmount = GameState.Player.Guild.GetResourceValue(req.CounterName);
        // For example, Value 1000 with 750 held by the guild gives 250 remaining.
        double remainingValue = req.Value - resourceAmount;
        return remainingValue;
    }

    static public bool Check(Requirement req)
    {
        if(GameState.Player.Guild == null)
        {
            return false;
        }

        bool success = false;
        double resourceAmount = GameState.Player.Guild.GetResourceValue(req.CounterName);

        // Any CheckType outside the five handled cases leaves success false.
        switch (req.CheckType)
        {
            case Requirement.CHECK_TYPE_GTE:
                success = resourceAmount >= req.Value;
                break;
            case Requirement.CHECK_TYPE_LTE:
                success = resourceAmount <= req.Value;
                break;
            case Requirement.CHECK_TYPE_EQ:
                success = resourceAmount == req.Value;
                break;
            case ">":
                success = resourceAmount > req.Value;
                break;
            case "<":
                success = resourceAmount < req.Value;
                break;
        }

        return success;
    }
    static public string GetLocalizedString(Requirement req)
    {
        return JB.Loc("requirement_undefined");
    }
}
