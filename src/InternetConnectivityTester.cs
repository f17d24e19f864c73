using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Checks whether the device can reach the network, at start-up and whenever the game comes back
/// to the foreground: the device's reachability first, then a request for
/// GameConstants.CONNECTIVITY_TEST_URL.
/// </summary>
public static class InternetConnectivityTester
{
	// Seconds the test request may take before it counts as failed.
	private const float TIMEOUT_SECONDS = 10f;

	/// <summary>
	/// Starts a test whose only outcome is the log line.
	/// </summary>
	public static void Test()
	{
		Test(null);
	}

	/// <summary>
	/// Starts a test and hands its result to onResult. Without a network the result is false at
	/// once; otherwise the test request decides.
	/// </summary>
	public static void Test(Action<bool> onResult)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Finish(false, "the device has no network", onResult);
			return;
		}

		if (ServiceLocator.CoroutineEngine == null || string.IsNullOrEmpty(GameConstants.CONNECTIVITY_TEST_URL))
		{
			Finish(true, null, onResult);
			return;
		}

		ServiceLocator.CoroutineEngine.StartCoroutine(Ping(onResult));
	}

	private static IEnumerator Ping(Action<bool> onResult)
	{
		string url = GameConstants.CONNECTIVITY_TEST_URL;
		url += (url.Contains("?") ? "&" : "?") + "zzcb=" + DateTime.Now.Ticks;
		WWW ping = new WWW(url);
		float startTime = Time.realtimeSinceStartup;

		while (!ping.isDone && Time.realtimeSinceStartup - startTime < TIMEOUT_SECONDS)
		{
			yield return null;
		}

		if (!ping.isDone)
		{
			ping.Dispose();
			Finish(false, "the test request timed out", onResult);
		}
		else if (ping.error != null)
		{
			string error = ping.error;
			ping.Dispose();
			Finish(false, error, onResult);
		}
		else
		{
			ping.Dispose();
			Finish(true, null, onResult);
		}
	}

	private static void Finish(bool connected, string reason, Action<bool> onResult)
	{
		if (!connected)
		{
			GameLog.warn("No internet connection: " + reason);
		}
		if (onResult != null)
		{
			onResult(connected);
		}
	}
}
