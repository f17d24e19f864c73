// Stand-in for the Unity engine: the blank prefab Resources gives for a prefab the folder does not hold.
// It carries the MonoBehaviour named like the prefab (or the classes Resources/prefabs.txt lists for the
// name, one "Name = Class[, Class]" a line); each serialized GameObject/Component field is filled by a
// child object named after the field holding it. A placeholder is an asset: no messages until cloned.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	internal static class PrefabPlaceholder
	{
		const int MaxDepth = 3;
		static Dictionary<string, string[]> listed;
		static string listedRoot;

		internal static GameObject Build(string leaf, string path)
		{
			GameObject prefab = new GameObject(leaf, false);
			foreach (Type type in ClassesFor(leaf, path))
				AddFilled(prefab, type);
			return prefab;
		}

		/// <summary>The placeholder for an asset a bundle is asked for: only when the name names a class or a
		/// prefabs.txt entry (a bundle hands out no blank object for other names).</summary>
		internal static GameObject BuildNamed(string name)
		{
			List<Type> types = ClassesFor(name, name);
			if (types.Count == 0)
				return null;
			GameObject prefab = new GameObject(name, false);
			foreach (Type type in types)
				AddFilled(prefab, type);
			return prefab;
		}

		static List<Type> ClassesFor(string leaf, string path)
		{
			List<Type> types = new List<Type>();
			Type named = ObjectLifecycle.FindType(leaf);
			if (named != null && typeof(MonoBehaviour).IsAssignableFrom(named) && !named.IsAbstract)
			{
				types.Add(named);
				return types;
			}
			Dictionary<string, string[]> list = Listed();
			if (list.TryGetValue(path, out string[] names) || list.TryGetValue(leaf, out names))
				foreach (string name in names)
				{
					Type type = ObjectLifecycle.FindType(name);
					if (type != null && typeof(Component).IsAssignableFrom(type))
						types.Add(type);
					else
						Debug.LogWarning("prefabs.txt: no component class " + name + " for " + path);
				}
			return types;
		}

		static Dictionary<string, string[]> Listed()
		{
			if (listed != null && listedRoot == Resources.root)
				return listed;
			listed = new Dictionary<string, string[]>();
			listedRoot = Resources.root;
			string file = Path.Combine(Resources.root, "prefabs.txt");
			if (File.Exists(file))
				foreach (string line in File.ReadAllLines(file))
				{
					int eq = line.IndexOf('=');
					if (eq <= 0 || line.TrimStart().StartsWith("#"))
						continue;
					string[] classes = line.Substring(eq + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 0; i < classes.Length; i++)
						classes[i] = classes[i].Trim();
					listed[line.Substring(0, eq).Trim()] = classes;
				}
			return listed;
		}

		internal static void Forget()
		{
			listed = null;
		}

		internal static Component AddFilled(GameObject owner, Type type)
		{
			return AddFilled(owner, type, 0);
		}

		static Component AddFilled(GameObject owner, Type type, int depth)
		{
			Component component;
			try
			{
				component = owner.AddComponent(type);
			}
			catch (Exception e) when (e is MissingMethodException || e is TargetInvocationException || e is MemberAccessException)
			{
				Debug.LogWarning("Cannot build a " + type.Name + " for the placeholder " + owner.name + ": " + e.Message);
				return null;
			}
			if (depth < MaxDepth)
				FillFields(component, depth);
			return component;
		}

		internal static void FillFields(Component component, int depth, Func<FieldInfo, bool> keepNull = null)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = component.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(flags))
				{
					Type fieldType = field.FieldType;
					// Unity deserializes an array or list a prefab leaves unset as an empty one, never null.
					if ((fieldType.IsArray || (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))) && IsSerialized(field) && field.GetValue(component) == null)
						field.SetValue(component, fieldType.IsArray ? Array.CreateInstance(fieldType.GetElementType(), 0) : Activator.CreateInstance(fieldType));
					if (fieldType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(fieldType))
						continue;
					if (!IsSerialized(field) || field.GetValue(component) as Object != null || (keepNull != null && keepNull(field)))
						continue;
					Transform held = component.transform.Find(field.Name);
					GameObject child = held != null ? held.gameObject : new GameObject(field.Name, false);
					if (held == null)
						child.transform.SetParent(component.transform, false);
					if (held != null && typeof(Component).IsAssignableFrom(fieldType) && fieldType != typeof(Transform) && child.GetComponent(fieldType) != null)
						field.SetValue(component, child.GetComponent(fieldType));
					else if (fieldType == typeof(GameObject))
						field.SetValue(component, child);
					else if (fieldType == typeof(Transform))
						field.SetValue(component, child.transform);
					else if (!fieldType.IsAbstract)
						field.SetValue(component, AddFilled(child, fieldType, depth + 1));
				}
		}

		static bool IsSerialized(FieldInfo field)
		{
			if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
				return false;
			if (field.IsPublic)
				return true;
			foreach (object attribute in field.GetCustomAttributes(false))
				if (attribute.GetType().Name == "SerializeField")
					return true;
			return false;
		}

		/// <summary>A blank instance of an art type (texture, clip, material, font...): missing art is blank.</summary>
		internal static Object Blank(Type type)
		{
			if (type.IsAbstract)
				return null;
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return (Object)Activator.CreateInstance(type, true);
			foreach (ConstructorInfo ctor in type.GetConstructors())
			{
				ParameterInfo[] parameters = ctor.GetParameters();
				if (Array.TrueForAll(parameters, p => p.ParameterType == typeof(int)))
				{
					object[] sizes = new object[parameters.Length];
					for (int i = 0; i < sizes.Length; i++)
						sizes[i] = 2;
					return (Object)ctor.Invoke(sizes);
				}
			}
			return null;
		}
	}
}
