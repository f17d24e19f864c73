/*
 * Passes when the player's id equals any entry in UIDList; an empty list always fails.
 */
using System;
using UnityEngine;

[Serializable]
public class UserIdRequirement : Requirement
{
    public UserIdRequirement()
    {
    }

    public static bool Check( Requirement req )
    {
    	for( int i = 0; i < req.UIDList.Length; i++ )
    	{
    		if ( req.UIDList[ i ] == GameState.Player.PlayerId )
    		{
    			return true;
    		}
    	}

		return false;
    }

	public static string GetLocalizedString( Requirement req )
	{
		return JB.Loc( "requirement_undefined" );
	}
}
