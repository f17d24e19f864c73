// Stand-in for the Unity engine: Input, read from a settable input state a host fills in (nothing pressed by default).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float deltaTime;
		public int tapCount;
		public TouchPhase phase;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static readonly List<Touch> s_Touches = new List<Touch>();

		public static Vector3 mousePosition { get; set; }
		public static DeviceOrientation deviceOrientation { get; set; }
		public static Vector3 acceleration { get; set; }

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		public static float GetAxis(string axisName)
		{
			float value;
			return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static int touchCount { get { return s_Touches.Count; } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }

		// The host's side: press and release keys, set axes and touches; EndFrame clears the one-frame edges.

		public static void PressKey(KeyCode key)
		{
			if (s_Held.Add(key))
				s_Down.Add(key);
		}

		public static void ReleaseKey(KeyCode key)
		{
			if (s_Held.Remove(key))
				s_Up.Add(key);
		}

		public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

		public static void SetTouches(IEnumerable<Touch> touches)
		{
			s_Touches.Clear();
			if (touches != null)
				s_Touches.AddRange(touches);
		}

		public static void EndFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
		}

		public static void ResetState()
		{
			s_Held.Clear();
			s_Down.Clear();
			s_Up.Clear();
			s_Axes.Clear();
			s_Touches.Clear();
			mousePosition = Vector3.zero;
			deviceOrientation = DeviceOrientation.Unknown;
			acceleration = Vector3.zero;
		}
	}
}
