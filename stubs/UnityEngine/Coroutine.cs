// Stand-in for the Unity engine: Coroutine and the yield instructions it waits on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>The phases of a frame at which a waiting coroutine may resume.</summary>
	internal enum FramePhase
	{
		Fixed,
		Update,
		EndOfFrame
	}

	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal readonly string methodName;
		object waitingOn;
		int waitFrame;
		float resumeTime;
		internal bool done;
		readonly List<Coroutine> waiters = new List<Coroutine>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal bool Runs(IEnumerator routine)
		{
			return stack.Contains(routine);
		}

		/// <summary>Ends the coroutine; those that yielded it resume at once, as in Unity.</summary>
		internal void Stop()
		{
			if (done)
				return;
			done = true;
			owner.coroutines.Remove(this);
			foreach (Coroutine waiter in waiters.ToArray())
				if (waiter.waitingOn == this)
					waiter.Step();
			waiters.Clear();
		}

		/// <summary>True when what the coroutine waits on is over at this phase of the frame.</summary>
		internal bool IsReady(FramePhase phase)
		{
			if (done)
				return false;
			switch (waitingOn)
			{
				case WaitForEndOfFrame _:
					return phase == FramePhase.EndOfFrame;
				case WaitForSeconds _:
					return phase == FramePhase.Update && Time.time >= resumeTime;
				case Coroutine other:
					return other.done;
				case AsyncOperation operation:
					return operation.isDone;
				case WWW www:
					return www.isDone;
				default:
					return phase == FramePhase.Update && Time.frameCount > waitFrame;
			}
		}

		/// <summary>Runs the coroutine to its next yield (nested IEnumerators run inside it).</summary>
		internal void Step()
		{
			while (!done && stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (!more)
				{
					stack.Pop();
					continue;
				}
				object value = top.Current;
				if (value is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				waitingOn = value;
				waitFrame = Time.frameCount;
				if (value is WaitForSeconds wait)
					resumeTime = Time.time + wait.seconds;
				if (value is Coroutine other)
				{
					if (other.done)
						continue;
					other.waiters.Add(this);
				}
				return;
			}
			if (!done)
				Stop();
		}
	}
}
