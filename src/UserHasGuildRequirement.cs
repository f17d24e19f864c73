/*
 * Passes only when the player has a guild; Delta reports 1 while the guild is null and 0 once one
 * exists.
 */
using System;
using UnityEngine;

[Serializable]
public class UserHasGuildRequirement : Requirement
{

	public static double Delta( Requirement req )
	{
		if (GameState.Player.Guild == null)
		{
			return 1d;
		}

		return 0d;
	}

	public static bool Check( Requirement req )
	{
		if (GameState.Player.Guild == null)
		{
			return false;
		}

		return true;
	}

	public static string GetLocalizedString( Requirement req )
	{
		return JB.Loc( "requirement_undefined" );
	}
}
