/// <summary>
/// Reports the platform user id to the account service and handles one of three replies: the id
/// maps to another account, the id is newly bound, or neither key is present. The mapped and new
/// cases turn off achievement tracking and queue the GameCenterPopup. The last case marks a
/// platform account and reports the trophy score.
/// </summary>
public class ProcessPlatformIdTransaction : BaseTransaction
{
	public ProcessPlatformIdTransaction(string platformUserId)
	{
		Service = "AccountService";
		Method = "ProcessPlatformId";
		Args["platformUserId"] = platformUserId;
		FlushImmediately = true;
		Args["platformId"] = GameConstants.GPGS_PLATFORM;
	}

	public override void onComplete()
	{
		// Closed before branching, so the waiting screen goes away whichever reply arrives.
		if (WaitingScreen._instance != null)
		{
			WaitingScreen._instance.Close();
		}
		if (ResultsRaw.ContainsKey("mappedId"))
		{
			// A reply with mappedId must also carry mappedHash, mappedSn and mappedLevel, and
			// mappedLevel must parse as an int.
			string mappedId = ResultsRaw["mappedId"].ToString();
			string mappedHash = ResultsRaw["mappedHash"].ToString();
			string mappedSn = ResultsRaw["mappedSn"].ToString();
			int mappedLevel = int.Parse(ResultsRaw["mappedLevel"].ToString());
			// Tracking stays off while the popup asks the player about the mapped account.
			ServiceLocator.PlatformGamingNetworkManager.CanTrackCheevos = false;
			PlatformAlertPopup platformAlertPopup = ServiceLocator.UIManager.QueuePopup<PlatformAlertPopup>("GameCenterPopup", true, true);
			platformAlertPopup.Setup(false, mappedId, mappedHash, mappedSn, mappedLevel);
		}
		else if (ResultsRaw.ContainsKey("newPlatformId"))
		{
			ServiceLocator.PlatformGamingNetworkManager.CanTrackCheevos = false;
			ServiceLocator.PlatformGamingNetworkManager.HasPlatformAccount = true;
			PlatformAlertPopup platformAlertPopup2 = ServiceLocator.UIManager.QueuePopup<PlatformAlertPopup>("GameCenterPopup", true, true);
			// Passes true with empty strings because there is no other account to describe.
			platformAlertPopup2.Setup(true, string.Empty, string.Empty, string.Empty);
		}
		else
		{
			ServiceLocator.PlatformGamingNetworkManager.HasPlatformAccount = true;
			// The pvp trophy resource value is truncated to long for the score report.
			ServiceLocator.PlatformGamingNetworkManager.ReportScore((long)GameState.Player.GetResourceValue("e_resource_pvp_trophy"));
		}
		base.onComplete();
	}
}
