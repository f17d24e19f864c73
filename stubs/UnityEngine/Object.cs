// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object (name, destroy, instantiate, find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceId = 1;
		int instanceId;
		string objectName;
		internal bool destroyed;

		public Object()
		{
			instanceId = nextInstanceId++;
		}

		/// <summary>A field-by-field copy with its own instance id (Instantiate of a non-GameObject asset).</summary>
		internal Object CloneShallow()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = nextInstanceId++;
			return copy;
		}

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return instanceId;
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null)
				return false;
			return this == o;
		}

		public override string ToString()
		{
			return (name ?? "") + " (" + GetType().FullName + ")";
		}

		/// <summary>True when the reference is null or names an object that was destroyed (Unity's fake null).</summary>
		internal static bool IsDead(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aDead = IsDead(a), bDead = IsDead(b);
			if (aDead || bDead)
				return aDead && bDead;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsDead(o);
		}

		public static void Destroy(Object obj, float t)
		{
			ObjectLifecycle.Destroy(obj, t);
		}

		public static void Destroy(Object obj)
		{
			ObjectLifecycle.Destroy(obj, 0f);
		}

		public static void DestroyObject(Object obj)
		{
			ObjectLifecycle.Destroy(obj, 0f);
		}

		public static void DestroyImmediate(Object obj)
		{
			ObjectLifecycle.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			ObjectLifecycle.DontDestroyOnLoad(target);
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, null);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Cloner.Instantiate(original, parent);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Instantiate(original, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent);
		}

		/// <summary>The array is of the type asked for, as in Unity, so callers may cast it ((T[])FindObjectsOfType(typeof(T))).</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = ObjectLifecycle.FindLive(type);
			Object[] typed = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(typed);
			return typed;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return ObjectLifecycle.FindLive(typeof(T)).ConvertAll(o => (T)o).ToArray();
		}
	}
}
