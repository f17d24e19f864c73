// Stand-in for the Unity engine: GUI, the immediate-mode GUI; nothing is drawn and nothing is clicked.
namespace UnityEngine
{
	public static class GUI
	{
		public static void Label(Rect position, string text) { }

		/// <summary>No pointer ever reaches an immediate-mode button here.</summary>
		public static bool Button(Rect position, string text) { return false; }
	}
}
