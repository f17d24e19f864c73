using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A queue of timed UI steps played one after another once Start is called: callbacks, pauses,
/// objects shown, moved or pulsed, and small flyup texts. Delay is waited before the first step,
/// Interval after each step (a pause waits only its own time), and PostDelay after the last one,
/// before OnCompleteCallback runs. A pulse takes its own duration before the interval starts; a
/// move or a flyup runs on while the queue goes on (follow it with a pause to wait for it).
/// The steps run on ServiceLocator.CoroutineEngine in game time.
/// </summary>
public class PumpQueue
{
	public float Delay;
	public float Interval;
	public float PostDelay;
	public TimeoutHandler OnCompleteCallback;

	/// <summary>
	/// Set once every step has run (or by a caller that skipped the rest).
	/// </summary>
	public bool IsComplete;

	private const float DEFAULT_FLYUP_OFFSET = 100f;

	private delegate float Step();

	private readonly List<Step> steps = new List<Step>();
	private bool running;
	// Each Start gets a new run number; a run whose number is no longer current stops at its next
	// step, which is how Stop and Destroy end it.
	private int runNumber;

	/// <summary>
	/// Runs callback. With an owner given, the callback is skipped if the owner has been destroyed
	/// by then.
	/// </summary>
	public void AddCallback(TimeoutHandler callback, GameObject owner = null)
	{
		bool hasOwner = owner != null;
		steps.Add(delegate
		{
			if (callback != null && (!hasOwner || owner != null))
			{
				callback();
			}
			return Interval;
		});
	}

	/// <summary>
	/// Waits seconds (instead of the interval).
	/// </summary>
	public void AddPause(float seconds)
	{
		steps.Add(delegate
		{
			return seconds;
		});
	}

	/// <summary>
	/// Shows go, popping it in.
	/// </summary>
	public void AddShow(GameObject go)
	{
		steps.Add(delegate
		{
			if (go != null)
			{
				TweenUtil.PopIn(go, 0f);
			}
			return Interval;
		});
	}

	/// <summary>
	/// Starts moving go to a local position over duration seconds; the queue does not wait for it.
	/// </summary>
	public void AddMove(GameObject go, Vector3 localPosition, float duration)
	{
		steps.Add(delegate
		{
			if (go != null)
			{
				TweenUtil.Move(go, localPosition, duration);
			}
			return Interval;
		});
	}

	/// <summary>
	/// Slides a HUD's header up and its footer down by distance over duration seconds, waits for
	/// the slide, then hides both.
	/// </summary>
	public void AddSlideOut(GameObject header, GameObject footer, float distance, float duration)
	{
		AddMove(header, header.transform.localPosition + new Vector3(0f, distance, 0f), duration);
		AddMove(footer, footer.transform.localPosition + new Vector3(0f, -distance, 0f), duration);
		AddPause(duration);
		AddCallback(delegate
		{
			header.SetActive(false);
			footer.SetActive(false);
		});
	}

	/// <summary>
	/// Pulses go to scale times its size over duration seconds, putting text on its label as the
	/// pulse starts; the queue waits for the pulse.
	/// </summary>
	public void AddPulse(GameObject go, float scale, float duration, string text = null)
	{
		steps.Add(delegate
		{
			if (go == null)
			{
				return Interval;
			}
			TweenUtil.Pulse(go, scale, duration, 0f, text);
			return duration + Interval;
		});
	}

	/// <summary>
	/// Shows a small text rising from position under parent by offset units, at the given scale.
	/// A color left at its default shows white.
	/// </summary>
	public void AddMiniFlyupText(string text, GameObject parent, Vector3 position = default(Vector3), Color color = default(Color), float offset = DEFAULT_FLYUP_OFFSET, float scale = 1f)
	{
		steps.Add(delegate
		{
			if (parent != null)
			{
				Color shown = color == default(Color) ? Color.white : color;
				ServiceLocator.UIManager.ShowMiniFlyupText(text, shown, parent, position, offset, scale);
			}
			return Interval;
		});
	}

	/// <summary>
	/// Plays the queued steps. Steps added while it plays are played too.
	/// </summary>
	public void Start()
	{
		if (running)
		{
			return;
		}
		running = true;
		IsComplete = false;
		runNumber++;
		ServiceLocator.CoroutineEngine.StartCoroutine(Run(runNumber));
	}

	/// <summary>
	/// Stops playing; steps not played yet stay queued and OnCompleteCallback is not run.
	/// </summary>
	public void Stop()
	{
		running = false;
		runNumber++;
	}

	/// <summary>
	/// Stops playing and drops every queued step and the completion callback.
	/// </summary>
	public void Destroy()
	{
		Stop();
		steps.Clear();
		OnCompleteCallback = null;
	}

	private IEnumerator Run(int run)
	{
		if (Delay > 0f)
		{
			yield return new WaitForSeconds(Delay);
		}
		while (run == runNumber && steps.Count > 0)
		{
			Step step = steps[0];
			steps.RemoveAt(0);
			float wait = step();
			if (wait > 0f && run == runNumber)
			{
				yield return new WaitForSeconds(wait);
			}
		}
		if (run != runNumber)
		{
			yield break;
		}
		if (PostDelay > 0f)
		{
			yield return new WaitForSeconds(PostDelay);
			if (run != runNumber)
			{
				yield break;
			}
		}
		running = false;
		IsComplete = true;
		if (OnCompleteCallback != null)
		{
			OnCompleteCallback();
		}
	}
}
