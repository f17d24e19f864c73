// Stand-in for the Unity engine: SystemInfo, facts about the machine the game runs on (settable by a host or test).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		static string s_UniqueId;
		static string s_Device;

		public static string deviceModel { get; } = "PC";
		public static int processorCount { get; } = Environment.ProcessorCount;

		/// <summary>Physical memory in megabytes, as the runtime sees it.</summary>
		public static int systemMemorySize { get; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		public static bool supportsImageEffects { get; } = true;

		/// <summary>
		/// A hex id stable for this machine, user and game data folder (persistentDataPath): a hash of their names, so
		/// two games with data folders of their own are two devices.
		/// </summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				string device = Environment.MachineName + "/" + Environment.UserName + "/" + Application.persistentDataPath;
				if (s_UniqueId == null || s_Device != device)
				{
					s_Device = device;
					s_UniqueId = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(device))).ToLowerInvariant();
				}
				return s_UniqueId;
			}
		}
	}
}
