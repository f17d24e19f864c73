// Stand-in for the 2D Toolkit plug-in: tk2dCamera (a pixel-perfect orthographic camera: its Camera's
// orthographic size follows the native resolution and the zoom factor) and tk2dButton (a sprite button:
// pressed/up sprites, the press scale, the events, and the message sent to its target object). There is no
// touch screen: a host presses a button with Click() / Press() / Release() / Hold().
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public int nativeResolutionWidth = 960;
	public int nativeResolutionHeight = 640;

	/// <summary>Set by the game while it moves the camera smoothly (a tween); kept as the game sets it.</summary>
	public bool DoSmoothing;

	[SerializeField] float zoomFactor = 1f;
	Camera mCam;

	public Camera ScreenCamera
	{
		get
		{
			if (mCam == null) mCam = GetComponent<Camera>();
			return mCam;
		}
	}

	public Vector2 NativeResolution { get { return new Vector2(nativeResolutionWidth, nativeResolutionHeight); } }

	/// <summary>How far the camera is zoomed in: 2 shows everything twice as large.</summary>
	public float ZoomFactor
	{
		get { return zoomFactor; }
		set
		{
			zoomFactor = Mathf.Max(0.01f, value);
			UpdateCameraMatrix();
		}
	}

	public float zoomScale
	{
		get { return 1f / zoomFactor; }
		set { ZoomFactor = 1f / Mathf.Max(0.0001f, value); }
	}

	/// <summary>Sets the camera's projection: orthographic, half the native height (in world units = pixels) divided by the zoom.</summary>
	public void UpdateCameraMatrix()
	{
		Camera cam = ScreenCamera;
		if (cam == null) return;
		cam.orthographic = true;
		cam.orthographicSize = nativeResolutionHeight * 0.5f / zoomFactor;
	}

	void Awake() { UpdateCameraMatrix(); }
}

public class tk2dButton : MonoBehaviour
{
	public delegate void ButtonHandlerDelegate(tk2dButton source);

	public Camera viewCamera;
	public string buttonDownSprite = "button_down";
	public string buttonUpSprite = "button_up";
	public string buttonPressedSprite = "button_up";
	public GameObject targetObject;
	public string messageName = "";
	public float targetScale = 1.1f;
	public float scaleTime = 0.05f;
	public float pressedWaitTime = 0.3f;

	/// <summary>When above zero, the scale a press tweens the sprite to in place of targetScale.</summary>
	public float customTweenTarget;

	public event ButtonHandlerDelegate ButtonPressedEvent;
	public event ButtonHandlerDelegate ButtonAutoFireEvent;
	public event ButtonHandlerDelegate ButtonDownEvent;
	public event ButtonHandlerDelegate ButtonUpEvent;

	tk2dBaseSprite mSprite;
	int buttonDownSpriteId = -1, buttonUpSpriteId = -1, buttonPressedSpriteId = -1;
	Vector3 mDefaultScale = Vector3.one;
	bool mPressed;
	float mHeldTime;
	float mScaleTimer = -1f;
	float mScaleFrom = 1f, mScaleTo = 1f;

	public bool IsPressed { get { return mPressed; } }

	void Start()
	{
		if (viewCamera == null)
		{
			Camera[] cams = Camera.allCameras;
			if (cams.Length > 0) viewCamera = cams[0];
		}
		mSprite = GetComponent<tk2dBaseSprite>();
		if (mSprite != null) mDefaultScale = mSprite.scale;
		UpdateSpriteIds();
	}

	/// <summary>Looks the up / down / pressed sprite names up in the sprite's collection.</summary>
	public void UpdateSpriteIds()
	{
		if (mSprite == null) mSprite = GetComponent<tk2dBaseSprite>();
		if (mSprite == null) return;
		tk2dSpriteCollectionData c = mSprite.Collection;
		buttonDownSpriteId = string.IsNullOrEmpty(buttonDownSprite) ? -1 : c.GetSpriteIdByName(buttonDownSprite);
		buttonUpSpriteId = string.IsNullOrEmpty(buttonUpSprite) ? -1 : c.GetSpriteIdByName(buttonUpSprite);
		buttonPressedSpriteId = string.IsNullOrEmpty(buttonPressedSprite) ? -1 : c.GetSpriteIdByName(buttonPressedSprite);
	}

	void ShowSprite(int id)
	{
		if (mSprite != null && id != -1) mSprite.spriteId = id;
	}

	void StartScale(float to)
	{
		if (mSprite == null) return;
		mScaleFrom = mDefaultScale.x != 0f ? mSprite.scale.x / mDefaultScale.x : 1f;
		mScaleTo = to;
		mScaleTimer = 0f;
		if (scaleTime <= 0f) ApplyScale(1f);
	}

	void ApplyScale(float t)
	{
		float s = Mathf.Lerp(mScaleFrom, mScaleTo, t);
		mSprite.scale = new Vector3(mDefaultScale.x * s, mDefaultScale.y * s, mDefaultScale.z);
		if (t >= 1f) mScaleTimer = -1f;
	}

	/// <summary>Host entry: the finger goes down on the button.</summary>
	public void Press()
	{
		if (!enabled || mPressed) return;
		mPressed = true;
		mHeldTime = 0f;
		ShowSprite(buttonDownSpriteId);
		StartScale(customTweenTarget > 0f ? customTweenTarget : targetScale);
		if (ButtonDownEvent != null) ButtonDownEvent(this);
	}

	/// <summary>Host entry: the finger lifts; over the button (inside) it counts as a press and the message is sent.</summary>
	public void Release(bool inside = true)
	{
		if (!mPressed) return;
		mPressed = false;
		if (inside)
		{
			ShowSprite(buttonPressedSpriteId);
			if (ButtonPressedEvent != null) ButtonPressedEvent(this);
			if (targetObject != null && !string.IsNullOrEmpty(messageName))
				targetObject.SendMessage(messageName, SendMessageOptions.DontRequireReceiver);
		}
		OnPressUp(this);
	}

	/// <summary>Host entry: press and release over the button.</summary>
	public void Click()
	{
		Press();
		Release(true);
	}

	/// <summary>Host entry: keeps the button held for the time (auto-fire starts after pressedWaitTime).</summary>
	public void Hold(float seconds)
	{
		if (!mPressed) Press();
		AdvanceHold(seconds);
	}

	void AdvanceHold(float dt)
	{
		mHeldTime += dt;
		if (mHeldTime >= pressedWaitTime && ButtonAutoFireEvent != null) ButtonAutoFireEvent(this);
	}

	/// <summary>The release animation: back to the up sprite and scale, then ButtonUpEvent.</summary>
	public void OnPressUp(tk2dButton source)
	{
		ShowSprite(buttonUpSpriteId);
		StartScale(1f);
		if (ButtonUpEvent != null) ButtonUpEvent(this);
	}

	void Update()
	{
		if (mPressed) AdvanceHold(Time.deltaTime);
		if (mScaleTimer >= 0f && mSprite != null)
		{
			mScaleTimer += Time.deltaTime;
			ApplyScale(scaleTime > 0f ? Mathf.Clamp01(mScaleTimer / scaleTime) : 1f);
		}
	}

	void OnDisable()
	{
		mPressed = false;
		if (mSprite != null) mSprite.scale = mDefaultScale;
		mScaleTimer = -1f;
	}
}
