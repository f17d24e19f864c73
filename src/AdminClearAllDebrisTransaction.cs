/// <summary>
/// Admin command that removes every piece of debris from the player's map on the server, then
/// restarts the game to reload the map.
/// </summary>
public class AdminClearAllDebrisTransaction : BaseTransaction
{
	public AdminClearAllDebrisTransaction()
		: base()
	{
		Service = "AdminService";
		Method = "ClearAllDebris";
		FlushImmediately = true;
	}

	public override void onComplete()
	{
		ServiceLocator.MainGame.Restart();
	}
}
