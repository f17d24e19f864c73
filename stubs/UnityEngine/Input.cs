// Stand-in for the Unity engine: Input. No keyboard, mouse or touch reaches this host (a tap goes to its
// object through NGUI's UICamera), so nothing is ever pressed, held or touched.
using System;

namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position;
	}

	public static class Input
	{
		public static Vector3 mousePosition { get; }
		public static DeviceOrientation deviceOrientation { get; }

		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }

		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }

		public static float GetAxis(string axisName) { return 0f; }

		public static int touchCount { get { return 0; } }

		/// <summary>There are no touches, so every index is out of range, as in Unity.</summary>
		public static Touch GetTouch(int index) { throw new ArgumentOutOfRangeException(nameof(index)); }
	}
}
