// Stand-in for the NGUI plug-in: UIButtonColor (state colours on its widget), UIButton (click events run
// its onClick EventDelegates, state sprites, enable state, and this project's tutorial "spotlight" arrow that
// counts the clicks a scripted step waits for) and UIButtonScale (press scale).
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;

	[System.NonSerialized] protected State mState = State.Normal;
	[System.NonSerialized] protected Color mDefaultColor;
	[System.NonSerialized] protected bool mInitDone;
	[System.NonSerialized] protected UIWidget mWidget;

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
			if (mState == State.Normal) ApplyColor(value);
		}
	}

	public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

	protected virtual void OnInit()
	{
		mInitDone = true;
		mWidget = GetComponent<UIWidget>();
		mDefaultColor = mWidget != null ? mWidget.color : Color.white;
	}

	protected virtual void Awake() { if (!mInitDone) OnInit(); }

	protected virtual void OnEnable()
	{
		if (!mInitDone) OnInit();
		if (isEnabled) SetState(State.Normal, true);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false);
	}

	/// <summary>Moves the button to the state and colours the target widget with that state's colour.</summary>
	public virtual void SetState(State state, bool instant)
	{
		if (!mInitDone) OnInit();
		mState = state;
		UpdateColor(instant);
	}

	/// <summary>Applies the current state's colour to the target widget.</summary>
	public void UpdateColor(bool instant)
	{
		if (!mInitDone) OnInit();
		switch (mState)
		{
			case State.Hover: ApplyColor(hover); break;
			case State.Pressed: ApplyColor(pressed); break;
			case State.Disabled: ApplyColor(disabledColor); break;
			default: ApplyColor(mDefaultColor); break;
		}
	}

	void ApplyColor(Color c)
	{
		if (mWidget != null) mWidget.color = c;
	}
}

public class UIButton : UIButtonColor
{
	/// <summary>Told of every click a button accepted, after its onClick ran. This project's NGUI reported button
	/// clicks to the game's tutorial scripts; this plug-in cannot see the game, so the game side subscribes here.</summary>
	public static System.Action<UIButton> onAnyButtonClick;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>Whether a click plays the button's click sound (kept for the game's sound code).</summary>
	public bool PlaySound = true;

	[System.NonSerialized] UISprite mSprite;
	[System.NonSerialized] string mNormalSprite;
	[SerializeField] string mHoverSprite;
	[SerializeField] string mPressedSprite;
	[SerializeField] string mDisabledSprite;
	[System.NonSerialized] bool mEnabledFlag = true;

	// Tutorial spotlight: clicks the scripted step still waits for, the arrow shown on the button, and
	// the button (if any) that holds all other buttons' clicks back until its clicks are done.
	[System.NonSerialized] int mSpotlightClicks;
	[System.NonSerialized] GameObject mSpotlightArrow;
	static UIButton sSpotlightBlocker;

	public override bool isEnabled
	{
		get
		{
			if (!enabled || !mEnabledFlag) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			mEnabledFlag = value;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			if (value && !enabled) enabled = true;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	public string normalSprite
	{
		get
		{
			if (!mInitDone) OnInit();
			return mNormalSprite;
		}
		set
		{
			if (!mInitDone) OnInit();
			mNormalSprite = value;
			if (mSprite != null && mState == State.Normal) mSprite.spriteName = value;
		}
	}

	public string hoverSprite
	{
		get { return mHoverSprite; }
		set { mHoverSprite = value; if (mSprite != null && mState == State.Hover) mSprite.spriteName = value; }
	}

	public string pressedSprite
	{
		get { return mPressedSprite; }
		set { mPressedSprite = value; if (mSprite != null && mState == State.Pressed) mSprite.spriteName = value; }
	}

	protected override void OnInit()
	{
		base.OnInit();
		mSprite = mWidget as UISprite;
		if (mSprite != null && mNormalSprite == null) mNormalSprite = mSprite.spriteName;
	}

	protected override void OnEnable()
	{
		if (!mInitDone) OnInit();
		SetState(isEnabled ? State.Normal : State.Disabled, true);
	}

	public override void SetState(State state, bool immediate)
	{
		base.SetState(state, immediate);
		if (mSprite == null) return;
		string name = null;
		switch (state)
		{
			case State.Hover: name = mHoverSprite; break;
			case State.Pressed: name = mPressedSprite; break;
			case State.Disabled: name = mDisabledSprite; break;
		}
		mSprite.spriteName = string.IsNullOrEmpty(name) ? mNormalSprite : name;
	}

	/// <summary>NGUI's click message: runs onClick when the button is enabled.
	/// While another button's blocking spotlight waits for clicks, this button's clicks are held back.</summary>
	protected virtual void OnClick()
	{
		if (!isEnabled) return;
		if (sSpotlightBlocker != null && sSpotlightBlocker != this)
		{
			if (sSpotlightBlocker.mSpotlightClicks > 0 && sSpotlightBlocker.gameObject.activeInHierarchy) return;
			sSpotlightBlocker = null;
		}
		EventDelegate.Execute(onClick);
		if (mSpotlightClicks > 0)
		{
			mSpotlightClicks--;
			if (mSpotlightClicks == 0) DetatchSpotlightArrow();
		}
		if (onAnyButtonClick != null) onAnyButtonClick(this);
	}

	/// <summary>Shows the tutorial arrow on this button until it has been clicked numClicks times and returns the
	/// arrow object. orientation: 0 above pointing down, 1 below, 2 left, 3 right, other values above; yOffset moves
	/// it up. With blockInput, other buttons ignore clicks until then.</summary>
	public GameObject AttachSpotlightArrow(int numClicks, bool blockInput, int orientation = 0, int yOffset = 0)
	{
		if (!mInitDone) OnInit();
		mSpotlightClicks = Mathf.Max(1, numClicks);
		if (mSpotlightArrow == null)
		{
			mSpotlightArrow = new GameObject("SpotlightArrow");
			mSpotlightArrow.layer = gameObject.layer;
			mSpotlightArrow.transform.parent = transform;
			mSpotlightArrow.transform.localScale = Vector3.one;
			UISprite arrow = mSpotlightArrow.AddComponent<UISprite>();
			arrow.spriteName = "SpotlightArrow";
			arrow.depth = (mWidget != null ? mWidget.depth : 0) + 10;
		}
		float h = mWidget != null ? mWidget.height * 0.5f : 0f;
		float w = mWidget != null ? mWidget.width * 0.5f : 0f;
		Vector3 pos;
		Vector3 rot;
		switch (orientation)
		{
			case 1: pos = new Vector3(0f, -h - 40f, 0f); rot = new Vector3(0f, 0f, 180f); break;
			case 2: pos = new Vector3(-w - 40f, 0f, 0f); rot = new Vector3(0f, 0f, 90f); break;
			case 3: pos = new Vector3(w + 40f, 0f, 0f); rot = new Vector3(0f, 0f, -90f); break;
			default: pos = new Vector3(0f, h + 40f, 0f); rot = Vector3.zero; break;
		}
		pos.y += yOffset;
		mSpotlightArrow.transform.localPosition = pos;
		mSpotlightArrow.transform.localEulerAngles = rot;
		mSpotlightArrow.SetActive(true);
		if (blockInput) sSpotlightBlocker = this;
		else if (sSpotlightBlocker == this) sSpotlightBlocker = null;
		return mSpotlightArrow;
	}

	/// <summary>Removes the arrow and the clicks it waited for.</summary>
	public void DetatchSpotlightArrow()
	{
		mSpotlightClicks = 0;
		if (sSpotlightBlocker == this) sSpotlightBlocker = null;
		if (mSpotlightArrow != null)
		{
			mSpotlightArrow.SetActive(false);
			Object.Destroy(mSpotlightArrow);
			mSpotlightArrow = null;
		}
	}

	public int GetSpotlightClicks() { return mSpotlightClicks; }

	/// <summary>Counts one more click still to come (a click that did not count).</summary>
	public void AddSpotlightClick() { mSpotlightClicks++; }

	protected virtual void OnDestroy()
	{
		if (sSpotlightBlocker == this) sSpotlightBlocker = null;
	}
}

public class UIButtonScale : MonoBehaviour
{
	public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);

	Vector3 mScale;
	bool mStarted;

	void Start()
	{
		if (!mStarted) Init();
	}

	void Init()
	{
		mStarted = true;
		mScale = transform.localScale;
	}

	void OnDisable()
	{
		if (mStarted) transform.localScale = mScale;
	}

	void OnPress(bool isPressed)
	{
		if (!enabled) return;
		if (!mStarted) Init();
		transform.localScale = isPressed ? Vector3.Scale(mScale, pressed) : mScale;
	}

	/// <summary>Puts the target back at its resting scale.</summary>
	public void Reset()
	{
		if (!mStarted) Init();
		else transform.localScale = mScale;
	}
}
