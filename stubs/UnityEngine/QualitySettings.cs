// Stand-in for the Unity engine: QualitySettings, the named quality levels.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static readonly string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };

		public static string[] names { get { return (string[])s_Names.Clone(); } }
		public static int vSyncCount { get; set; } = 1;

		/// <summary>Nothing here reads the level (nothing is drawn), so none is kept.</summary>
		public static void SetQualityLevel(int index)
		{
		}
	}
}
