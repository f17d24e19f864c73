// Stand-in for the Unity engine: SystemInfo, facts about the machine the game runs on (settable by a host or test).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel { get; } = "PC";
		public static int processorCount { get; } = Environment.ProcessorCount;

		/// <summary>Physical memory in megabytes, as the runtime sees it.</summary>
		public static int systemMemorySize { get; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		public static bool supportsImageEffects { get; } = true;

		/// <summary>
		/// A hex id stable for this device: a hash of the machine's and user's names and the device's storage (the
		/// persistent data folder), so each client data folder of a host is a device of its own.
		/// </summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName + "/" + Application.persistentDataPath));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}
}
