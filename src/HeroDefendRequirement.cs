/*
 * Converts ExtraData["Progress"] to double and passes it, with req.Value and req.CheckType, to
 * Requirement.RunComparison. A null dictionary or an absent key returns false without a
 * comparison.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class HeroDefendRequirement : Requirement
{
	public HeroDefendRequirement()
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
