// Stand-in for the Unity engine: GameObject, a named node of the scene tree holding components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool inScene;
		internal bool activeState;
		bool activeFlag = true;
		string tagName = "Untagged";
		Transform transformComponent;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type type in components)
				AddComponent(type);
		}

		/// <summary>Builds an object in the scene (live) or an asset (a prefab: no messages until cloned).</summary>
		internal GameObject(string name, bool live)
		{
			this.name = name;
			inScene = live;
			transformComponent = (Transform)Attach(new Transform());
			if (live)
				ObjectLifecycle.Register(this);
		}

		public Transform transform
		{
			get { return transformComponent; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// This stub keeps any int as the layer. Unity accepts only layers 0..31 and logs an error
		/// for other values. Physics ray casts here test the layer with 1 &lt;&lt; layer, which C#
		/// reduces modulo 32, so a layer of 33 is tested as layer 1.
		/// </summary>
		public int layer { get; set; }

		public string tag
		{
			get { return tagName; }
			// Any string is taken as the tag here. Unity throws a UnityException when the tag is
			// not defined in the project's tag list.
			set { tagName = value; }
		}

		public bool activeSelf
		{
			get { return activeFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!activeFlag)
					return false;
				Transform parent = transformComponent.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (activeFlag == value)
				return;
			activeFlag = value;
			ObjectLifecycle.RefreshTree(this);
		}

		internal Component Attach(Component component)
		{
			component.owner = this;
			components.Add(component);
			return component;
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(required.m_Type0) == null)
				{
					AddComponent(required.m_Type0);
				}
			}
			Component component = (Component)Activator.CreateInstance(componentType, true);
			if (component is Transform t)
			{
				// a RectTransform-like replacement takes the place of the plain Transform
				t.CopyFrom(transformComponent);
				components.Remove(transformComponent);
				components.Insert(0, component);
				component.owner = this;
				transformComponent = t;
				return component;
			}
			Attach(component);
			ObjectLifecycle.ComponentAdded(component);
			return component;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(string className)
		{
			Type type = ObjectLifecycle.FindType(className);
			return type != null ? AddComponent(type) : null;
		}

		static bool Alive(Component c)
		{
			return !c.destroyed;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (Alive(c) && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (Alive(c) && c is T found)
					return found;
			return default(T);
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				if (Alive(c) && ObjectLifecycle.HasTypeName(c.GetType(), type))
					return c;
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in components)
				if (Alive(c) && type.IsInstanceOfType(c))
					found.Add(c);
			return found.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			GetComponents(found);
			return found.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in components)
				if (Alive(c) && c is T found)
					results.Add(found);
		}

		void CollectInChildren<T>(bool includeInactive, List<T> results, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in components)
				if (Alive(c) && c is T found)
				{
					results.Add(found);
					if (firstOnly)
						return;
				}
			foreach (Transform child in transformComponent.ChildList())
			{
				child.gameObject.CollectInChildren(includeInactive, results, firstOnly);
				if (firstOnly && results.Count > 0)
					return;
			}
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component[] found = GetComponentsInChildren(type, includeInactive);
			return found.Length > 0 ? found[0] : null;
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(includeInactive, found, true);
			return found.Count > 0 ? found[0] : default(T);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(includeInactive, found, false);
			return found.FindAll(c => type.IsInstanceOfType(c)).ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(includeInactive, found, false);
			return found.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			CollectInChildren(includeInactive, results, false);
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			GetComponentsInChildren(false, results);
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Messages.Send(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = Broadcast(this, methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		static bool Broadcast(GameObject go, string methodName, object parameter)
		{
			bool received = Messages.Send(go, methodName, parameter);
			foreach (Transform child in go.transformComponent.ChildList())
				received |= Broadcast(child.gameObject, methodName, parameter);
			return received;
		}

		public static GameObject Find(string name)
		{
			return ObjectLifecycle.FindByPath(name);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined simply finds nothing here and gives an empty array. Unity
			// throws a UnityException for such a tag.
			return ObjectLifecycle.LiveObjects().FindAll(go => go.tagName == tag && go.activeInHierarchy).ToArray();
		}
	}
}
