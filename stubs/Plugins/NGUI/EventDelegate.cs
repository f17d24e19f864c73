// Stand-in for the NGUI plug-in: EventDelegate, a callback named by target + method name (or a C# delegate),
// with the method's parameters bound in a Parameter array (each a value), and the list helpers NGUI runs its
// events through.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[Serializable]
	public class Parameter
	{
		public Type expectedType = typeof(void);

		public Parameter() { }
		public Parameter(object val) { value = val; }

		public object value;
	}

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[SerializeField] Parameter[] mParameters;
	[NonSerialized] Callback mCallback;
	[NonSerialized] MethodInfo mMethod;
	public bool oneShot;

	public EventDelegate() { }
	public EventDelegate(Callback call) { Set(call); }
	public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

	public MonoBehaviour target
	{
		get { return mTarget; }
		set { mTarget = value; mCallback = null; mMethod = null; mParameters = null; }
	}

	public string methodName
	{
		get { return mMethodName; }
		set { mMethodName = value; mCallback = null; mMethod = null; mParameters = null; }
	}

	/// <summary>The bound arguments, one per parameter of the named method (made when first read).</summary>
	public Parameter[] parameters
	{
		get
		{
			if (mParameters == null) Cache();
			return mParameters;
		}
	}

	public bool isValid { get { return mCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); } }

	void Set(Callback call)
	{
		mCallback = call;
		if (call != null)
		{
			mTarget = call.Target as MonoBehaviour;
			mMethodName = call.Method.Name;
		}
		mParameters = new Parameter[0];
	}

	void Set(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
		mCallback = null;
		mMethod = null;
		mParameters = null;
	}

	void Cache()
	{
		mMethod = null;
		if (mCallback != null) { if (mParameters == null) mParameters = new Parameter[0]; return; }
		if (mTarget != null && !string.IsNullOrEmpty(mMethodName))
		{
			// Overloads: the one taking as many arguments as are bound, else the one taking none, else the first.
			int wanted = mParameters != null ? mParameters.Length : 0;
			MethodInfo first = null, none = null;
			for (Type t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
			{
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (mi.Name != mMethodName || mi.IsGenericMethodDefinition) continue;
					int n = mi.GetParameters().Length;
					if (first == null) first = mi;
					if (n == 0 && none == null) none = mi;
					if (n == wanted && wanted > 0) { mMethod = mi; break; }
				}
			}
			if (mMethod == null) mMethod = none ?? first;
		}
		ParameterInfo[] info = mMethod != null ? mMethod.GetParameters() : new ParameterInfo[0];
		Parameter[] ps = new Parameter[info.Length];
		for (int i = 0; i < info.Length; i++)
		{
			ps[i] = (mParameters != null && i < mParameters.Length && mParameters[i] != null) ? mParameters[i] : new Parameter();
			ps[i].expectedType = info[i].ParameterType;
		}
		mParameters = ps;
	}

	/// <summary>Calls the delegate or the named method on the target with the bound parameter values.</summary>
	public bool Execute()
	{
		if (mCallback != null)
		{
			mCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
		if (mMethod == null || mParameters == null) Cache();
		if (mMethod == null)
		{
			Debug.LogError("EventDelegate: " + mTarget.GetType() + " has no method " + mMethodName);
			return false;
		}
		object[] args = new object[mParameters.Length];
		for (int i = 0; i < args.Length; i++)
		{
			object v = mParameters[i] != null ? mParameters[i].value : null;
			if (v == null && mParameters[i] != null && mParameters[i].expectedType.IsValueType && mParameters[i].expectedType != typeof(void))
				v = Activator.CreateInstance(mParameters[i].expectedType);
			args[i] = v;
		}
		try
		{
			mMethod.Invoke(mTarget, args);
		}
		catch (TargetInvocationException e)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		return true;
	}

	/// <summary>Runs every valid delegate of the list; one-shot ones are removed after running.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Execute();
				if (i >= list.Count) break;
				if (list[i] != del) continue;
				if (del.oneShot)
				{
					list.RemoveAt(i);
					continue;
				}
			}
			++i;
		}
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		foreach (EventDelegate d in list)
			if (d != null && d.mCallback == callback) return d;
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev) { Add(list, ev, ev.oneShot); }

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null) return;
		if (list.Contains(ev)) return;
		ev.oneShot = oneShot;
		list.Add(ev);
	}
}
