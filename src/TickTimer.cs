using UnityEngine;

/// <summary>
/// Counts game time up to Duration and spreads Ticks evenly across it, e.g. Duration 3 and
/// Ticks 3 tick at 1, 2 and 3 seconds. The owner feeds it time with UpdateTime, reads IsTick, and
/// calls UpdateNextTick once it has handled a tick.
/// </summary>
public class TickTimer
{
	public float Duration;
	public int Ticks;

	private float elapsed;
	private int ticksDone;
	private float nextTickTime;

	/// <summary>
	/// Starts counting from zero. With tickNow set, the first tick is due immediately instead of
	/// after the first interval.
	/// </summary>
	public void Start(bool tickNow)
	{
		Reset();
		if (tickNow)
		{
			nextTickTime = 0f;
		}
	}

	/// <summary>
	/// Back to zero elapsed time with no ticks done, keeping Duration and Ticks.
	/// </summary>
	public void Reset()
	{
		elapsed = 0f;
		ticksDone = 0;
		nextTickTime = TickInterval;
	}

	public void UpdateTime(float deltaTime)
	{
		elapsed += deltaTime;
	}

	/// <summary>
	/// Marks the due tick as handled and schedules the next one an interval later.
	/// </summary>
	public void UpdateNextTick()
	{
		ticksDone++;
		nextTickTime += TickInterval;
	}

	/// <summary>
	/// True while a tick is due and not yet handled; every tick is due by the end of Duration.
	/// </summary>
	public bool IsTick
	{
		get { return ticksDone < Ticks && elapsed >= nextTickTime; }
	}

	public bool IsComplete
	{
		get { return elapsed >= Duration; }
	}

	/// <summary>
	/// From 0 at the start to 1 once Duration has passed; a timer without a duration is complete.
	/// </summary>
	public float PercentComplete
	{
		get
		{
			if (Duration <= 0f)
			{
				return 1f;
			}
			return Mathf.Clamp01(elapsed / Duration);
		}
	}

	private float TickInterval
	{
		get { return Ticks > 0 ? Duration / Ticks : Duration; }
	}
}
