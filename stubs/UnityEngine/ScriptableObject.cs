// Stand-in for the Unity engine: ScriptableObject, a script-defined asset outside the scene.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			Messages.Call(instance, "Awake", null, false);
			Messages.Call(instance, "OnEnable", null, false);
			return instance;
		}

		public static ScriptableObject CreateInstance(string className)
		{
			Type type = ObjectLifecycle.FindType(className);
			// Unknown names give null silently here; Unity also logs a warning.
			return type != null ? CreateInstance(type) : null;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}
	}
}
