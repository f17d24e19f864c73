// Stand-in for the Unity engine: Instantiate, the deep copy of a GameObject tree with its components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Instantiate(Object original, Transform parent)
		{
			if (Object.IsDead(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = original.CloneShallow();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CopyTree(source, map);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component c && c.GetType() != typeof(Transform))
					CopyFields(c, (Component)pair.Value, map);
			clone.name = source.name + "(Clone)";
			if (parent != null)
				clone.transform.SetParent(parent, false);
			ObjectLifecycle.MakeLive(clone);
			return map[original];
		}

		/// <summary>New, not yet live objects and components mirroring the tree; fields are copied afterwards.</summary>
		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, false);
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.hideFlags = source.hideFlags;
			if (!source.activeSelf)
				copy.SetActive(false);
			map[source] = copy;
			foreach (Component c in source.components)
			{
				if (c.destroyed)
					continue;
				Component target;
				if (c is Transform t)
				{
					if (c.GetType() != typeof(Transform))
						copy.AddComponent(c.GetType());
					target = copy.transform;
					target.hideFlags = t.hideFlags;
					copy.transform.localPosition = t.localPosition;
					copy.transform.localRotation = t.localRotation;
					copy.transform.localScale = t.localScale;
				}
				else
					target = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
				map[c] = target;
			}
			foreach (Transform child in source.transform.ChildList())
				CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
			return copy;
		}

		static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
		{
			target.hideFlags = source.hideFlags;
			if (source is Behaviour b)
				((Behaviour)target).enabled = b.enabled;
			for (Type t = source.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
			{
				bool standIn = t.Assembly == typeof(Object).Assembly || t.Assembly.GetName().Name == "Plugins";
				foreach (FieldInfo field in t.GetFields(Fields))
					if (standIn ? IsCopied(field) : IsSerialized(field))
						field.SetValue(target, CopyValue(field.GetValue(source), map, 0));
			}
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object);
		}

		/// <summary>The stand-ins' own components (engine, plug-ins) keep all their state of a copyable type.</summary>
		static bool IsCopied(FieldInfo field)
		{
			return !field.IsInitOnly && IsSerializableType(field.FieldType);
		}

		/// <summary>Unity copies only the serialized fields of scripts: public or [SerializeField], of a type it serializes.</summary>
		static bool IsSerialized(FieldInfo field)
		{
			if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
				return false;
			bool marked = false;
			foreach (object attribute in field.GetCustomAttributes(false))
				if (attribute.GetType().Name == "SerializeField")
					marked = true;
			return (field.IsPublic || marked) && IsSerializableType(field.FieldType);
		}

		static bool IsSerializableType(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string))
				return true;
			if (typeof(Object).IsAssignableFrom(type))
				return true;
			// Arrays and lists whose elements are themselves arrays or lists pass this check here;
			// Unity does not serialize such nested containers, so its clone keeps its own initial
			// value for them.
			if (type.IsArray)
				return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType());
			if (type.IsGenericType)
				return type.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(type.GetGenericArguments()[0]);
			if (type.Assembly == typeof(Object).Assembly && type.IsValueType)
				return true;
			return type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(type);
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			// A null list, array or [Serializable] class value stays null in the copy here;
			// Unity's serializer gives the clone an empty list or array, or a new default
			// instance, instead.
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
				return value;
			if (value is Object o)
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			if (depth > 7)
				return value;
			if (value is Array array)
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					copy.Add(CopyValue(item, map, depth + 1));
				return copy;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && !type.IsValueType && !typeof(Delegate).IsAssignableFrom(type))
			{
				// a new instance with the serialized fields copied: [NonSerialized] state (a cache) keeps its default
				object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
				// Every field of the nested class is copied here, private fields without
				// [SerializeField] included; Unity copies only the public and [SerializeField]
				// fields of such a class.
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo field in t.GetFields(Fields))
						if (!field.IsDefined(typeof(NonSerializedAttribute), false))
							field.SetValue(copy, CopyValue(field.GetValue(value), map, depth + 1));
				return copy;
			}
			return value;
		}
	}
}
