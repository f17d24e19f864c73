// Stand-in for the Unity engine: Time, advanced by the frame loop (EngineHost.RunFrame).
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static float scale = 1f;
		static double ahead;
		static double lastFrameRealtime;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float fixedTime { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		/// <summary>
		/// Wall-clock seconds, moved on by at least each frame's length (a host that runs frames faster
		/// than real time moves it on with them); it never goes back.
		/// </summary>
		public static float realtimeSinceStartup
		{
			get { return (float)(clock.Elapsed.TotalSeconds + ahead); }
		}

		public static float timeScale
		{
			get { return scale; }
			set { scale = value < 0f ? 0f : value; }
		}

		/// <summary>Moves the clocks on by one frame of the given real length.</summary>
		internal static void Advance(float realDelta)
		{
			float step = realDelta > maximumDeltaTime ? maximumDeltaTime : realDelta;
			frameCount++;
			unscaledDeltaTime = realDelta;
			unscaledTime += realDelta;
			double now = clock.Elapsed.TotalSeconds + ahead;
			double target = lastFrameRealtime + realDelta;
			if (now < target)
				ahead += target - now;
			lastFrameRealtime = now < target ? target : now;
			deltaTime = step * scale;
			time += deltaTime;
			timeSinceLevelLoad += deltaTime;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = timeSinceLevelLoad = 0f;
			frameCount = 0;
			scale = 1f;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 1f / 3f;
		}
	}
}
