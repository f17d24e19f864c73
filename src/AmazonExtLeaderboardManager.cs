/*
 * Reports enabled only on Kindle builds with the external leaderboard setting on and the AGS
 * service ready; Init and Report do no work.
 */
using UnityEngine;

public class AmazonExtLeaderboardManager : IExtLeaderboardManager
{
	public AmazonExtLeaderboardManager()
	{
	}
	
	public void Init()
	{
	}
	
	public bool IsEnabled()
	{
		if(GameConstants.IS_KINDLE && GameConstants.USE_EXT_LEADERBOARD && AGSClient.IsServiceReady())
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public void Report()
	{
		if(IsEnabled() && GameState.Player != null)
		{
		}
	}
}
