// Stand-in for the iTween plug-in: each tween is an iTween component added to its target that, after its delay,
// moves / rotates / scales / shakes the transform (or computes a value and sends it to the onupdate method) over
// frame time with the ease type, then sends oncomplete to oncompletetarget (SendMessage). Argument keys are read
// case-insensitively, as iTween does. This project's iTween also has "fixed" tweens that the game steps itself
// (Fixed, ManualTweenDelay, DoFixedUpdate, SetArguments, DoLateUpdate) and DelayedCall.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInQuart, easeOutQuart,
		easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint, easeInSine, easeOutSine, easeInOutSine, easeInExpo,
		easeOutExpo, easeInOutExpo, easeInCirc, easeOutCirc, easeInOutCirc, linear, spring, bounce, easeInBounce,
		easeOutBounce, easeInOutBounce, easeInBack, easeOutBack, easeInOutBack, elastic, easeInElastic, easeOutElastic,
		easeInOutElastic, punch
	}

	/// <summary>The arguments of every running tween (each holds "target", "type", "method" and "id").</summary>
	public static List<Hashtable> tweens = new List<Hashtable>();

	public string type;
	public EaseType easeType = EaseType.easeOutExpo;
	public float time = 1f, delay;
	public bool isRunning;
	public string _name;

	/// <summary>Stepped by the game (ManualTweenDelay + DoFixedUpdate) rather than by frame time ("fixed" argument).</summary>
	public bool Fixed;

	Hashtable tweenArguments;
	float runningTime, percentage, delayLeft, lastManualDelta;
	bool started, isLocal, completed;
	object fromValue, toValue;
	Vector3 shakeOrigin, shakeAmount;
	Transform mTrans;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0)
		{
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}
		for (int i = 0; i < args.Length - 1; i += 2) h.Add(args[i], args[i + 1]);
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", "to"); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", "to"); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value", "to"); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, "shake", "position"); }

	/// <summary>Sends the method to the target after the delay (a tween that only waits).</summary>
	public static void DelayedCall(GameObject target, float delay, string method)
	{
		Launch(target, Hash("time", 0f, "delay", delay, "oncomplete", method, "oncompletetarget", target), "delayed", "call");
	}

	static Hashtable CleanArgs(Hashtable args)
	{
		Hashtable clean = new Hashtable(args.Count);
		foreach (DictionaryEntry e in args)
		{
			object v = e.Value;
			if (v is int || v is double || v is long || v is decimal) v = Convert.ToSingle(v);
			clean[e.Key.ToString().ToLowerInvariant()] = v;
		}
		return clean;
	}

	static void Launch(GameObject target, Hashtable args, string type, string method)
	{
		if (target == null) return;
		args = CleanArgs(args ?? new Hashtable());
		if (!args.Contains("id")) args["id"] = Guid.NewGuid().ToString();
		args["target"] = target;
		args["type"] = type;
		args["method"] = method;
		tweens.Insert(0, args);
		iTween t = target.AddComponent<iTween>();
		if (t.tweenArguments == null) t.Setup(args);
	}

	void Setup(Hashtable args)
	{
		if (args == null) return;
		mTrans = transform;
		SetArguments(args);
		delayLeft = delay;
		ConflictCheck();
	}

	/// <summary>Takes the arguments (again) into the tween.</summary>
	public void SetArguments(Hashtable args)
	{
		tweenArguments = args;
		type = (string)args["type"];
		_name = args.Contains("name") ? (string)args["name"] : null;
		// A "speed" argument is not read here; iTween derives the time from it when it is given.
		time = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
		delay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		isLocal = args.Contains("islocal") && (bool)args["islocal"];
		Fixed = args.Contains("fixed") && (bool)args["fixed"];
		if (args.Contains("easetype"))
		{
			object et = args["easetype"];
			easeType = et is EaseType ? (EaseType)et : (EaseType)Enum.Parse(typeof(EaseType), et.ToString(), true);
		}
		else easeType = EaseType.easeOutExpo;
	}

	/// <summary>A new move/rotate/scale/shake tween replaces the running ones of the same kind on the object.</summary>
	void ConflictCheck()
	{
		// Here the check runs at launch and drops every unfinished tween of the same type, delayed
		// ones included, whatever their method. iTween checks when the tween starts, looks only at
		// running tweens, and drops the new tween instead when both have the same arguments.
		if (type == "value" || type == "delayed") return;
		foreach (iTween other in GetComponents<iTween>())
		{
			if (other == this || other.completed || other.type != type) continue;
			other.Dispose();
		}
	}

	void Awake()
	{
		mTrans = transform;
	}

	void Update()
	{
		if (tweenArguments == null || Fixed || completed) return;
		// Time.deltaTime is always used, so "ignoretimescale" has no effect here; iTween steps
		// such tweens by real time.
		Step(Time.deltaTime);
	}

	void Step(float dt)
	{
		if (!started)
		{
			if (delayLeft > 0f)
			{
				delayLeft -= dt;
				if (delayLeft > 0f) return;
				dt = -delayLeft;
				delayLeft = 0f;
			}
			TweenStart();
			if (completed) return;
		}
		runningTime += dt;
		percentage = time > 0f ? Mathf.Clamp01(runningTime / time) : 1f;
		if (runningTime < time) TweenUpdate();
		else TweenComplete();
	}

	/// <summary>Counts the delay down by the game's own step (for fixed tweens).</summary>
	public void ManualTweenDelay(float deltaTime)
	{
		lastManualDelta = deltaTime;
		if (!started && delayLeft > 0f) delayLeft -= deltaTime;
	}

	/// <summary>Advances a fixed tween by the step given to ManualTweenDelay.</summary>
	public void DoFixedUpdate()
	{
		if (tweenArguments == null || completed) return;
		if (!started && delayLeft > 0f) return;
		Step(lastManualDelta > 0f ? lastManualDelta : Time.fixedDeltaTime);
	}

	/// <summary>The late-frame part of a fixed tween: a move with a "looktarget" turns toward it.</summary>
	public void DoLateUpdate()
	{
		if (!isRunning || tweenArguments == null || !tweenArguments.Contains("looktarget")) return;
		object lt = tweenArguments["looktarget"];
		// The transform snaps to face the look target on each late frame here; iTween turns it
		// over "looktime" and honours "axis".
		if (lt is Transform) mTrans.LookAt((Transform)lt);
		else if (lt is Vector3) mTrans.LookAt((Vector3)lt);
	}

	void LateUpdate()
	{
		if (!Fixed) DoLateUpdate();
	}

	object Arg(string key) { return tweenArguments.Contains(key) ? tweenArguments[key] : null; }

	Vector3 CurrentPosition() { return isLocal ? mTrans.localPosition : mTrans.position; }

	// Where a tween heads: the matching vector of a Transform, a Vector3, or the start with
	// whichever of "x", "y" and "z" the arguments give.
	Vector3 Target(object target, Vector3 start, Func<Transform, Vector3> ofTransform)
	{
		if (target is Transform) return ofTransform((Transform)target);
		if (target is Vector3) return (Vector3)target;
		return WithAxes(start);
	}

	Vector3 WithAxes(Vector3 v)
	{
		if (Arg("x") != null) v.x = Convert.ToSingle(Arg("x"));
		if (Arg("y") != null) v.y = Convert.ToSingle(Arg("y"));
		if (Arg("z") != null) v.z = Convert.ToSingle(Arg("z"));
		return v;
	}

	/// <summary>
	/// No "onstart" callback is sent here, unlike iTween, which sends it as the tween starts.
	/// </summary>
	void TweenStart()
	{
		started = true;
		isRunning = true;
		switch (type)
		{
			case "move":
			{
				Vector3 from = CurrentPosition();
				fromValue = from;
				toValue = Target(Arg("position"), from, t => isLocal ? t.localPosition : t.position);
				break;
			}
			case "rotate":
			{
				Vector3 from = isLocal ? mTrans.localEulerAngles : mTrans.eulerAngles;
				Vector3 to = Target(Arg("rotation"), from, t => isLocal ? t.localEulerAngles : t.eulerAngles);
				// Turn the short way round, as iTween does.
				to = new Vector3(ShortAngle(from.x, to.x), ShortAngle(from.y, to.y), ShortAngle(from.z, to.z));
				fromValue = from;
				toValue = to;
				break;
			}
			case "scale":
			{
				Vector3 from = mTrans.localScale;
				fromValue = from;
				toValue = Target(Arg("scale"), from, t => t.localScale);
				break;
			}
			case "shake":
			{
				shakeOrigin = CurrentPosition();
				object a = Arg("amount");
				shakeAmount = a is Vector3 ? (Vector3)a : WithAxes(Vector3.zero);
				break;
			}
			case "value":
				fromValue = Arg("from");
				toValue = Arg("to");
				break;
		}
		if (time <= 0f) TweenComplete();
	}

	static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
	static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t); }
	static Color Lerp(Color a, Color b, float t) { return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t); }

	static float ShortAngle(float from, float to)
	{
		float d = (to - from + 180f) % 360f;
		if (d < 0f) d += 360f;
		d -= 180f;
		return from + d;
	}

	float Eased(float t)
	{
		return Ease(easeType, 0f, 1f, t);
	}

	object ValueAt(float t)
	{
		if (fromValue is float && toValue is float) return Lerp((float)fromValue, (float)toValue, t);
		if (fromValue is Vector3 && toValue is Vector3) return Lerp((Vector3)fromValue, (Vector3)toValue, t);
		if (fromValue is Color && toValue is Color) return Lerp((Color)fromValue, (Color)toValue, t);
		// Only float, Vector3 and Color values are interpolated here; iTween's ValueTo also
		// handles Vector2 and Rect, which here jump straight to the end value.
		return toValue;
	}

	void Apply()
	{
		float e = Eased(percentage);
		switch (type)
		{
			case "move":
			{
				Vector3 p = Lerp((Vector3)fromValue, (Vector3)toValue, e);
				if (isLocal) mTrans.localPosition = p; else mTrans.position = p;
				break;
			}
			case "rotate":
			{
				Vector3 r = Lerp((Vector3)fromValue, (Vector3)toValue, e);
				if (isLocal) mTrans.localEulerAngles = r; else mTrans.eulerAngles = r;
				break;
			}
			case "scale":
				mTrans.localScale = Lerp((Vector3)fromValue, (Vector3)toValue, e);
				break;
			case "shake":
			{
				Vector3 p = shakeOrigin;
				if (percentage < 1f)
				{
					float damp = 1f - percentage;
					p += new Vector3(UnityEngine.Random.Range(-shakeAmount.x, shakeAmount.x), UnityEngine.Random.Range(-shakeAmount.y, shakeAmount.y), UnityEngine.Random.Range(-shakeAmount.z, shakeAmount.z)) * damp;
				}
				if (isLocal) mTrans.localPosition = p; else mTrans.position = p;
				break;
			}
		}
	}

	void TweenUpdate()
	{
		Apply();
		CallBack("onupdate");
	}

	/// <summary>
	/// "looptype" is not read: every tween ends here once, where iTween restarts loop and pingPong
	/// tweens.
	/// </summary>
	void TweenComplete()
	{
		isRunning = false;
		percentage = 1f;
		Apply();
		if (type == "value") CallBack("onupdate");
		Dispose();
		CallBack("oncomplete");
	}

	void CallBack(string key)
	{
		if (tweenArguments == null || !tweenArguments.Contains(key)) return;
		GameObject target = tweenArguments[key + "target"] as GameObject;
		if (tweenArguments.Contains(key + "target") && target == null) return;
		if (target == null) target = gameObject;
		if (target == null) return;
		object param = (key == "onupdate" && type == "value") ? ValueAt(Eased(percentage)) : tweenArguments[key + "params"];
		string cb = tweenArguments[key] as string;
		// A callback that is not a string is skipped silently here; iTween logs an error for it.
		if (cb == null) return;
		if (param != null) target.SendMessage(cb, param, SendMessageOptions.DontRequireReceiver);
		else target.SendMessage(cb, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>Ends the tween where it is and removes it.</summary>
	void Dispose()
	{
		completed = true;
		isRunning = false;
		if (tweenArguments != null) tweens.Remove(tweenArguments);
		Destroy(this);
	}

	void OnDestroy()
	{
		if (tweenArguments != null) tweens.Remove(tweenArguments);
	}

	public static void Stop(GameObject target)
	{
		if (target == null) return;
		foreach (iTween t in target.GetComponents<iTween>()) t.Dispose();
	}

	public static void StopByName(string name)
	{
		foreach (Hashtable h in tweens.ToArray())
			if (h.Contains("name") && (string)h["name"] == name) StopTween(h);
	}

	public static void StopByName(GameObject target, string name)
	{
		if (target == null) return;
		foreach (iTween t in target.GetComponents<iTween>())
			if (t._name == name) t.Dispose();
	}

	static void StopTween(Hashtable h)
	{
		GameObject go = h["target"] as GameObject;
		tweens.Remove(h);
		if (go == null) return;
		foreach (iTween t in go.GetComponents<iTween>())
			if (t.tweenArguments == h) t.Dispose();
	}

	/// <summary>The eased value between start and end at t (0..1), for the ease type.</summary>
	public static float Ease(EaseType ease, float start, float end, float t)
	{
		float c = end - start;
		switch (ease)
		{
			case EaseType.linear: return start + c * t;
			case EaseType.easeInQuad: return start + c * t * t;
			case EaseType.easeOutQuad: return start - c * t * (t - 2f);
			case EaseType.easeInOutQuad: t *= 2f; if (t < 1f) return start + c / 2f * t * t; t--; return start - c / 2f * (t * (t - 2f) - 1f);
			case EaseType.easeInCubic: return start + c * t * t * t;
			case EaseType.easeOutCubic: t--; return start + c * (t * t * t + 1f);
			case EaseType.easeInOutCubic: t *= 2f; if (t < 1f) return start + c / 2f * t * t * t; t -= 2f; return start + c / 2f * (t * t * t + 2f);
			case EaseType.easeInQuart: return start + c * t * t * t * t;
			case EaseType.easeOutQuart: t--; return start - c * (t * t * t * t - 1f);
			case EaseType.easeInOutQuart: t *= 2f; if (t < 1f) return start + c / 2f * t * t * t * t; t -= 2f; return start - c / 2f * (t * t * t * t - 2f);
			case EaseType.easeInQuint: return start + c * t * t * t * t * t;
			case EaseType.easeOutQuint: t--; return start + c * (t * t * t * t * t + 1f);
			case EaseType.easeInOutQuint: t *= 2f; if (t < 1f) return start + c / 2f * t * t * t * t * t; t -= 2f; return start + c / 2f * (t * t * t * t * t + 2f);
			case EaseType.easeInSine: return start + c - c * Mathf.Cos(t * Mathf.PI / 2f);
			case EaseType.easeOutSine: return start + c * Mathf.Sin(t * Mathf.PI / 2f);
			case EaseType.easeInOutSine: return start - c / 2f * (Mathf.Cos(Mathf.PI * t) - 1f);
			case EaseType.easeInExpo: return t <= 0f ? start : start + c * Mathf.Pow(2f, 10f * (t - 1f));
			case EaseType.easeOutExpo: return t >= 1f ? end : start + c * (1f - Mathf.Pow(2f, -10f * t));
			case EaseType.easeInOutExpo:
				if (t <= 0f) return start;
				if (t >= 1f) return end;
				t *= 2f;
				if (t < 1f) return start + c / 2f * Mathf.Pow(2f, 10f * (t - 1f));
				t--;
				return start + c / 2f * (2f - Mathf.Pow(2f, -10f * t));
			case EaseType.easeInCirc: return start - c * (Mathf.Sqrt(1f - t * t) - 1f);
			case EaseType.easeOutCirc: t--; return start + c * Mathf.Sqrt(1f - t * t);
			case EaseType.easeInOutCirc: t *= 2f; if (t < 1f) return start - c / 2f * (Mathf.Sqrt(1f - t * t) - 1f); t -= 2f; return start + c / 2f * (Mathf.Sqrt(1f - t * t) + 1f);
			case EaseType.spring:
			{
				float v = (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + (1.2f * (1f - t)));
				return start + c * v;
			}
			case EaseType.easeInBounce: return start + c - BounceOut(1f - t) * c;
			case EaseType.bounce:
			case EaseType.easeOutBounce: return start + c * BounceOut(t);
			case EaseType.easeInOutBounce:
				if (t < 0.5f) return start + (c - BounceOut(1f - t * 2f) * c) * 0.5f;
				return start + BounceOut(t * 2f - 1f) * c * 0.5f + c * 0.5f;
			case EaseType.easeInBack: { const float s = 1.70158f; return start + c * t * t * ((s + 1f) * t - s); }
			case EaseType.easeOutBack: { const float s = 1.70158f; t -= 1f; return start + c * (t * t * ((s + 1f) * t + s) + 1f); }
			case EaseType.easeInOutBack:
			{
				const float s = 1.70158f * 1.525f;
				t *= 2f;
				if (t < 1f) return start + c / 2f * (t * t * ((s + 1f) * t - s));
				t -= 2f;
				return start + c / 2f * (t * t * ((s + 1f) * t + s) + 2f);
			}
			case EaseType.easeInElastic:
				if (t <= 0f || t >= 1f) return start + c * t;
				return start - c * Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin(((t - 1f) - 0.075f) * (2f * Mathf.PI) / 0.3f);
			case EaseType.elastic:
			case EaseType.easeOutElastic:
				if (t <= 0f || t >= 1f) return start + c * t;
				return start + c * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.075f) * (2f * Mathf.PI) / 0.3f) + c;
			case EaseType.easeInOutElastic:
				if (t <= 0f || t >= 1f) return start + c * t;
				t *= 2f;
				if (t < 1f) return start - 0.5f * c * Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin(((t - 1f) - 0.1125f) * (2f * Mathf.PI) / 0.45f);
				return start + c * Mathf.Pow(2f, -10f * (t - 1f)) * Mathf.Sin(((t - 1f) - 0.1125f) * (2f * Mathf.PI) / 0.45f) * 0.5f + c;
			case EaseType.punch:
				if (t <= 0f || t >= 1f) return start;
				return start + c * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.075f) * (2f * Mathf.PI) / 0.3f);
		}
		return start + c * t;
	}

	static float BounceOut(float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}
}
