// Stand-in for the Unity engine: Profiler (UnityEngine.Profiling), memory figures from the GC.
using System;

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static uint usedHeapSize { get { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); } }
	}
}

