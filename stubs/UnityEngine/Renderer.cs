// Stand-in for the Unity engine: Renderer and MeshRenderer, keeping their sorting; nothing is drawn (no materials, a point for bounds).
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }

		/// <summary>Nothing gives a renderer a material here (no art is loaded), so it has none.</summary>
		public Material sharedMaterial { get { return null; } }
		public Material material { get { return null; } }

		/// <summary>A point at the position: no mesh is drawn here (no art is loaded), so there is nothing around it.</summary>
		public Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public class MeshRenderer : Renderer
	{
	}
}
