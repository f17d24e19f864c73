// Stand-in for the Unity engine: a prefab the Resources folder holds, as "<path>.prefab.json": its components
// by class name with the values of their fields ("Components": {"Class": {"field": value}}), its children
// ("Children": [{"Name": ..., "Components": ..., "Children": ...}]) and its starting active flag ("Active": false).
// Field values are in the form Unity serializes them: a GameObject or Component is a reference to an object of the
// prefab, its path from the prefab root ("" the root, "Submenu/InboxRoot"), with ":Class" for a component of it
// ("Submenu:HUDSubmenu"), resolved once the whole tree is built; a [Serializable] class is a JSON object of its
// fields, set the same way (NGUI's onClick: [{"mTarget": ":TownHUD", "mMethodName": "OnOpenShop",
// "mParameters": [{"value": "Gems"}]}]); arrays and List<T> are JSON arrays; a field of type object takes a string,
// a number (an int when integral, else a float) or a bool. Serialized references left unset are then filled as for
// a placeholder; a reference set to null (the editor's None) stays null. A held ScriptableObject asset is "<path>.asset.json" (LoadAsset).
using System;
using System.Collections;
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
				List<Action<GameObject>> links = new List<Action<GameObject>>();
				List<Component> built = new List<Component>();
				GameObject prefab = Build(leaf, doc.RootElement, null, links, built);
				// the references between objects of the prefab, then what is still unset as for a placeholder
				foreach (Action<GameObject> link in links)
					link(prefab);
				foreach (Component component in built)
					PrefabPlaceholder.FillFields(component, 0, field => IsSetNull(doc.RootElement, prefab.transform, component, field.Name));
				return prefab;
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
						Set(asset, field.Name, field.Value, null);
				return asset;
			}
		}

		/// <summary>The object and its children; the references met are added to links, the components to built
		/// (children first), for Load to finish once the whole tree is there.</summary>
		static GameObject Build(string name, JsonElement node, Transform parent, List<Action<GameObject>> links, List<Component> built)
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
						Set(component, field.Name, field.Value, links);
				}
			if (node.TryGetProperty("Children", out JsonElement children))
				foreach (JsonElement child in children.EnumerateArray())
					Build(child.GetProperty("Name").GetString(), child, go.transform, links, built);
			foreach (Component component in go.GetComponents<Component>())
				if (!(component is Transform))
					built.Add(component);
			if (node.TryGetProperty("Active", out JsonElement active) && !active.GetBoolean())
				go.SetActive(false);
			return go;
		}

		/// <summary>Whether the prefab sets that field of the component to null (None), as the node of its object says.</summary>
		static bool IsSetNull(JsonElement node, Transform at, Component component, string field)
		{
			if (at == component.transform)
				return node.TryGetProperty("Components", out JsonElement components)
					&& components.TryGetProperty(component.GetType().Name, out JsonElement fields)
					&& fields.ValueKind == JsonValueKind.Object
					&& fields.TryGetProperty(field, out JsonElement value) && value.ValueKind == JsonValueKind.Null;
			if (node.TryGetProperty("Children", out JsonElement children))
				foreach (JsonElement child in children.EnumerateArray())
				{
					Transform next = at.Find(child.GetProperty("Name").GetString());
					for (Transform t = component.transform; next != null && t != null; t = t.parent)
						if (t == next)
							return IsSetNull(child, next, component, field);
				}
			return false;
		}

		static void Set(object target, string name, JsonElement value, List<Action<GameObject>> links)
		{
			FieldInfo field = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (field == null)
			{
				Debug.LogWarning("Prefab: " + target.GetType().Name + " has no field " + name);
				return;
			}
			field.SetValue(target, Convert(value, field.FieldType, links, v => field.SetValue(target, v)));
		}

		/// <summary>The value of a field of that type; a reference to an object of the prefab is left null and
		/// given to store when links run.</summary>
		static object Convert(JsonElement value, Type type, List<Action<GameObject>> links, Action<object> store)
		{
			if (value.ValueKind == JsonValueKind.Null)
				return null;
			if (typeof(Object).IsAssignableFrom(type))
			{
				string reference = value.GetString();
				if (links == null)
					Debug.LogWarning("Asset: the reference " + reference + " is to no prefab");
				else
					links.Add(root => store(Find(root, reference, type)));
				return null;
			}
			bool list = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
			if (type.IsArray || list)
			{
				Type element = list ? type.GetGenericArguments()[0] : type.GetElementType();
				IList items = list ? (IList)Activator.CreateInstance(type) : Array.CreateInstance(element, value.GetArrayLength());
				int i = 0;
				foreach (JsonElement item in value.EnumerateArray())
				{
					int index = i++;
					object converted = Convert(item, element, links, v => items[index] = v);
					if (list)
						items.Add(converted);
					else
						items[index] = converted;
				}
				return items;
			}
			if (type == typeof(string))
				return value.GetString();
			if (type == typeof(bool))
				return value.GetBoolean();
			if (type.IsEnum)
				return Enum.Parse(type, value.GetString());
			if (type == typeof(object))
			{
				if (value.ValueKind == JsonValueKind.String)
					return value.GetString();
				if (value.ValueKind == JsonValueKind.Number)
					return value.TryGetInt32(out int integral) ? integral : (object)(float)value.GetDouble();
				return value.GetBoolean();
			}
			if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false))
			{
				object instance = Activator.CreateInstance(type, true);
				foreach (JsonProperty field in value.EnumerateObject())
					Set(instance, field.Name, field.Value, links);
				return instance;
			}
			return System.Convert.ChangeType(value.GetDouble(), type);
		}

		/// <summary>The object at the path from the prefab root ("" the root), or with ":Class" its component of that class.</summary>
		static Object Find(GameObject root, string reference, Type type)
		{
			int colon = reference.IndexOf(':');
			string path = colon < 0 ? reference : reference.Substring(0, colon);
			Transform held = path.Length == 0 ? root.transform : root.transform.Find(path);
			Object found = null;
			if (held != null && colon < 0)
				found = type.IsAssignableFrom(typeof(GameObject)) ? held.gameObject : held.gameObject.GetComponent(type);
			else if (held != null)
				found = held.gameObject.GetComponent(reference.Substring(colon + 1));
			if (found == null || !type.IsInstanceOfType(found))
			{
				Debug.LogWarning("Prefab " + root.name + ": no " + type.Name + " at \"" + reference + "\"");
				return null;
			}
			return found;
		}
	}
}
