/*
 * Check always returns false and Delta always returns 0. Only GetLocalizedString uses the
 * requirement, passing req.Value as "level" with the "hero_recruit_info" key.
 */
using System;

[Serializable]
public class PortalLevelRequirement : Requirement
{
    public PortalLevelRequirement()
    {
    }

    static public double Delta(Requirement req)
    {
        return 0.0;
    }

    static public bool Check(Requirement req)
    {
        bool success = false;

        return success;
    }

    static public string GetLocalizedString(Requirement req)
    {
        return JB.LocWithParams("hero_recruit_info", Hash.Create("level", req.Value.ToString()));

    }
}
