/*
 * Compares GameConstants.LOGICAL_VERSION with the version in req.StringValue after turning each
 * dotted major.minor.patch string into one integer. Delta returns goal minus current on that
 * integer scale. Check applies req.CheckType to current versus goal and fails on unknown types.
 */
using System;
using UnityEngine;

[Serializable]
public class LogicalVersionRequirement : Requirement
{
    public LogicalVersionRequirement()
    {
    }

    static public double Delta(Requirement req)
    {
        int currentNumbericVersion = convertVersionStringToIntVersion(GameConstants.LOGICAL_VERSION);
        int goalNumbericVersion = convertVersionStringToIntVersion(req.StringValue);

        double remainingValue = goalNumbericVersion - currentNumbericVersion;
        return remainingValue;
    }

    static public bool Check(Requirement req)
    {
        bool success = false;

        int currentNumbericVersion = convertVersionStringToIntVersion(GameConstants.LOGICAL_VERSION);
        int goalNumbericVersion = convertVersionStringToIntVersion(req.StringValue);

        switch (req.CheckType)
        {
            case Requirement.CHECK_TYPE_GTE:
                success = currentNumbericVersion >= goalNumbericVersion;
                break;
            case Requirement.CHECK_TYPE_LTE:
                success = currentNumbericVersion <= goalNumbericVersion;
                break;
            case Requirement.CHECK_TYPE_EQ:
                success = currentNumbericVersion == goalNumbericVersion;
                break;
            case ">":
                success = currentNumbericVersion > goalNumbericVersion;
                break;
            case "<":
                success = currentNumbericVersion < goalNumbericVersion;
                break;
        }

        return success;
    }



    protected static int convertVersionStringToIntVersion(string version)
    {
        int result = 0;

        // To support XX.XX.XX format
        string[] versionArr = version.Split('.');

        // Each part goes through Convert.ToInt16, so a non-numeric part or one outside the Int16
        // range throws. A string with fewer than three parts throws IndexOutOfRangeException, and
        // any parts after the third are ignored.
        int majorVersion = Convert.ToInt16(versionArr[0]);
        int minorVersion = Convert.ToInt16(versionArr[1]);
        int patchVersion = Convert.ToInt16(versionArr[2]);

        // Major is weighted 10000 and minor 100, so "1.2.3" becomes 10203. Ordering holds only
        // while minor and patch stay below 100, because "1.1.100" and "1.2.0" both give 10200.
        result = (majorVersion * 10000) + (minorVersion * 100) + (patchVersion);
        return result;
    }

}
