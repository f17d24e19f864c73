/*
 * Compares ExtraData["Progress"] with a goal under req.CheckType through
 * Requirement.RunComparison, and fails when the key is missing. ExtraData must not be null.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class RecruitHeroRequirement : Requirement
{
    public RecruitHeroRequirement()
    {
    }

    static public bool Check(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        if (ExtraData.ContainsKey("Progress") == false)
        {
            return false;
        }

        double playerProg = Convert.ToDouble(ExtraData["Progress"]);
        // A req.Value of 0 or below is replaced by 1, so an unset Value compares progress against
        // 1.
        double defaultGoalValue = req.Value > 0 ? req.Value : 1;
        return Requirement.RunComparison(req.CheckType, playerProg, defaultGoalValue);
    }

    static public string GetLocalizedString(Requirement req)
    {
        return JB.Loc("requirement_undefined");
    }
}
