// Stand-in for the Unity engine: MeshFilter, the mesh a renderer draws; the game only looks it up and removes it,
// and no mesh is given to one here.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
	}
}
