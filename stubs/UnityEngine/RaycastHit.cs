// Stand-in for the Unity engine: RaycastHit, what a ray met.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public float distance { get; set; }
	}
}
