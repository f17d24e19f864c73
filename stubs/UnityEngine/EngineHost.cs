// Stand-in for the Unity engine: EngineHost, what Unity's player loop does, for a host program and tests.
//   EngineHost.ResourcesRoot        the Resources folder (default: "Resources" beside the program)
//   EngineHost.PersistentDataPath   the folder behind Application.persistentDataPath (default: a temp folder)
//   EngineHost.SceneBuilder         Action<string> building a level by name when the game loads one
//                                   (Application.LoadLevel...; after the old roots are gone)
//   EngineHost.BundleAssets         Func<string, string, Object>: what a build put in an asset bundle, by bundle
//                                   name and asset name (null: not built in; AssetBundle then looks in Resources)
//   EngineHost.RunFrame(dt)         one frame of dt seconds: Start, FixedUpdate, Update, Invoke, coroutines,
//                                   LateUpdate, end-of-frame coroutines, the pending Destroy calls, level loads
//   EngineHost.PointerDown(p) / PointerMove(p) / PointerUp()   the finger on the screen that Input reports
//                                   (screen pixels, origin bottom left), from the next frame on
//   EngineHost.SendApplicationPause(bool) / SendApplicationFocus(bool) / SendApplicationQuit()
//   EngineHost.Reset()              destroys every object, clears PlayerPrefs in memory, resets Time and settings
namespace UnityEngine
{
	public static class EngineHost
	{
		static float fixedAccumulator;

		public static System.Action<string> SceneBuilder { get; set; }

		public static System.Func<string, string, Object> BundleAssets { get; set; }

		public static string ResourcesRoot
		{
			get { return Resources.root; }
			set { Resources.root = value; }
		}

		public static string PersistentDataPath
		{
			get { return Application.persistentDataPath; }
			set { Application.SetPersistentDataPath(value); }
		}

		public static void RunFrame(float deltaTime)
		{
			Time.Advance(deltaTime);
			ObjectLifecycle.RunStarts();
			float frameDelta = Time.deltaTime;
			fixedAccumulator += frameDelta;
			Time.deltaTime = Time.fixedDeltaTime;
			while (Time.fixedDeltaTime > 0f && fixedAccumulator >= Time.fixedDeltaTime)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.fixedTime += Time.fixedDeltaTime;
				ObjectLifecycle.SendToEnabled("FixedUpdate");
				ObjectLifecycle.RunCoroutines(FramePhase.Fixed);
			}
			Time.deltaTime = frameDelta;
			ObjectLifecycle.SendToEnabled("Update");
			ObjectLifecycle.RunInvocations();
			ObjectLifecycle.RunCoroutines(FramePhase.Update);
			ObjectLifecycle.SendToEnabled("LateUpdate");
			ObjectLifecycle.RunCoroutines(FramePhase.EndOfFrame);
			ObjectLifecycle.RunPendingDestroys();
			Application.LoadPendingLevels();
			Input.EndFrame();
		}

		public static void PointerDown(Vector2 position) { Input.Down(position); }
		public static void PointerMove(Vector2 position) { Input.Move(position); }
		public static void PointerUp() { Input.Up(); }

		public static void SendApplicationPause(bool paused)
		{
			ObjectLifecycle.SendToAll("OnApplicationPause", paused);
		}

		public static void SendApplicationFocus(bool focused)
		{
			ObjectLifecycle.SendToAll("OnApplicationFocus", focused);
		}

		/// <summary>What Unity does on quit: OnApplicationQuit to every script, then PlayerPrefs saved.</summary>
		public static void SendApplicationQuit()
		{
			ObjectLifecycle.SendToAll("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}

		public static void Reset()
		{
			ObjectLifecycle.Reset();
			PlayerPrefs.ClearMemory();
			Resources.Reset();
			Time.Reset();
			Application.Reset();
			Input.Reset();
			fixedAccumulator = 0f;
		}
	}
}
