// Stand-in for the 2D Toolkit plug-in: tk2dCamera (a pixel-perfect orthographic camera: its Camera's
// orthographic size follows the native resolution and the zoom factor) and tk2dButton (a sprite button: its
// settings and events as the game sets them, and the release animation back to the up sprite and scale).
// A finger that lands on the button's collider, as its view camera sees it, presses it: the auto-fire event
// each frame while it is held there, and on lifting there the pressed event and the message to the target.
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

	// The button's settings, kept as the game sets them (there is no touch screen to press it).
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

	tk2dBaseSprite mSprite;
	int buttonUpSpriteId = -1;
	Vector3 mDefaultScale = Vector3.one;
	float mScaleTimer = -1f;
	float mScaleFrom = 1f;
	bool mHeld;

	void Start()
	{
		mSprite = GetComponent<tk2dBaseSprite>();
		if (mSprite != null) mDefaultScale = mSprite.scale;
		UpdateSpriteIds();
	}

	/// <summary>Looks the up sprite's name up in the sprite's collection.</summary>
	public void UpdateSpriteIds()
	{
		if (mSprite == null) mSprite = GetComponent<tk2dBaseSprite>();
		if (mSprite == null) return;
		buttonUpSpriteId = string.IsNullOrEmpty(buttonUpSprite) ? -1 : mSprite.Collection.GetSpriteIdByName(buttonUpSprite);
	}

	void ApplyScale(float t)
	{
		float s = Mathf.Lerp(mScaleFrom, 1f, t);
		mSprite.scale = new Vector3(mDefaultScale.x * s, mDefaultScale.y * s, mDefaultScale.z);
		if (t >= 1f) mScaleTimer = -1f;
	}

	/// <summary>The release animation: back to the up sprite and, over scaleTime, the resting scale.</summary>
	public void OnPressUp(tk2dButton source)
	{
		if (mSprite == null) return;
		if (buttonUpSpriteId != -1) mSprite.spriteId = buttonUpSpriteId;
		mScaleFrom = mDefaultScale.x != 0f ? mSprite.scale.x / mDefaultScale.x : 1f;
		mScaleTimer = 0f;
		if (scaleTime <= 0f) ApplyScale(1f);
	}

	/// <summary>Whether the screen point falls on this button's collider through the view camera.</summary>
	bool IsUnder(Vector3 screenPoint)
	{
		Collider col = GetComponent<Collider>();
		Camera cam = viewCamera != null ? viewCamera : Camera.main;
		RaycastHit hit;
		return col != null && col.enabled && cam != null && col.Raycast(cam.ScreenPointToRay(screenPoint), out hit, float.MaxValue);
	}

	void Update()
	{
		if (Input.GetMouseButtonDown(0))
			mHeld = IsUnder(Input.mousePosition);
		if (mHeld && Input.GetMouseButton(0) && ButtonAutoFireEvent != null)
			ButtonAutoFireEvent(this);
		if (mHeld && Input.GetMouseButtonUp(0))
		{
			mHeld = false;
			if (IsUnder(Input.mousePosition))
			{
				if (ButtonPressedEvent != null)
					ButtonPressedEvent(this);
				if (targetObject != null && !string.IsNullOrEmpty(messageName))
					targetObject.SendMessage(messageName, SendMessageOptions.DontRequireReceiver);
			}
		}
		if (mScaleTimer >= 0f && mSprite != null)
		{
			mScaleTimer += Time.deltaTime;
			ApplyScale(scaleTime > 0f ? Mathf.Clamp01(mScaleTimer / scaleTime) : 1f);
		}
	}

	void OnDisable()
	{
		mHeld = false;
		if (mSprite != null) mSprite.scale = mDefaultScale;
		mScaleTimer = -1f;
	}
}
