using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// The small UI animations the screens share. Fades and scale effects drive the object's NGUI
/// TweenAlpha / TweenScale (added when missing, reused otherwise), moves use iTween. Where a
/// completion target and message are given, the message is sent to the target when the effect
/// ends, as iTween does with "oncomplete".
/// </summary>
public static class TweenUtil
{
	private const float POP_IN_DURATION = 0.2f;
	private const float POP_IN_START_SCALE = 0.01f;

	// The size each scaled object rests at, kept while its effect runs (dropped with the tween).
	private static readonly ConditionalWeakTable<TweenScale, StrongBox<Vector3>> restingScales = new ConditionalWeakTable<TweenScale, StrongBox<Vector3>>();

	/// <summary>
	/// Shows go and fades it from transparent to opaque over duration seconds, after delay.
	/// </summary>
	public static void FadeIn(GameObject go, float duration = 0.25f, float delay = 0f, EventDelegate.Callback onFinished = null)
	{
		go.SetActive(true);
		Fade(go, 0f, 1f, duration, delay, onFinished);
	}

	/// <summary>
	/// Fades go from opaque to transparent over duration seconds, after delay. The object stays
	/// active.
	/// </summary>
	public static void FadeOut(GameObject go, float duration = 0.25f, float delay = 0f, EventDelegate.Callback onFinished = null)
	{
		Fade(go, 1f, 0f, duration, delay, onFinished);
	}

	private static void Fade(GameObject go, float from, float to, float duration, float delay, EventDelegate.Callback onFinished)
	{
		TweenAlpha tween = go.GetComponent<TweenAlpha>();
		if (tween == null)
		{
			tween = go.AddComponent<TweenAlpha>();
		}
		tween.onFinished.Clear();
		tween.from = from;
		tween.to = to;
		tween.duration = duration;
		tween.delay = delay;
		if (onFinished != null)
		{
			EventDelegate.Add(tween.onFinished, onFinished, true);
		}
		tween.ResetToBeginning();
		tween.PlayForward();
	}

	/// <summary>
	/// Moves go to a local position over duration seconds, after delay.
	/// </summary>
	public static void Move(GameObject go, Vector3 localPosition, float duration, iTween.EaseType easeType = iTween.EaseType.easeOutQuad, float delay = 0f, GameObject onCompleteTarget = null, string onComplete = null)
	{
		Hashtable args = iTween.Hash("position", localPosition, "islocal", true, "time", duration, "delay", delay, "easetype", easeType);
		if (!string.IsNullOrEmpty(onComplete))
		{
			args["oncomplete"] = onComplete;
			args["oncompletetarget"] = onCompleteTarget != null ? onCompleteTarget : go;
		}
		iTween.MoveTo(go, args);
	}

	/// <summary>
	/// Grows go to scale times its size and back, the whole pulse taking duration seconds after
	/// delay. A text given is put on go's label as the pulse starts.
	/// </summary>
	public static void Pulse(GameObject go, float scale = 1.2f, float duration = 0.25f, float delay = 0f, string text = null, GameObject onCompleteTarget = null, string onComplete = null)
	{
		TweenScale tween = PrepareScale(go);
		Vector3 baseScale = tween.from;
		tween.to = baseScale * scale;
		tween.duration = duration / 2f;
		tween.delay = delay;
		// One-shot handlers: a tween keeps its other finish handlers for the next time it ends.
		EventDelegate.Add(tween.onFinished, delegate
		{
			// Half way: shrink back, then report the end.
			tween.delay = 0f;
			EventDelegate.Add(tween.onFinished, delegate
			{
				SendComplete(onCompleteTarget, onComplete);
			}, true);
			tween.PlayReverse();
		}, true);
		tween.ResetToBeginning();
		tween.PlayForward();
		if (text != null)
		{
			if (delay > 0f)
			{
				ServiceLocator.CoroutineEngine.SetTimeout(delay, delegate { SetLabelText(go, text); });
			}
			else
			{
				SetLabelText(go, text);
			}
		}
	}

	/// <summary>
	/// Shows go at scale times its size and slams it down to its size over duration seconds,
	/// after delay.
	/// </summary>
	public static void Slam(GameObject go, float scale, float duration, float delay = 0f, GameObject onCompleteTarget = null, string onComplete = null)
	{
		go.SetActive(true);
		TweenScale tween = PrepareScale(go);
		Vector3 baseScale = tween.from;
		tween.from = baseScale * scale;
		tween.to = baseScale;
		tween.duration = duration;
		tween.delay = delay;
		EventDelegate.Add(tween.onFinished, delegate
		{
			SendComplete(onCompleteTarget, onComplete);
		}, true);
		tween.ResetToBeginning();
		tween.PlayForward();
	}

	/// <summary>
	/// Shows go growing from nothing to its size, after delay.
	/// </summary>
	public static void PopIn(GameObject go, float delay)
	{
		Slam(go, POP_IN_START_SCALE, POP_IN_DURATION, delay);
	}

	/// <summary>
	/// The object's TweenScale, stopped, with "from" and "to" holding the object's resting size:
	/// the size it had before a scale effect that is still running, else its current size.
	/// </summary>
	private static TweenScale PrepareScale(GameObject go)
	{
		TweenScale tween = go.GetComponent<TweenScale>();
		Vector3 restingScale = go.transform.localScale;
		StrongBox<Vector3> recorded;
		if (tween == null)
		{
			tween = go.AddComponent<TweenScale>();
		}
		else if (tween.enabled && restingScales.TryGetValue(tween, out recorded))
		{
			restingScale = recorded.Value;
		}
		restingScales.Remove(tween);
		restingScales.Add(tween, new StrongBox<Vector3>(restingScale));
		tween.enabled = false;
		tween.onFinished.Clear();
		tween.from = restingScale;
		tween.to = restingScale;
		return tween;
	}

	private static void SetLabelText(GameObject go, string text)
	{
		UILabel label = go.GetComponent<UILabel>();
		if (label != null)
		{
			label.text = text;
		}
	}

	private static void SendComplete(GameObject target, string message)
	{
		if (target != null && !string.IsNullOrEmpty(message))
		{
			target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		}
	}
}
