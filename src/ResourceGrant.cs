/*
 * Adds a resource grant to the player. It logs, records currency and artifact-drop stats, and
 * marks the first artifact found. It then applies the amount, trimmed to an optional UpTo cap.
 */
using System;

public class ResourceGrant
{
	public ResourceGrant()
	{
	}

	public static void Grant( Grant grant )
	{
		// A null template id is logged and the grant is dropped before any stats or state change.
		if (grant.EntityTemplateId == null)
		{
			GameLog.error( "Null entity template id in a resourcegrant" );
			return;
		}

		DebugPrintResourceGrantBefore( grant );

		double amount = grant.Value;

		if (grant.LevelScale)
		{

		}

		GameLog.debug("granting a resource in here:" + grant.EntityTemplateId);

		// Stats receive the full uncapped amount, truncated to an int.
		ServiceLocator.Stats.CurrencyGiven( grant.EntityTemplateId, ( int )amount );
		
		//check various artifact sources/amount!
		ServiceLocator.Stats.Count( "Resources.Grant", grant.EntityTemplateId );
		
		// Substrings are tested in the order cache, map, knowledge, so an id containing both cache
		// and map counts only as a cache drop.
		if (grant.EntityTemplateId.Contains("artifact"))
		{
			if (grant.EntityTemplateId.Contains("cache"))
			{
				ServiceLocator.Stats.Count( "Artifacts.Drop.Cache", grant.EntityTemplateId );
			}
			else if (grant.EntityTemplateId.Contains("map"))
			{
				ServiceLocator.Stats.Count( "Artifacts.Drop.Map", grant.EntityTemplateId );
			}
			else if (grant.EntityTemplateId.Contains("knowledge"))
			{
				ServiceLocator.Stats.Count( "Artifacts.Drop.Tome", grant.EntityTemplateId );
			}
			else
			{
				ServiceLocator.Stats.Count( "Artifacts.Drop.Other", grant.EntityTemplateId );
			}
			
			// The flag is written only while it still reads 0.
			if ( GameState.Player.GetFlagValue( "hasFoundArtifacts", 0 ) == 0 )
			{
				GameState.Player.setFlag( "hasFoundArtifacts", 1 );
			}
		}

		// A negative UpTo means no cap. With a cap of 100 and 80 held, a grant of 50 adds 20;
		// holding 100 or more adds nothing; holding 30 adds the full 50.
		if (grant.UpTo >= 0.0)
		{
			double currentAmount = GameState.Player.GetResourceValue( grant.EntityTemplateId );
			if (currentAmount + amount > grant.UpTo)
			{
				if (grant.UpTo > currentAmount)
					{
					// Only send client up to max... the server will do the math to the actual value and send back reset/sync
					double resourceGrant = grant.UpTo - currentAmount;
					GameState.Player.GrantResource( grant.EntityTemplateId, resourceGrant );
					}
			}
			else
			{
				GameState.Player.GrantResource( grant.EntityTemplateId, amount );
			}
		}
		else
		{
			GameState.Player.GrantResource( grant.EntityTemplateId, amount );
		}
	}

	private static void DebugPrintResourceGrantBefore( Grant grant )
	{
		string message = string.Empty;
		message += "ResourceGrant::Grant() : performing flat ResourceGrant";
		message += "  granting resource type: " + grant.EntityTemplateId;
		message += "  original amount in wallet: " + GameState.Player.GetResourceValue( grant.EntityTemplateId );
		message += "  granting amount: " + ( int )grant.Value;

		GameLog.warn( message );
	}

	private static void DebugPrintResourceGrantAfter( Grant grant )
	{
		string message = string.Empty;
		message += "ResourceGrant::Grant() : values after ResourceGrant";
		message += "  granting resource type: " + grant.EntityTemplateId;
		message += "  amount in wallet after grant: " + GameState.Player.GetResourceValue( grant.EntityTemplateId );
		message += "  granting amount: " + ( int )grant.Value;

		GameLog.info( message );
	}
}
