// Stand-in for the Unity engine: Input. No keyboard or mouse reaches this host; one finger touches the screen
// when the host puts it down (EngineHost.PointerDown, PointerMove, PointerUp): it is the touch and the mouse's
// left button, down in the frame it lands, up in the frame it lifts (the touch is still counted then, as in Unity).
using System;

namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position;
	}

	public static class Input
	{
		static bool held, landed, lifted;
		static Vector2 pointer;

		public static Vector3 mousePosition { get { return pointer; } }
		public static DeviceOrientation deviceOrientation { get; }

		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }

		public static bool GetMouseButton(int button) { return button == 0 && held; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && landed; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && lifted; }

		public static float GetAxis(string axisName) { return 0f; }

		public static int touchCount { get { return held || lifted ? 1 : 0; } }

		/// <summary>The finger on the screen; with none, every index is out of range, as in Unity.</summary>
		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= touchCount)
				throw new ArgumentOutOfRangeException(nameof(index));
			return new Touch { position = pointer };
		}

		internal static void Down(Vector2 position)
		{
			pointer = position;
			held = landed = true;
		}

		internal static void Move(Vector2 position)
		{
			pointer = position;
		}

		internal static void Up()
		{
			if (held)
				lifted = true;
			held = false;
		}

		/// <summary>After a frame: the landing and lifting are over.</summary>
		internal static void EndFrame()
		{
			landed = lifted = false;
		}

		internal static void Reset()
		{
			held = landed = lifted = false;
			pointer = Vector2.zero;
		}
	}
}
