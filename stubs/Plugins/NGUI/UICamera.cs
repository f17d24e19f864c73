// Stand-in for the NGUI plug-in: UICamera, the camera that delivers input to the UI. There is no touch screen:
// a host delivers input with the static calls Click / Press / Hover / Select / Drag, which send NGUI's messages
// ("OnPress", "OnClick", "OnSelect", ...) to the object with SendMessage, as NGUI does, and raise the global
// notifications (UICamera.onClick, onPress, ...).
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public Camera pressedCam;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public float pressTime;
		public float clickTime;
		public bool dragStarted;
	}

	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	public static List<UICamera> list = new List<UICamera>();

	public static VoidDelegate onClick;
	public static BoolDelegate onHover;
	public static BoolDelegate onPress;
	public static BoolDelegate onSelect;
	public static VectorDelegate onDrag;
	public static VoidDelegate onDragStart;
	public static VoidDelegate onDragEnd;

	/// <summary>An object that also receives every event sent (NGUI's generic event handler).</summary>
	public static GameObject genericEventHandler;

	public static UICamera current;
	public static Camera currentCamera;
	public static int currentTouchID = -100;
	public static MouseOrTouch currentTouch;
	public static Vector2 lastTouchPosition = Vector2.zero;
	public static bool isDragging;
	public static GameObject hoveredObject;

	static GameObject mSelected;
	static readonly MouseOrTouch mTouch = new MouseOrTouch();

	Camera mCam;

	public Camera cachedCamera
	{
		get
		{
			if (mCam == null) mCam = GetComponent<Camera>();
			return mCam;
		}
	}

	public static UICamera eventHandler
	{
		get
		{
			foreach (UICamera cam in list)
				if (cam != null && cam.enabled && cam.gameObject.activeInHierarchy) return cam;
			return null;
		}
	}

	/// <summary>The selected object (NGUI sends it OnSelect(false) when it loses the selection).</summary>
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			GameObject old = mSelected;
			mSelected = null;
			if (old != null)
			{
				Notify(old, "OnSelect", false);
				if (onSelect != null) onSelect(old, false);
			}
			mSelected = value;
			if (value != null)
			{
				Notify(value, "OnSelect", true);
				if (onSelect != null) onSelect(value, true);
			}
		}
	}

	/// <summary>Sends the message to the object (and the generic handler) when it is active, as NGUI does.</summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy)
		{
			if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
			else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
			if (genericEventHandler != null && genericEventHandler != go)
			{
				if (obj == null) genericEventHandler.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
				else genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	static void Begin(GameObject go, Vector2 pos)
	{
		current = eventHandler;
		currentCamera = current != null ? current.cachedCamera : null;
		currentTouchID = -1;
		currentTouch = mTouch;
		mTouch.lastPos = mTouch.pos;
		mTouch.pos = pos;
		mTouch.delta = mTouch.pos - mTouch.lastPos;
		mTouch.current = go;
		mTouch.pressedCam = currentCamera;
		lastTouchPosition = pos;
	}

	static void End()
	{
		current = null;
		currentCamera = null;
		currentTouch = null;
		currentTouchID = -100;
	}

	/// <summary>Host entry: a tap on the object (press, release, click), the way NGUI delivers a touch.
	/// Returns false when the object is missing or inactive.</summary>
	public static bool Click(GameObject go) { return Click(go, Vector2.zero); }

	public static bool Click(GameObject go, Vector2 screenPos)
	{
		if (go == null || !go.activeInHierarchy) return false;
		Press(go, true, screenPos);
		Press(go, false, screenPos);
		Begin(go, screenPos);
		mTouch.clickTime = Time.realtimeSinceStartup;
		try
		{
			if (onClick != null) onClick(go);
			Notify(go, "OnClick", null);
		}
		finally { End(); }
		return true;
	}

	/// <summary>Host entry: a press (true) or release (false) on the object. A press also selects it.</summary>
	public static void Press(GameObject go, bool pressed) { Press(go, pressed, Vector2.zero); }

	public static void Press(GameObject go, bool pressed, Vector2 screenPos)
	{
		if (go == null) return;
		Begin(go, screenPos);
		try
		{
			if (pressed)
			{
				mTouch.pressed = go;
				mTouch.pressTime = Time.realtimeSinceStartup;
				mTouch.totalDelta = Vector2.zero;
				mTouch.dragStarted = false;
				hoveredObject = go;
				if (onPress != null) onPress(go, true);
				Notify(go, "OnPress", true);
				selectedObject = go;
			}
			else
			{
				if (onPress != null) onPress(go, false);
				Notify(go, "OnPress", false);
				mTouch.pressed = null;
			}
		}
		finally { End(); }
	}

	/// <summary>Host entry: the pointer enters (true) or leaves (false) the object.</summary>
	public static void Hover(GameObject go, bool isOver)
	{
		if (go == null) return;
		hoveredObject = isOver ? go : (hoveredObject == go ? null : hoveredObject);
		if (onHover != null) onHover(go, isOver);
		Notify(go, "OnHover", isOver);
	}

	/// <summary>Host entry: a drag by delta over the object (OnDragStart once, then OnDrag, then OnDragEnd when finished).</summary>
	public static void Drag(GameObject go, Vector2 delta, bool finished)
	{
		if (go == null) return;
		Begin(go, mTouch.pos + delta);
		try
		{
			if (!mTouch.dragStarted)
			{
				mTouch.dragStarted = true;
				mTouch.dragged = go;
				isDragging = true;
				if (onDragStart != null) onDragStart(go);
				Notify(go, "OnDragStart", null);
			}
			mTouch.totalDelta += delta;
			if (onDrag != null) onDrag(go, delta);
			Notify(go, "OnDrag", delta);
			if (finished)
			{
				isDragging = false;
				mTouch.dragStarted = false;
				mTouch.dragged = null;
				if (onDragEnd != null) onDragEnd(go);
				Notify(go, "OnDragEnd", null);
			}
		}
		finally { End(); }
	}

	/// <summary>Host entry: the object receives keyboard focus (as a tap on an input field would give it).</summary>
	public static void Select(GameObject go) { selectedObject = go; }

	protected virtual void Awake() { if (!list.Contains(this)) list.Add(this); }
	protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }
	protected virtual void OnDisable() { list.Remove(this); }
	protected virtual void OnDestroy() { list.Remove(this); }
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	public VoidDelegate onClick;
	public BoolDelegate onHover;
	public BoolDelegate onPress;
	public BoolDelegate onSelect;
	public VectorDelegate onDrag;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }

	/// <summary>The listener on the object, added when it has none.</summary>
	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}
