/*
 * Compares ExtraData["Progress"] with a fixed goal of 0 using req.CheckType, so req.Value plays no
 * part; for example, ">" passes for any positive progress. A missing "Progress" key returns false,
 * but ExtraData itself must not be null.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class PlaceBuildingRequirement : Requirement
{
	public PlaceBuildingRequirement()
    {
    }


    static public bool Check(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        if (ExtraData.ContainsKey("Progress") == false)
        {
            return false;
        }

        bool success = false;
        double playerCounter = Convert.ToDouble(ExtraData["Progress"]);
        double goalValue = 0;

        // Unrecognized check types match no case and leave success false.
        switch (req.CheckType)
        {
            case ">":
                success = playerCounter > goalValue;
                break;
            case "<":
                success = playerCounter < goalValue;
                break;
            case Requirement.CHECK_TYPE_EQ:
                success = playerCounter == goalValue;
                break;
            case Requirement.CHECK_TYPE_GTE:
                success = playerCounter >= goalValue;
                break;
            case Requirement.CHECK_TYPE_LTE:
                success = playerCounter <= goalValue;
                break;
        }

        return success;
    }
    static public string GetLocalizedString(Requirement req)
    {
        return JB.Loc("requirement_undefined");
    }
}
