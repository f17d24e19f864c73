
/// <summary>
/// Applies a resource grant to the player's guild, optionally capped by UpTo.
/// </summary>
public class GuildResourceGrant
{
	public GuildResourceGrant()
	{
	}

	public static void Grant( Grant grant )
	{
		// A null template id is logged and skipped so nothing is granted.
		if (grant.EntityTemplateId == null)
		{
			GameLog.error( "Null entity template id in a resourcegrant" );
			return;
		}

		double amount = grant.Value;
		// A negative UpTo means no cap.
		if (grant.UpTo >= 0)
		{
			double currentAmount = GameState.Player.Guild.GetResourceValue( grant.EntityTemplateId );
			if (currentAmount + amount > grant.UpTo)
			{
				// At or above the cap nothing is granted. With 8 held, UpTo 10 and amount 5, only
				// 2 is granted.
				if (grant.UpTo > currentAmount)
					{
					// Only send client up to max... the server will do the math to the actual value and send back reset/sync
					double resourceGrant = grant.UpTo - currentAmount;
					GameState.Player.Guild.GrantResource( grant.EntityTemplateId, resourceGrant );
					}
			}
			else
			{
				GameState.Player.Guild.GrantResource( grant.EntityTemplateId, amount );
			}
		}
		else
		{
			GameState.Player.Guild.GrantResource( grant.EntityTemplateId, amount );
		}
	}

	private static void DebugPrintResourceGrantBefore( Grant grant )
	{
	}

	private static void DebugPrintResourceGrantAfter( Grant grant )
	{
	}
}
