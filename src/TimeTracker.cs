using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named stopwatches for load and execution timings, in milliseconds of real time. StartTime
/// starts one, DeltaTime reads it and keeps the result in DeltaTimes under the same name.
/// </summary>
public static class TimeTracker
{
	public static Dictionary<string, float> DeltaTimes = new Dictionary<string, float>();

	private static Dictionary<string, float> startTimes = new Dictionary<string, float>();

	private static float NowInMilliseconds
	{
		get { return Time.realtimeSinceStartup * 1000f; }
	}

	public static void StartTime(string key)
	{
		startTimes[key] = NowInMilliseconds;
	}

	/// <summary>
	/// Milliseconds since StartTime(key), also stored in DeltaTimes[key] and, with log set,
	/// written to the log. A key that was never started measures 0.
	/// </summary>
	public static float DeltaTime(string key, bool log = false)
	{
		float delta = 0f;
		float start;
		if (startTimes.TryGetValue(key, out start))
		{
			delta = NowInMilliseconds - start;
		}
		DeltaTimes[key] = delta;
		if (log)
		{
			GameLog.info(key + " : " + delta + "ms", "TimeTracker");
		}
		return delta;
	}

	/// <summary>
	/// Forgets every running stopwatch and every recorded time.
	/// </summary>
	public static void Reset()
	{
		startTimes.Clear();
		DeltaTimes.Clear();
	}
}
