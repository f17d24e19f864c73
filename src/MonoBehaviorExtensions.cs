using System.Collections;
using UnityEngine;

/// <summary>
/// Timers run as coroutines on a MonoBehaviour: they stop with it, so a callback never runs on a
/// behaviour that has been destroyed or disabled in the meantime.
/// </summary>
public static class MonoBehaviorExtensions
{
	/// <summary>
	/// Runs handler once, after the given number of seconds of game time.
	/// </summary>
	public static void SetTimeout(this MonoBehaviour behaviour, float seconds, TimeoutHandler handler)
	{
		behaviour.StartCoroutine(RunAfterSeconds(seconds, handler));
	}

	/// <summary>
	/// Runs handler once, at the end of the current frame (after rendering).
	/// </summary>
	public static void WaitTillEndOfFrame(this MonoBehaviour behaviour, TimeoutHandler handler)
	{
		behaviour.StartCoroutine(RunAtEndOfFrame(handler));
	}

	private static IEnumerator RunAfterSeconds(float seconds, TimeoutHandler handler)
	{
		yield return new WaitForSeconds(seconds);
		if (handler != null)
		{
			handler();
		}
	}

	private static IEnumerator RunAtEndOfFrame(TimeoutHandler handler)
	{
		yield return new WaitForEndOfFrame();
		if (handler != null)
		{
			handler();
		}
	}
}
