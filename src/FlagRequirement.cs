/*
 * Compares the player's stored flag value named by req.CounterName with req.Value. Delta returns
 * req.Value minus the flag value, so Value 3 with a flag of 1 gives 2. Check applies req.CheckType
 * and fails on any check type it does not recognize.
 */
using System;
using UnityEngine;

[Serializable]
public class FlagRequirement : Requirement
{
	
	public FlagRequirement()
    {
    }
    
    static public double Delta(Requirement req)
    {
        double playerCounter = GameState.Player.GetFlagValue(req.CounterName);
        double remainingValue = req.Value - playerCounter;
        return remainingValue;
    }

    static public bool Check(Requirement req)
    {
        bool success = false;
        // The flag is read again on every call, and nothing is kept between Delta and Check.
        double playerCounter = GameState.Player.GetFlagValue(req.CounterName);

		switch( req.CheckType )
		{
		case Requirement.CHECK_TYPE_GTE:
			success = playerCounter >= req.Value;
			break;
		case Requirement.CHECK_TYPE_LTE:
			success = playerCounter <= req.Value;
			break;
		case Requirement.CHECK_TYPE_EQ:
			success = playerCounter == req.Value;
			break;
		case ">":
			success = playerCounter > req.Value;
			break;
		case "<":
			success = playerCounter < req.Value;
			break;
		}

        return success;
    }
	static public string GetLocalizedString( Requirement req )
	{
		return JB.Loc("requirement_undefined");
	}
}
