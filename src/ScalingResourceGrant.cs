/// <summary>
/// Logs the grant, then adds its full Value to the player's named resource.
/// </summary>
public class ScalingResourceGrant
{
	public ScalingResourceGrant()
	{
	}

	public static void Grant( Grant grant )
	{
		GameLog.info( "Granting " + grant.Value + " " + grant.EntityTemplateId );
		GameState.Player.GrantResource( grant.EntityTemplateId, grant.Value );
	}
}
