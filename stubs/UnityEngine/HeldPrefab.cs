// Stand-in for the Unity engine: a prefab the Resources folder holds, as "<path>.prefab.json": its components
// by class name with the values of their fields ("Components": {"Class": {"field": value}}), and its children
// ("Children": [{"Name": ..., "Components": ..., "Children": ...}]). Serialized references left unset are
// filled as for a placeholder. A held ScriptableObject asset is "<path>.asset.json" (LoadAsset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	internal static class HeldPrefab
	{
		internal static GameObject Load(string root, string path)
		{
			string file = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar) + ".prefab.json");
			if (!File.Exists(file))
				return null;
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
			{
				string leaf = path.Substring(path.LastIndexOf('/') + 1);
				return Build(leaf, doc.RootElement, null);
			}
		}

		/// <summary>
		/// A ScriptableObject asset the folder holds, as "<path>.asset.json": {"Class": name, "Fields": {field: value}}.
		/// </summary>
		internal static ScriptableObject LoadAsset(string root, string path)
		{
			string file = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar) + ".asset.json");
			if (!File.Exists(file))
				return null;
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
			{
				string className = doc.RootElement.GetProperty("Class").GetString();
				Type type = ObjectLifecycle.FindType(className);
				if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type))
				{
					Debug.LogWarning("Asset " + path + ": no ScriptableObject class " + className);
					return null;
				}
				ScriptableObject asset = ScriptableObject.CreateInstance(type);
				asset.name = path.Substring(path.LastIndexOf('/') + 1);
				if (doc.RootElement.TryGetProperty("Fields", out JsonElement fields))
					foreach (JsonProperty field in fields.EnumerateObject())
						Set(asset, field.Name, field.Value);
				return asset;
			}
		}

		static GameObject Build(string name, JsonElement node, Transform parent)
		{
			GameObject go = new GameObject(name, false);
			if (parent != null)
				go.transform.SetParent(parent, false);
			if (node.TryGetProperty("Components", out JsonElement components))
				foreach (JsonProperty entry in components.EnumerateObject())
				{
					Type type = ObjectLifecycle.FindType(entry.Name);
					if (type == null || !typeof(Component).IsAssignableFrom(type))
					{
						Debug.LogWarning("Prefab " + name + ": no component class " + entry.Name);
						continue;
					}
					Component component = go.GetComponent(type) ?? go.AddComponent(type);
					foreach (JsonProperty field in entry.Value.EnumerateObject())
						Set(component, field.Name, field.Value);
				}
			if (node.TryGetProperty("Children", out JsonElement children))
				foreach (JsonElement child in children.EnumerateArray())
					Build(child.GetProperty("Name").GetString(), child, go.transform);
			foreach (Component component in go.GetComponents<Component>())
				if (!(component is Transform))
					PrefabPlaceholder.FillFields(component, 0);
			if (node.TryGetProperty("Active", out JsonElement active) && !active.GetBoolean())
				go.SetActive(false);
			return go;
		}

		static void Set(object component, string name, JsonElement value)
		{
			FieldInfo field = component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (field == null)
			{
				Debug.LogWarning("Prefab: " + component.GetType().Name + " has no field " + name);
				return;
			}
			field.SetValue(component, Convert(value, field.FieldType));
		}

		static object Convert(JsonElement value, Type type)
		{
			if (type.IsArray)
			{
				List<object> items = new List<object>();
				foreach (JsonElement item in value.EnumerateArray())
					items.Add(Convert(item, type.GetElementType()));
				Array array = Array.CreateInstance(type.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++)
					array.SetValue(items[i], i);
				return array;
			}
			if (type == typeof(string))
				return value.GetString();
			if (type == typeof(bool))
				return value.GetBoolean();
			if (type.IsEnum)
				return Enum.Parse(type, value.GetString());
			return System.Convert.ChangeType(value.GetDouble(), type);
		}
	}
}
