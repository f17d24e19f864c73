/*
 * Passes only when the running platform matches req.StringValue, which must be exactly "IPhone" or
 * "Android". Any other value, including null, fails.
 */
using System;
using UnityEngine;

[Serializable]
public class DeviceRequirement : Requirement
{
	public DeviceRequirement()
    {

    }

    static public bool Check(Requirement req)
    {
        if (req.StringValue == "IPhone")
        {
            // Only the "IPhone" case also passes when GameConstants.isEditor is set, so editor
            // sessions satisfy it while the "Android" case does not.
            if (Application.platform == RuntimePlatform.IPhonePlayer || GameConstants.isEditor)
            {
                return true;
            }
        }
        else if (req.StringValue == "Android")
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return true;
            }
        }

        return false;
    }
    static public string GetLocalizedString(Requirement req)
    {
        return JB.Loc("requirement_undefined");
    }
}
