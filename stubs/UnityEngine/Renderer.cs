// Stand-in for the Unity engine: Renderer and MeshRenderer, keeping their materials and sorting; bounds from the mesh.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool m_OwnsMaterials;

		public bool enabled { get; set; } = true;
		public bool isVisible { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { m_Materials = new Material[] { value }; m_OwnsMaterials = false; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_OwnsMaterials = false; }
		}

		/// <summary>Like Unity, reading material gives this renderer its own copies of the shared materials.</summary>
		public Material material
		{
			get
			{
				Material[] own = materials;
				return own.Length > 0 ? own[0] : null;
			}
			set { m_Materials = new Material[] { value }; m_OwnsMaterials = true; }
		}

		public Material[] materials
		{
			get
			{
				if (!m_OwnsMaterials)
				{
					for (int i = 0; i < m_Materials.Length; i++)
						if (m_Materials[i] != null)
							m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
					m_OwnsMaterials = true;
				}
				return (Material[])m_Materials.Clone();
			}
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_OwnsMaterials = true; }
		}

		/// <summary>World-space box around the mesh of this object's MeshFilter (a point at the position without one).</summary>
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				if (filter == null || filter.sharedMesh == null)
					return new Bounds(transform.position, Vector3.zero);
				return Collider.ToWorld(transform, filter.sharedMesh.bounds);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}
}
