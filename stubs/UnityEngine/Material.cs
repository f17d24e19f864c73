// Stand-in for the Unity engine: Material, a shader and a colour that it keeps.
namespace UnityEngine
{
	public class Material : Object
	{
		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
	}
}
