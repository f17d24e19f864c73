/*
 * Passes only when the caller supplies a "Progress" value in ExtraData and
 * Requirement.RunComparison accepts it against req.Value under req.CheckType. A null dictionary or
 * a missing key fails.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class HeroAttackRequirement : Requirement
{
    public HeroAttackRequirement()
    {
    }


    static public bool Check(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        if (ExtraData != null && ExtraData.ContainsKey("Progress"))
        {
            return Requirement.RunComparison(req.CheckType, (Convert.ToDouble(ExtraData["Progress"])), req.Value);
        }

        return false;
    }

    static public string GetLocalizedString(Requirement req)
    {
        return JB.Loc("requirement_undefined");
    }
}
