// Stand-in for the Prime31 Play Game Services plug-in: the player is never signed in; sign-in attempts report failure on a later frame.
using System;
using UnityEngine;

public static class PlayGameServices
{
	public static void attemptSilentAuthentication()
	{
		PluginCallbacks.Post(() => GPGManager.RaiseAuthenticationFailed("Silent sign-in failed: no Google account on this device"));
	}

	public static void authenticate()
	{
		PluginCallbacks.Post(() => GPGManager.RaiseAuthenticationFailed("Sign-in failed: no Google account on this device"));
	}

	public static bool isSignedIn()
	{
		return false;
	}

	public static void signOut()
	{
		// Never signed in, so there is no session to end.
		Debug.Log("PlayGameServices: signOut (not signed in)");
	}

	// Scores, achievements and their screens need a signed-in player: without one the service drops them.
	public static void submitScore(string leaderboardId, long score, string scoreTag)
	{
		Debug.Log("PlayGameServices: not signed in, score " + score + " for " + leaderboardId + " dropped");
	}

	public static void incrementAchievement(string achievementId, int numSteps)
	{
		Debug.Log("PlayGameServices: not signed in, achievement " + achievementId + " not incremented");
	}

	public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
	{
		Debug.Log("PlayGameServices: not signed in, achievement " + achievementId + " not unlocked");
	}

	public static void showAchievements()
	{
		Debug.Log("PlayGameServices: not signed in, no achievements screen");
	}

	public static void showLeaderboard(string leaderboardId)
	{
		Debug.Log("PlayGameServices: not signed in, no leaderboard screen for " + leaderboardId);
	}
}

public static class GPGManager
{
	public static event Action<string> authenticationFailedEvent;

	internal static void RaiseAuthenticationFailed(string error)
	{
		if (authenticationFailedEvent != null) authenticationFailedEvent(error);
	}
}

/// <summary>Logs the Play Game Services events while enabled.</summary>
public class GPGSEventListener
{
	public void Init()
	{
		GPGManager.authenticationFailedEvent += OnAuthenticationFailed;
	}

	public void Disable()
	{
		GPGManager.authenticationFailedEvent -= OnAuthenticationFailed;
	}

	void OnAuthenticationFailed(string error)
	{
		Debug.Log("GPGS: authenticationFailedEvent: " + error);
	}
}
