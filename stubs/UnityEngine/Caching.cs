// Stand-in for the Unity engine: Caching, the record of downloaded bundle versions (kept in memory).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Caching
	{
		static readonly HashSet<string> cached = new HashSet<string>();

		public static bool ready
		{
			get { return true; }
		}

		public static long maximumAvailableDiskSpace { get; set; } = 4L * 1024 * 1024 * 1024;

		static string Key(string url, int version)
		{
			return url + "#" + version;
		}

		internal static void Remember(string url, int version)
		{
			lock (cached)
				cached.Add(Key(url, version));
		}

		public static bool IsVersionCached(string url, int version)
		{
			lock (cached)
				return cached.Contains(Key(url, version));
		}

		/// <summary>True when that version is in the cache (Unity then renews its use date).</summary>
		public static bool MarkAsUsed(string url, int version)
		{
			return IsVersionCached(url, version);
		}

		public static bool CleanCache()
		{
			lock (cached)
				cached.Clear();
			return true;
		}
	}
}
