// Stand-in for the EasyTouch plug-in: the static gesture events the game subscribes to, the Gesture they carry
// and the settings it sets. The EasyTouch object of the scene reads the finger from Input each frame and raises
// the gestures of one finger: touch start, down and up; a simple tap when it lifts where it landed (within the
// stationary tolerance); else a drag when it landed on an object, a swipe when not. The object under the finger
// is picked as the main camera sees it (the nearest collider on its ray), when auto-select is on.
using UnityEngine;

public class Gesture
{
	public int fingerIndex;
	public Vector2 position;
	public Vector2 deltaPosition;
	public float deltaPinch;
	public GameObject pickObject;
}

public class EasyTouch : MonoBehaviour
{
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

	GameObject mPicked;
	Vector2 mStart, mLast;
	bool mTouching, mMoving;

	void Update()
	{
		Vector2 position = Input.mousePosition;
		if (Input.GetMouseButtonDown(0))
		{
			mTouching = true;
			mMoving = false;
			mStart = mLast = position;
			mPicked = Pick(position);
			Raise(On_TouchStart, position);
		}
		if (!mTouching)
			return;
		if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
		{
			if (!mMoving && (position - mStart).magnitude > sStationaryTolerance)
			{
				mMoving = true;
				Raise(mPicked != null ? (System.Delegate)On_DragStart : On_SwipeStart, position);
			}
			if (mMoving && position != mLast)
				Raise(mPicked != null ? (System.Delegate)On_Drag : On_Swipe, position);
			if (Input.GetMouseButton(0))
				Raise(On_TouchDown, position);
		}
		if (Input.GetMouseButtonUp(0))
		{
			mTouching = false;
			Raise(On_TouchUp, position);
			if (mMoving)
				Raise(mPicked != null ? (System.Delegate)On_DragEnd : On_SwipeEnd, position);
			else
				Raise(On_SimpleTap, position);
		}
		mLast = position;
	}

	void Raise(System.Delegate handlers, Vector2 position)
	{
		if (handlers == null)
			return;
		Gesture gesture = new Gesture { fingerIndex = 0, position = position, deltaPosition = position - mLast, pickObject = mPicked };
		try
		{
			handlers.DynamicInvoke(gesture);
		}
		catch (System.Reflection.TargetInvocationException e)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
	}

	static GameObject Pick(Vector2 position)
	{
		Camera cam = Camera.main;
		RaycastHit hit;
		if (!sAutoSelect || cam == null || !Physics.Raycast(cam.ScreenPointToRay(position), out hit, float.MaxValue))
			return null;
		return hit.collider.gameObject;
	}

	public static void SetEnableAutoSelect(bool enable) { sAutoSelect = enable; }
	public static void SetSwipeTolerance(float tolerance) { sSwipeTolerance = tolerance; }
	public static void SetStationnaryTolerance(float tolerance) { sStationaryTolerance = tolerance; }
}
