// Stand-in for the Unity engine: Mesh, the vertex and triangle data a MeshCollider tests rays against.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		int[] m_Triangles = new int[0];

		public Mesh() { }

		// Like Unity, the arrays are copied in.
		public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
		public int[] triangles { set { m_Triangles = Copy(value); } }

		static T[] Copy<T>(T[] source) { return source == null ? new T[0] : (T[])source.Clone(); }

		internal Vector3[] VerticesNoCopy { get { return m_Vertices; } }
		internal int[] TrianglesNoCopy { get { return m_Triangles; } }

		/// <summary>Nothing here reads a mesh's bounds (nothing is drawn), so none are kept.</summary>
		public void RecalculateBounds()
		{
		}

		/// <summary>Nothing here reads normals (no lighting is drawn), so none are kept.</summary>
		public void RecalculateNormals()
		{
		}
	}
}
