// Stand-in for the Unity engine: Font, a named font asset (no glyphs are rasterized).
namespace UnityEngine
{
	public sealed class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }

		public Material material { get; set; }
		public int fontSize { get; set; }
		public bool dynamic { get { return true; } }
		public int lineHeight { get; set; }
	}
}
