// Stand-in for the Unity engine: Material, a shader with named properties that it keeps.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, object> m_Properties = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			renderQueue = source.renderQueue;
			m_Properties = new Dictionary<string, object>(source.m_Properties);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return (Vector2)GetVector("_MainTex_Offset"); } set { SetVector("_MainTex_Offset", value); } }
		public Vector2 mainTextureScale
		{
			get { return HasProperty("_MainTex_Scale") ? (Vector2)GetVector("_MainTex_Scale") : Vector2.one; }
			set { SetVector("_MainTex_Scale", value); }
		}

		public bool HasProperty(string propertyName) { return m_Properties.ContainsKey(propertyName); }

		T Get<T>(string propertyName, T fallback)
		{
			object value;
			return m_Properties.TryGetValue(propertyName, out value) && value is T ? (T)value : fallback;
		}

		public void SetFloat(string propertyName, float value) { m_Properties[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
		public void SetInt(string propertyName, int value) { m_Properties[propertyName] = (float)value; }
		public int GetInt(string propertyName) { return (int)Get(propertyName, 0f); }
		public void SetColor(string propertyName, Color value) { m_Properties[propertyName] = value; }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetVector(string propertyName, Vector4 value) { m_Properties[propertyName] = value; }
		public Vector4 GetVector(string propertyName) { return Get(propertyName, Vector4.zero); }
		public void SetTexture(string propertyName, Texture value) { m_Properties[propertyName] = value; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }

		public void CopyPropertiesFromMaterial(Material source)
		{
			m_Properties = new Dictionary<string, object>(source.m_Properties);
		}
	}
}
