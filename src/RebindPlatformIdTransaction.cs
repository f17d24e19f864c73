/// <summary>
/// Asks the account service to rebind this device to the current platform user id. It shows the
/// loading screen when the transaction is built and restarts the game once the request completes.
/// </summary>
public class RebindPlatformIdTransaction : BaseTransaction
{
	public RebindPlatformIdTransaction()
	{
		Service = "AccountService";
		Method = "RebindDevice";
		Args["deviceId"] = GameConstants.deviceAdvertisingIdentifier;
		Args["platformUserId"] = ServiceLocator.PlatformGamingNetworkManager.PlatformUserID;
		Args["platformId"] = GameConstants.GPGS_PLATFORM;
		FlushImmediately = true;
		Args["platformId"] = GameConstants.GPGS_PLATFORM;
		ServiceLocator.LoadingScreen.BeginShow(delegate
		{
		}, true, true, false, true, false);
	}

	public override void onComplete()
	{
		base.onComplete();
		// Runs after base completion, so base handling finishes before the game reloads.
		ServiceLocator.MainGame.Restart();
	}
}
