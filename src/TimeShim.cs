using UnityEngine;

/// <summary>
/// Switches the engine's fixed step between town play and combat. Combat advances one fixed
/// 1/60 s step per FixedUpdate (two at 30 frames a second), so in combat a fixed update runs once
/// per rendered frame and a slow frame is not caught up with a burst of steps: the battle slows
/// down instead of skipping, and plays out the same on any device. Town play uses the engine's
/// usual step and catch-up.
/// </summary>
public static class TimeShim
{
	private const float NORMAL_FIXED_DELTA_TIME = 0.02f;
	private const float NORMAL_MAXIMUM_DELTA_TIME = 1f / 3f;
	private const int DEFAULT_FRAME_RATE = 60;

	public static void PrepareForCombat()
	{
		int frameRate = Application.targetFrameRate > 0 ? Application.targetFrameRate : DEFAULT_FRAME_RATE * GameConstants.SPEED_SCALE;
		// Fixed time is scaled time, so one rendered frame lasts timeScale / frameRate of it.
		float step = Time.timeScale / frameRate;
		Time.fixedDeltaTime = step;
		Time.maximumDeltaTime = step;
	}

	public static void PrepareForNormalPlay()
	{
		Time.fixedDeltaTime = NORMAL_FIXED_DELTA_TIME;
		Time.maximumDeltaTime = NORMAL_MAXIMUM_DELTA_TIME;
	}

	/// <summary>
	/// Brings the game clock up to now after work that took a while within one frame (moving
	/// the map or a building), so what runs next reads current timers.
	/// </summary>
	public static void CatchUp()
	{
		if (ServiceLocator.time != null)
		{
			ServiceLocator.time.updateTimers();
		}
	}
}
