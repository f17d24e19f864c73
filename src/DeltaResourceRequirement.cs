/*
 * Measures progress toward a resource amount that the caller supplies in ExtraData under
 * "Progress", instead of reading player state itself. Delta reports how much is still missing, and
 * Check compares the same progress with req.Value using req.CheckType. Both methods treat a null
 * dictionary or a missing "Progress" key as zero progress.
 */
using System.Collections.Generic;
using System;

/**
 * Similar to the ResourceRequirement, however this is designed to return delta (much value - have) instead of just a boolean
 */
[Serializable]
public class DeltaResourceRequirement : Requirement
{
	public DeltaResourceRequirement()
    {

    }

    /// <summary>
    /// Returns req.Value minus progress, so a positive result means the target is not yet reached.
    /// For example, Value 500 with Progress 320 gives 180, and a negative result means progress has
    /// passed the target.
    /// </summary>
    static public double Delta(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        double playerResources = 0.0;
        if (ExtraData != null && ExtraData.ContainsKey("Progress"))
        {
            playerResources += Convert.ToDouble(ExtraData["Progress"]);
        }
        double remainingValue = req.Value - playerResources;
        return remainingValue;
    }

    static public bool Check(Requirement req, Dictionary<string, System.Object> ExtraData)
    {
        bool success = false;
        double remainingValue = 0.0;

        if (ExtraData != null && ExtraData.ContainsKey("Progress"))
        {
            remainingValue += Convert.ToDouble(ExtraData["Progress"]);
        }

        // Despite its name, remainingValue holds the raw progress here. A CheckType that matches
        // no case leaves success false.
        switch (req.CheckType)
        {
            case Requirement.CHECK_TYPE_GTE:
                success = remainingValue >= req.Value;
                break;
            case Requirement.CHECK_TYPE_LTE:
                success = remainingValue <= req.Value;
                break;
            case Requirement.CHECK_TYPE_EQ:
                success = remainingValue == req.Value;
                break;
            case ">":
                success = remainingValue > req.Value;
                break;
            case "<":
                success = remainingValue < req.Value;
                break;
        }

        return success;
    }
    static public string GetLocalizedString(Requirement req)
    {
        // req.Value goes through Convert.ToInt32, which rounds to the nearest int, before
        // FormatResourceAmount is applied on req.CounterName.
        return JB.LocWithParams("requirement_resources", Hash.Create("resource", req.CounterName.FormatResourceAmount(Convert.ToInt32(req.Value))));
    }
}
