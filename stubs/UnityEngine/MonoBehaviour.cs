// Stand-in for the Unity engine: MonoBehaviour, the base of game scripts (messages, coroutines, Invoke).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Script base whose coroutines and pending Invoke calls sit in per-script lists that the frame
	/// loop steps. A coroutine starts only on an active object and runs to its first yield at once.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awakened;
		internal bool started;
		internal bool enabledState;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal readonly List<Invocation> invocations = new List<Invocation>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Begin(routine, null);
		}

		/// <summary>Runs the routine to its first yield; as in Unity, only on an active object.</summary>
		Coroutine Begin(IEnumerator routine, string methodName)
		{
			if (owner == null || !owner.activeState)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(this, routine, methodName);
			coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = Messages.Call(this, methodName, value, true) as IEnumerator;
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Begin(routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (c.Runs(routine))
					c.Stop();
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.Stop();
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (c.methodName == methodName)
					c.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
				c.Stop();
		}

		public void CancelInvoke()
		{
			invocations.Clear();
		}

		/// <summary>Runs the Invoke calls that are due; called once a frame by the frame loop.</summary>
		internal void RunInvocations()
		{
			foreach (Invocation due in invocations.ToArray())
			{
				if (destroyed)
					return;
				if (due.dueTime > Time.time || !invocations.Contains(due))
					continue;
				if (due.repeatRate >= 0f)
					due.dueTime += due.repeatRate > 0f ? due.repeatRate : Time.deltaTime;
				else
					invocations.Remove(due);
				Messages.Call(this, due.methodName, null, false);
			}
		}
	}

	/// <summary>One pending Invoke/InvokeRepeating call.</summary>
	internal sealed class Invocation
	{
		internal readonly string methodName;
		internal float dueTime;
		internal readonly float repeatRate;

		internal Invocation(string methodName, float dueTime, float repeatRate)
		{
			this.methodName = methodName;
			this.dueTime = dueTime;
			this.repeatRate = repeatRate;
		}
	}
}
