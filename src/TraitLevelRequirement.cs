/*
 * Compares a hero's level in the trait named by CounterName with req.Value. The hero is the one
 * whose id is ExtraData["HeroID"] converted to a string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TraitLevelRequirement : Requirement
{
	public static double Delta( Requirement req, Dictionary<string, object> ExtraData )
	{
		// A trait the hero lacks counts as level 0. ExtraData must contain HeroID, since the
		// dictionary indexer throws on a missing key.
		double currentLevel = 0;
		if (GameState.Player.Heroes[ExtraData["HeroID"].ToString()].Stats.Traits.ContainsKey(req.CounterName)){
			currentLevel = Convert.ToDouble(GameState.Player.Heroes[ExtraData["HeroID"].ToString()].Stats.Traits[req.CounterName]);
		}
		double requiredLevel = req.Value;

		// Levels still needed: required 5 with trait level 3 gives 2.
		return requiredLevel - currentLevel;
	}

	public static bool Check( Requirement req, Dictionary<string, object> ExtraData )
	{
		bool result = false;

		double currentLevel = 0;
		
		if (GameState.Player.Heroes[ExtraData["HeroID"].ToString()].Stats.Traits.ContainsKey(req.CounterName)){
			currentLevel = Convert.ToDouble(GameState.Player.Heroes[ExtraData["HeroID"].ToString()].Stats.Traits[req.CounterName]);
		}

		switch (req.CheckType)
		{
			case ">":
				result = (currentLevel > req.Value);
				break;
			case "<":
				result = (currentLevel < req.Value);
				break;
			case Requirement.CHECK_TYPE_EQ:
				result = (currentLevel == req.Value);
				break;
			case Requirement.CHECK_TYPE_GTE:
				result = (currentLevel >= req.Value);
				break;
			case Requirement.CHECK_TYPE_LTE:
				result = (currentLevel <= req.Value);
				break;
		}

		return result;
	}

	public static string GetLocalizedString( Requirement req )
	{
		// N0 formats the level with group separators and no decimals, such as 1,500 under an
		// English culture.
		return JB.LocWithParams("requirement_traitlevel", Hash.Create( "level", req.Value.ToString("N0") ));
	}
}
