/// <summary>
/// Logs the grant and increments the player's counter named by the grant's entity template id.
/// </summary>
public class CounterGrant
{
	public CounterGrant()
	{
	}

	public static void Grant( Grant grant )
	{
		GameLog.info( "Granting " + grant.Value + " " + grant.EntityTemplateId );
		GameState.Player.incrementCounter( grant.EntityTemplateId );
	}
}
