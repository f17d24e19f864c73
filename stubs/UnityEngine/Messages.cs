// Stand-in for the Unity engine: finding and calling script messages (Awake, Update, SendMessage...) by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>The instance method of that name the script or one of its base classes declares, public or not.</summary>
		internal static MethodInfo Find(Type type, string name)
		{
			lock (cache)
			{
				if (cache.TryGetValue((type, name), out MethodInfo found))
					return found;
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				for (Type t = type; t != null && found == null; t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(flags))
						if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
						{
							if (found == null || m.GetParameters().Length == 0)
								found = m;
						}
				cache[(type, name)] = found;
				return found;
			}
		}

		internal static bool Has(Component target, string name)
		{
			return Find(target.GetType(), name) != null;
		}

		/// <summary>Calls the message if the script has it; an exception it throws is logged, as Unity does.</summary>
		internal static object Call(Object target, string name, object arg, bool useArg)
		{
			MethodInfo method = Find(target.GetType(), name);
			if (method == null)
				return null;
			ParameterInfo[] parameters = method.GetParameters();
			if (parameters.Length == 1 && !useArg)
				return null;
			object[] args = null;
			if (parameters.Length == 1)
			{
				Type p = parameters[0].ParameterType;
				object value = arg;
				if (value == null && p.IsValueType)
					value = Activator.CreateInstance(p);
				args = new object[] { value };
			}
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		/// <summary>A lifecycle message: Start (and others) may be coroutines, which then run as such.</summary>
		internal static void Lifecycle(MonoBehaviour target, string name)
		{
			if (Find(target.GetType(), name) == null)
				return;
			if (Call(target, name, null, false) is IEnumerator routine && !target.destroyed)
				target.StartCoroutine(routine);
		}

		/// <summary>SendMessage to every script of an active GameObject; true when one had the method.</summary>
		internal static bool Send(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy)
				return false;
			bool received = false;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed && Has(mb, name))
				{
					received = true;
					if (Call(mb, name, value, true) is IEnumerator routine)
						mb.StartCoroutine(routine);
				}
			return received;
		}
	}
}
