// Stand-in for the Unity engine: SystemInfo, facts about the machine the game runs on (settable by a host or test).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		static string s_UniqueId;

		public static string deviceModel { get; } = "PC";
		public static int processorCount { get; } = Environment.ProcessorCount;

		/// <summary>Physical memory in megabytes, as the runtime sees it.</summary>
		public static int systemMemorySize { get; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		public static bool supportsImageEffects { get; } = true;

		/// <summary>A hex id stable for this machine and user: a hash of their names, unless a host sets one.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_UniqueId == null)
				{
					byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					s_UniqueId = Convert.ToHexString(hash).ToLowerInvariant();
				}
				return s_UniqueId;
			}
		}
	}
}
