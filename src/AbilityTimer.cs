/*
 * Measures an ability's elapsed seconds on the projected server clock, minus time spent paused,
 * and splits Duration into Ticks evenly spaced tick times. Reset stamps the start, Pause and
 * Resume add paused spans to TotalTimePaused, and callers poll IsTick and call UpdateNextTick to
 * advance to the next tick.
 */
using UnityEngine;

public class AbilityTimer
{
	public bool IsEnabled = false;
	public bool IsUsed = false;
	public double Duration = 0.0;
	public double StartTime = 0.0;
	public double PauseTime = 0.0;
	public double TotalTimePaused = 0.0;
	public CombatEntryComponent Entry = null;
	public CombatManager.TraitMode TraitMode = CombatManager.TraitMode.Auto;
	public int Ticks = 0;
	public double NextTick = 0.0;

	public void Reset(bool randomizeStartTime = false)
	{
		StartTime = (double)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0);
		if (randomizeStartTime)
		{
			// A random offset pushes the start into the future, so TimeElapsed stays negative for
			// up to Duration seconds.
			StartTime += (double)(Random.Range(0f, (float)Duration));
		}
		PauseTime = 0.0;
		TotalTimePaused = 0.0;

		// The first tick is Duration / Ticks after the start: Duration 10 and Ticks 4 give 2.5,
		// then 5.0 after UpdateNextTick; with no ticks NextTick is left as it was.
		if (Ticks > 0)
		{
			NextTick = 0.0;
			UpdateNextTick();
		}
	}

	public void Pause()
	{
		PauseTime = (double)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0);
	}

	public void Resume()
	{
		TotalTimePaused += (double)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0 - PauseTime);
	}

	public double TimeElapsed
	{
		get { return (double)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0 - StartTime - TotalTimePaused); }
	}

	public bool IsComplete
	{
		// A negative Duration means the timer never completes.
		get { return (TimeElapsed >= Duration) && (Duration >= 0); }
	}

	public void UpdateNextTick()
	{
		NextTick += (Duration / Ticks);
	}

	public bool IsTick
	{
		get { return (double)TimeElapsed >= NextTick && NextTick > 0; }
	}
}
