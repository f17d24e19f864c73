// Stand-in for the EasyTouch plug-in: the static gesture events the game subscribes to, the Gesture they carry
// and the settings it sets. There is no touch processing: a host raises a gesture with EasyTouch.Raise(kind,
// gesture) or the RaiseXxx shortcuts (RaiseSimpleTap, RaiseDrag, RaisePinch...), giving the picked object itself
// (there is no raycast); as in EasyTouch, a gesture carries a pickObject only while auto-select is on.
using UnityEngine;

public enum EasyTouchEvent
{
	TouchStart, TouchDown, TouchUp, SimpleTap, DoubleTap, LongTapEnd, DragStart, Drag, DragEnd,
	SwipeStart, Swipe, SwipeEnd, SwipeStart2Fingers, Swipe2Fingers, SwipeEnd2Fingers, PinchIn, PinchOut, PinchEnd
}

public class Gesture
{
	public int fingerIndex;
	public int touchCount = 1;
	public Vector2 startPosition;
	public Vector2 position;
	public Vector2 deltaPosition;
	public EasyTouch.SwipeType swipe;
	public float swipeLength;
	public Vector2 swipeVector;
	public float deltaPinch;
	public GameObject pickObject;

	public Gesture Clone() { return (Gesture)MemberwiseClone(); }
}

public class EasyTouch : MonoBehaviour
{
	public enum SwipeType { None, Left, Right, Up, Down, Other }

	public delegate void TouchStartHandler(Gesture gesture);
	public delegate void TouchDownHandler(Gesture gesture);
	public delegate void TouchUpHandler(Gesture gesture);
	public delegate void SimpleTapHandler(Gesture gesture);
	public delegate void DoubleTapHandler(Gesture gesture);
	public delegate void LongTapEndHandler(Gesture gesture);
	public delegate void DragStartHandler(Gesture gesture);
	public delegate void DragHandler(Gesture gesture);
	public delegate void DragEndHandler(Gesture gesture);
	public delegate void SwipeStartHandler(Gesture gesture);
	public delegate void SwipeHandler(Gesture gesture);
	public delegate void SwipeEndHandler(Gesture gesture);
	public delegate void SwipeStart2FingersHandler(Gesture gesture);
	public delegate void Swipe2FingersHandler(Gesture gesture);
	public delegate void SwipeEnd2FingersHandler(Gesture gesture);
	public delegate void PinchInHandler(Gesture gesture);
	public delegate void PinchOutHandler(Gesture gesture);
	public delegate void PinchEndHandler(Gesture gesture);

	public static event TouchStartHandler On_TouchStart;
	public static event TouchDownHandler On_TouchDown;
	public static event TouchUpHandler On_TouchUp;
	public static event SimpleTapHandler On_SimpleTap;
	public static event DoubleTapHandler On_DoubleTap;
	public static event LongTapEndHandler On_LongTapEnd;
	public static event DragStartHandler On_DragStart;
	public static event DragHandler On_Drag;
	public static event DragEndHandler On_DragEnd;
	public static event SwipeStartHandler On_SwipeStart;
	public static event SwipeHandler On_Swipe;
	public static event SwipeEndHandler On_SwipeEnd;
	public static event SwipeStart2FingersHandler On_SwipeStart2Fingers;
	public static event Swipe2FingersHandler On_Swipe2Fingers;
	public static event SwipeEnd2FingersHandler On_SwipeEnd2Fingers;
	public static event PinchInHandler On_PinchIn;
	public static event PinchOutHandler On_PinchOut;
	public static event PinchEndHandler On_PinchEnd;

	// Settings, kept as the game sets them.
	static bool sAutoSelect;
	static float sSwipeTolerance = 0.85f;
	static float sStationaryTolerance = 25f;

	public static bool GetEnableAutoSelect() { return sAutoSelect; }
	public static void SetEnableAutoSelect(bool enable) { sAutoSelect = enable; }
	public static float GetSwipeTolerance() { return sSwipeTolerance; }
	public static void SetSwipeTolerance(float tolerance) { sSwipeTolerance = tolerance; }
	public static float GetStationnaryTolerance() { return sStationaryTolerance; }
	public static void SetStationnaryTolerance(float tolerance) { sStationaryTolerance = tolerance; }

	/// <summary>Host entry: raises the event with the gesture. With auto-select off, the gesture's pickObject is
	/// cleared, as EasyTouch only picks objects when it is on.</summary>
	public static void Raise(EasyTouchEvent evt, Gesture gesture)
	{
		if (gesture == null) return;
		if (!sAutoSelect) gesture.pickObject = null;
		switch (evt)
		{
			case EasyTouchEvent.TouchStart: On_TouchStart?.Invoke(gesture); break;
			case EasyTouchEvent.TouchDown: On_TouchDown?.Invoke(gesture); break;
			case EasyTouchEvent.TouchUp: On_TouchUp?.Invoke(gesture); break;
			case EasyTouchEvent.SimpleTap: On_SimpleTap?.Invoke(gesture); break;
			case EasyTouchEvent.DoubleTap: On_DoubleTap?.Invoke(gesture); break;
			case EasyTouchEvent.LongTapEnd: On_LongTapEnd?.Invoke(gesture); break;
			case EasyTouchEvent.DragStart: On_DragStart?.Invoke(gesture); break;
			case EasyTouchEvent.Drag: On_Drag?.Invoke(gesture); break;
			case EasyTouchEvent.DragEnd: On_DragEnd?.Invoke(gesture); break;
			case EasyTouchEvent.SwipeStart: On_SwipeStart?.Invoke(gesture); break;
			case EasyTouchEvent.Swipe: On_Swipe?.Invoke(gesture); break;
			case EasyTouchEvent.SwipeEnd: On_SwipeEnd?.Invoke(gesture); break;
			case EasyTouchEvent.SwipeStart2Fingers: On_SwipeStart2Fingers?.Invoke(gesture); break;
			case EasyTouchEvent.Swipe2Fingers: On_Swipe2Fingers?.Invoke(gesture); break;
			case EasyTouchEvent.SwipeEnd2Fingers: On_SwipeEnd2Fingers?.Invoke(gesture); break;
			case EasyTouchEvent.PinchIn: On_PinchIn?.Invoke(gesture); break;
			case EasyTouchEvent.PinchOut: On_PinchOut?.Invoke(gesture); break;
			case EasyTouchEvent.PinchEnd: On_PinchEnd?.Invoke(gesture); break;
		}
	}

	static Gesture Make(Vector2 position, GameObject pick)
	{
		return new Gesture { position = position, startPosition = position, pickObject = pick };
	}

	/// <summary>Host entry: a one-finger tap at the screen position (touch start, down, up, then the tap).</summary>
	public static void RaiseSimpleTap(Vector2 position, GameObject pick = null)
	{
		Raise(EasyTouchEvent.TouchStart, Make(position, pick));
		Raise(EasyTouchEvent.TouchDown, Make(position, pick));
		Raise(EasyTouchEvent.TouchUp, Make(position, pick));
		Raise(EasyTouchEvent.SimpleTap, Make(position, pick));
	}

	public static void RaiseSimpleTap(Gesture gesture) { Raise(EasyTouchEvent.SimpleTap, gesture); }

	public static void RaiseDoubleTap(Vector2 position, GameObject pick = null) { Raise(EasyTouchEvent.DoubleTap, Make(position, pick)); }

	/// <summary>Host entry: a one-finger drag from a position by a total delta in the given number of steps
	/// (touch start, drag start, drags, drag end, touch up).</summary>
	public static void RaiseDrag(Vector2 from, Vector2 delta, int steps = 1, GameObject pick = null)
	{
		if (steps < 1) steps = 1;
		Raise(EasyTouchEvent.TouchStart, Make(from, pick));
		Raise(EasyTouchEvent.DragStart, Make(from, pick));
		Vector2 pos = from;
		Vector2 step = delta / steps;
		for (int i = 0; i < steps; i++)
		{
			pos += step;
			Gesture g = Make(pos, pick);
			g.startPosition = from;
			g.deltaPosition = step;
			Raise(EasyTouchEvent.Drag, g);
		}
		Gesture end = Make(pos, pick);
		end.startPosition = from;
		Raise(EasyTouchEvent.DragEnd, end);
		Raise(EasyTouchEvent.TouchUp, Make(pos, pick));
	}

	/// <summary>Host entry: a swipe (one or two fingers) from a position by a total delta.</summary>
	public static void RaiseSwipe(Vector2 from, Vector2 delta, bool twoFingers = false)
	{
		Gesture start = Make(from, null);
		Raise(twoFingers ? EasyTouchEvent.SwipeStart2Fingers : EasyTouchEvent.SwipeStart, start);
		Gesture g = Make(from + delta, null);
		g.startPosition = from;
		g.deltaPosition = delta;
		g.swipeVector = delta;
		g.swipeLength = delta.magnitude;
		g.swipe = SwipeOf(delta);
		if (twoFingers) g.touchCount = 2;
		Raise(twoFingers ? EasyTouchEvent.Swipe2Fingers : EasyTouchEvent.Swipe, g);
		Raise(twoFingers ? EasyTouchEvent.SwipeEnd2Fingers : EasyTouchEvent.SwipeEnd, g.Clone());
	}

	static SwipeType SwipeOf(Vector2 d)
	{
		if (d.sqrMagnitude == 0f) return SwipeType.None;
		Vector2 n = d.normalized;
		if (Mathf.Abs(n.x) >= sSwipeTolerance) return n.x > 0 ? SwipeType.Right : SwipeType.Left;
		if (Mathf.Abs(n.y) >= sSwipeTolerance) return n.y > 0 ? SwipeType.Up : SwipeType.Down;
		return SwipeType.Other;
	}

	/// <summary>Host entry: a two-finger pinch centred on a position; a positive amount spreads the fingers
	/// (pinch out), a negative one closes them (pinch in); ends with PinchEnd.</summary>
	public static void RaisePinch(Vector2 center, float amount)
	{
		Gesture g = Make(center, null);
		g.touchCount = 2;
		g.deltaPinch = Mathf.Abs(amount);
		if (amount > 0f) Raise(EasyTouchEvent.PinchOut, g);
		else if (amount < 0f) Raise(EasyTouchEvent.PinchIn, g);
		Raise(EasyTouchEvent.PinchEnd, g.Clone());
	}

	/// <summary>Host entry: a long press at the position ended (LongTapEnd).</summary>
	public static void RaiseLongTap(Vector2 position, GameObject pick = null) { Raise(EasyTouchEvent.LongTapEnd, Make(position, pick)); }
}
