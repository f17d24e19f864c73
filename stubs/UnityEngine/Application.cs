// Stand-in for the Unity engine: Application (platform and language settings, data folders, levels, log callbacks, quit).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static LogCallback registeredHandler;
		static string persistentFolder;

		/// <summary>The platform the game believes it runs on: a setting, Android unless set.</summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static int targetFrameRate { get; set; } = -1;
		public static string bundleIdentifier { get; } = "com.example.game";
		public static string identifier
		{
			get { return bundleIdentifier; }
		}
		public static NetworkReachability internetReachability { get; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>Set by Quit: the host reads it and stops its frame loop.</summary>
		public static bool quitRequested { get; internal set; }

		public static int loadedLevel { get; private set; }

		/// <summary>A real writable folder; set PersistentFolder (EngineHost) to move it.</summary>
		public static string persistentDataPath
		{
			get { return Folder(ref persistentFolder, "persistent"); }
		}

		internal static void SetPersistentDataPath(string path)
		{
			persistentFolder = path;
		}

		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
		}

		static string Folder(ref string field, string leaf)
		{
			if (field == null)
				field = Path.Combine(Path.GetTempPath(), "unity-standin-" + Environment.UserName, leaf);
			Directory.CreateDirectory(field);
			return field;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			quitRequested = true;
		}

		public static void RegisterLogCallback(LogCallback handler)
		{
			registeredHandler = handler;
		}

		internal static void Notify(string condition, string stackTrace, LogType type)
		{
			try
			{
				registeredHandler?.Invoke(condition, stackTrace, type);
			}
			catch (Exception e)
			{
				// as in Unity, a failing log handler does not stop the caller
				Console.Error.WriteLine("Exception in a log callback: " + e);
			}
		}

		/// <summary>A level asked for; it is built at the end of the frame (EngineHost.SceneBuilder).</summary>
		sealed class PendingLevel
		{
			internal string name;
			internal bool additive;
			internal AsyncOperation operation;
		}

		static readonly List<PendingLevel> pendingLevels = new List<PendingLevel>();

		static AsyncOperation Queue(string name, bool additive)
		{
			AsyncOperation operation = new AsyncOperation();
			pendingLevels.Add(new PendingLevel { name = name, additive = additive, operation = operation });
			return operation;
		}

		public static void LoadLevel(string name)
		{
			Queue(name, false);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			return Queue(name, true);
		}

		/// <summary>
		/// There are no scene files: at frame end a level load clears the scene of what DontDestroyOnLoad
		/// did not keep (not for an additive load), lets the host build the level, then sends OnLevelWasLoaded.
		/// A load whose allowSceneActivation is false waits.
		/// </summary>
		internal static void LoadPendingLevels()
		{
			foreach (PendingLevel level in pendingLevels.ToArray())
			{
				if (!level.operation.allowSceneActivation)
					continue;
				pendingLevels.Remove(level);
				if (!level.additive)
				{
					ObjectLifecycle.UnloadScene();
					loadedLevel++;
					Time.timeSinceLevelLoad = 0f;
				}
				EngineHost.SceneBuilder?.Invoke(level.name);
				level.operation.Finish();
				ObjectLifecycle.SendToAll("OnLevelWasLoaded", loadedLevel);
			}
		}

		internal static void Reset()
		{
			quitRequested = false;
			loadedLevel = 0;
			pendingLevels.Clear();
			registeredHandler = null;
			platform = RuntimePlatform.Android;
			systemLanguage = SystemLanguage.English;
			targetFrameRate = -1;
		}
	}
}
