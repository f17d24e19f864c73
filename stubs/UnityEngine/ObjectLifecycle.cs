// Stand-in for the Unity engine: the scene's bookkeeping (live objects, activation, destroy, find, frame phases).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class ObjectLifecycle
	{
		static readonly List<GameObject> live = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly HashSet<GameObject> keptOnLoad = new HashSet<GameObject>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();
		static int assembliesSeen;

		internal static void Register(GameObject go)
		{
			live.Add(go);
			RefreshTree(go);
		}

		internal static List<GameObject> LiveObjects()
		{
			return live.FindAll(go => !go.destroyed);
		}

		internal static List<GameObject> Roots()
		{
			return live.FindAll(go => !go.destroyed && go.transform.parent == null);
		}

		// ---- activation --------------------------------------------------------------------------

		internal static void ComponentAdded(Component component)
		{
			if (component is MonoBehaviour mb)
				RefreshBehaviour(mb);
		}

		internal static void RefreshEnabled(Behaviour behaviour)
		{
			if (behaviour is MonoBehaviour mb)
				RefreshBehaviour(mb);
		}

		/// <summary>Sends Awake (once) and OnEnable/OnDisable as the script's object and enabled flag now stand.</summary>
		static void RefreshBehaviour(MonoBehaviour mb)
		{
			GameObject go = mb.owner;
			if (mb.destroyed || go == null)
				return;
			if (go.activeState && !mb.awakened)
			{
				mb.awakened = true;
				behaviours.Add(mb);
				Messages.Lifecycle(mb, "Awake");
				if (mb.destroyed)
					return;
			}
			bool shouldBeEnabled = go.activeState && mb.enabled && mb.awakened;
			if (shouldBeEnabled == mb.enabledState)
				return;
			mb.enabledState = shouldBeEnabled;
			if (!go.activeState)
				mb.StopAllCoroutines();
			Messages.Lifecycle(mb, shouldBeEnabled ? "OnEnable" : "OnDisable");
		}

		/// <summary>Brings the object and its children up to date after a change of active flag or parent.</summary>
		internal static void RefreshTree(GameObject go)
		{
			if (go.destroyed)
				return;
			bool now = go.inScene && go.activeInHierarchy;
			if (now != go.activeState)
			{
				go.activeState = now;
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour mb)
						RefreshBehaviour(mb);
			}
			foreach (Transform child in go.transform.ChildList())
				RefreshTree(child.gameObject);
		}

		internal static void Reparented(GameObject go)
		{
			Transform parent = go.transform.parent;
			if (parent != null && parent.gameObject.inScene && !go.inScene)
				MarkLive(go);
			RefreshTree(go);
		}

		/// <summary>A built tree (a clone) enters the scene: Awake and OnEnable where active.</summary>
		internal static void MakeLive(GameObject go)
		{
			if (!go.inScene)
				MarkLive(go);
			RefreshTree(go);
		}

		static void MarkLive(GameObject go)
		{
			go.inScene = true;
			live.Add(go);
			foreach (Transform child in go.transform.ChildList())
				MarkLive(child.gameObject);
		}

		// ---- destroy -----------------------------------------------------------------------------

		internal static void Destroy(Object obj, float delay)
		{
			if (Object.IsDead(obj))
				return;
			pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		/// <summary>Destroys what Destroy asked for and whose delay is over (frame end).</summary>
		internal static void RunPendingDestroys()
		{
			foreach (KeyValuePair<Object, float> entry in pendingDestroys.ToArray())
				if (entry.Value <= Time.time)
				{
					pendingDestroys.Remove(entry);
					DestroyNow(entry.Key);
				}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsDead(obj))
				return;
			if (obj is GameObject go)
				DestroyGameObject(go);
			else if (obj is Transform)
				Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
			else if (obj is Component c)
			{
				DestroyComponent(c);
				c.owner.components.Remove(c);
			}
			else
				obj.destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			foreach (Transform child in go.transform.ChildList())
				DestroyGameObject(child.gameObject);
			if (go.destroyed)
				return;
			foreach (Component c in go.components.ToArray())
				DestroyComponent(c);
			go.transform.DetachFromParent();
			go.destroyed = true;
			go.activeState = false;
			live.Remove(go);
			keptOnLoad.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed)
				return;
			if (c is MonoBehaviour mb)
			{
				if (mb.enabledState)
				{
					mb.enabledState = false;
					Messages.Lifecycle(mb, "OnDisable");
				}
				mb.StopAllCoroutines();
				mb.CancelInvoke();
				if (mb.awakened)
					Messages.Lifecycle(mb, "OnDestroy");
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			// A child object, or a component on one, has its root kept here, where Unity accepts
			// only a root object or a component on a root.
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				keptOnLoad.Add(go.transform.root.gameObject);
		}

		/// <summary>What loading a level does to the scene: every root not kept by DontDestroyOnLoad goes.</summary>
		internal static void UnloadScene()
		{
			foreach (GameObject root in Roots())
				if (!keptOnLoad.Contains(root))
					DestroyNow(root);
		}

		/// <summary>Destroys everything and forgets all state (between tests).</summary>
		internal static void Reset()
		{
			foreach (GameObject root in Roots())
				DestroyNow(root);
			live.Clear();
			behaviours.Clear();
			keptOnLoad.Clear();
			pendingDestroys.Clear();
		}

		// ---- find --------------------------------------------------------------------------------

		internal static GameObject FindByPath(string path)
		{
			bool fromRoot = path.StartsWith("/");
			string[] parts = path.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (GameObject go in LiveObjects())
			{
				if (go.name != parts[0] || !go.activeInHierarchy || (fromRoot && go.transform.parent != null))
					continue;
				if (parts.Length == 1)
					return go;
				Transform found = go.transform.Find(parts[1]);
				if (found != null && found.gameObject.activeInHierarchy)
					return found.gameObject;
			}
			return null;
		}

		internal static List<Object> FindLive(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in LiveObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.components)
					if (!c.destroyed && type.IsInstanceOfType(c))
						found.Add(c);
			}
			return found;
		}

		internal static bool HasTypeName(Type type, string name)
		{
			return type.Name == name || type.FullName == name;
		}

		/// <summary>A class by simple or full name in any loaded assembly (the game's scripts included).</summary>
		internal static Type FindType(string name)
		{
			lock (typesByName)
			{
				Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
				if (assemblies.Length != assembliesSeen)
				{
					// an assembly loaded since: names not found before may be found now
					typesByName.Clear();
					assembliesSeen = assemblies.Length;
				}
				if (typesByName.TryGetValue(name, out Type cached))
					return cached;
				Type found = null;
				foreach (Assembly assembly in assemblies)
				{
					Type[] types;
					try
					{
						types = assembly.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = Array.FindAll(e.Types, t => t != null);
					}
					foreach (Type t in types)
						if (HasTypeName(t, name) && typeof(Object).IsAssignableFrom(t))
						{
							found = t;
							break;
						}
					if (found != null)
						break;
				}
				typesByName[name] = found;
				return found;
			}
		}

		// ---- frame phases ------------------------------------------------------------------------

		internal static MonoBehaviour[] Behaviours()
		{
			return behaviours.ToArray();
		}

		internal static void RunStarts()
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (!mb.started && mb.enabledState && !mb.destroyed)
				{
					mb.started = true;
					Messages.Lifecycle(mb, "Start");
				}
		}

		internal static void SendToEnabled(string message)
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.enabledState && mb.started && !mb.destroyed)
					Messages.Call(mb, message, null, false);
		}

		internal static void RunCoroutines(FramePhase phase)
		{
			foreach (MonoBehaviour mb in Behaviours())
				foreach (Coroutine c in mb.coroutines.ToArray())
					if (!mb.destroyed && c.IsReady(phase))
						c.Step();
		}

		internal static void RunInvocations()
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (!mb.destroyed && mb.owner.activeState && mb.invocations.Count > 0)
					mb.RunInvocations();
		}

		/// <summary>Sends an application message (OnApplicationPause...) to every live script.</summary>
		internal static void SendToAll(string message, object arg)
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (!mb.destroyed && mb.owner.activeState)
					Messages.Call(mb, message, arg, true);
		}
	}
}
