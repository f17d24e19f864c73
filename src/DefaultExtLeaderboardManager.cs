/*
 * Disabled leaderboard fallback: IsEnabled always returns false, and Init and Report do nothing.
 */
using UnityEngine;

public class DefaultExtLeaderboardManager : IExtLeaderboardManager
{	
	public DefaultExtLeaderboardManager()
	{
	}
	
	public void Init()
	{
	}

	public bool IsEnabled()
	{
		return false;
	}
	
	public void Report()
	{
	}
}
