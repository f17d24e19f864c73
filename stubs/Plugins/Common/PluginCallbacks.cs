// Stand-in for the native side of the platform plug-ins: what a device's SDK answers reaches the game on a later frame (as UnitySendMessage does), never inside the call that asked.
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class PluginCallbacks : MonoBehaviour
{
	struct Pending
	{
		public float DueTime;
		public int PostedFrame;
		public Action Callback;
	}

	static PluginCallbacks s_Instance;
	static readonly List<Pending> s_Pending = new List<Pending>();

	/// <summary>Runs the callback on the next frame.</summary>
	public static void Post(Action callback)
	{
		Post(0f, callback);
	}

	/// <summary>Runs the callback on the first frame at least delaySeconds of game time from now.</summary>
	public static void Post(float delaySeconds, Action callback)
	{
		s_Pending.Add(new Pending { DueTime = Time.time + delaySeconds, PostedFrame = Time.frameCount, Callback = callback });
		if (s_Instance == null)
		{
			GameObject go = new GameObject("PluginCallbacks");
			UnityEngine.Object.DontDestroyOnLoad(go);
			s_Instance = go.AddComponent<PluginCallbacks>();
		}
	}

	/// <summary>Sends a message to the named object as the native SDKs do; nothing happens when no such object exists.</summary>
	public static void SendTo(string objectName, string methodName, string message)
	{
		GameObject target = string.IsNullOrEmpty(objectName) ? null : GameObject.Find(objectName);
		if (target != null)
		{
			target.SendMessage(methodName, message, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void Update()
	{
		// Callbacks posted while these run wait for the next frame.
		List<Action> due = new List<Action>();
		for (int i = 0; i < s_Pending.Count; i++)
		{
			if (s_Pending[i].PostedFrame < Time.frameCount && s_Pending[i].DueTime <= Time.time)
			{
				due.Add(s_Pending[i].Callback);
				s_Pending.RemoveAt(i);
				i--;
			}
		}
		foreach (Action callback in due)
		{
			callback();
		}
	}
}
