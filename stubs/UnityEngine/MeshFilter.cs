// Stand-in for the Unity engine: MeshFilter, the mesh a renderer draws.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		/// <summary>Like Unity, the first read of mesh gives this filter its own copy of the shared mesh.</summary>
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null)
					sharedMesh = new Mesh();
				else if (!m_OwnsMesh)
					sharedMesh = Instantiate(sharedMesh);
				m_OwnsMesh = true;
				return sharedMesh;
			}
			set
			{
				sharedMesh = value;
				m_OwnsMesh = true;
			}
		}

		bool m_OwnsMesh;
	}
}
