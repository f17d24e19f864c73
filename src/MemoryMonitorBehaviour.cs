using UnityEngine;

/// <summary>
/// The frame rate and memory monitor on the HUD root: measures frames per second and managed
/// memory, remembers the last scene load time, and logs the figures at a steady interval.
/// </summary>
public class MemoryMonitorBehaviour : MonoBehaviour
{
	public const float REPORT_INTERVAL_SECONDS = 30f;

	public static float LastLoadTime;

	public float FramesPerSecond;

	public long ManagedBytes;

	protected int frames;

	protected float frameTime;

	protected float reportTime;

	public static void Init(GameObject root)
	{
		if (root.GetComponent<MemoryMonitorBehaviour>() == null)
		{
			root.AddComponent<MemoryMonitorBehaviour>();
		}
	}

	/// <summary>
	/// Records how long the last scene took to load, in milliseconds (as TimeTracker measures).
	/// </summary>
	public static void SetLoadTime(float milliseconds)
	{
		LastLoadTime = milliseconds;
		GameLog.info("Scene loaded in " + milliseconds.ToString("N0") + "ms, managed memory " + (System.GC.GetTotalMemory(false) / (1024 * 1024)).ToString("N0") + " MB");
	}

	private void Update()
	{
		frames++;
		frameTime += Time.unscaledDeltaTime;
		if (frameTime >= 1f)
		{
			FramesPerSecond = frames / frameTime;
			ManagedBytes = System.GC.GetTotalMemory(false);
			frames = 0;
			frameTime = 0f;
		}

		reportTime += Time.unscaledDeltaTime;
		if (reportTime >= REPORT_INTERVAL_SECONDS)
		{
			reportTime = 0f;
			GameLog.debug("FPS " + FramesPerSecond.ToString("0.0") + ", managed memory " + (ManagedBytes / (1024 * 1024)).ToString("N0") + " MB, last load " + LastLoadTime.ToString("N0") + "ms");
		}
	}
}
