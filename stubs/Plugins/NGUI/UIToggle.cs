// Stand-in for the NGUI plug-in: UIToggle (a check box / radio button: value, group, onChange, shows its
// active sprite), UIToggledObjects (activates objects with a toggle's state) and UIProgressBar
// (a 0..1 value shown on the foreground widget; this project's bars also ease the shown value toward the
// value at updateSpeed a frame, and SyncDisplayValue snaps it).
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	public static List<UIToggle> list = new List<UIToggle>();
	/// <summary>The toggle whose onChange is running.</summary>
	public static UIToggle current;

	public int group;
	public UIWidget activeSprite;
	public bool startsActive;
	public bool optionCanBeNone;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[System.NonSerialized] bool mIsActive = true;
	[System.NonSerialized] bool mStarted;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone || !mStarted) Set(value);
		}
	}

	public bool isColliderEnabled
	{
		get
		{
			Collider c = GetComponent<Collider>();
			return c == null || c.enabled;
		}
	}

	void OnEnable() { if (!list.Contains(this)) list.Add(this); }
	void OnDisable() { list.Remove(this); }

	void Start()
	{
		if (mStarted) return;
		mStarted = true;
		mIsActive = !startsActive;
		Set(startsActive, true);
	}

	/// <summary>NGUI's click message: flips the toggle (a grouped one that is on stays on unless optionCanBeNone).</summary>
	void OnClick()
	{
		if (enabled && isColliderEnabled && UICamera.currentTouchID != -2) value = !value;
	}

	/// <summary>Sets the state; turning on a grouped toggle turns the others of its group off. onChange runs when
	/// the state changes and notify is set (or always, with forceNotify).</summary>
	public void Set(bool state, bool notify = true, bool forceNotify = false)
	{
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
			if (!forceNotify) return;
		}
		if (mIsActive == state && !forceNotify) return;
		if (group != 0 && state)
		{
			foreach (UIToggle t in list.ToArray())
				if (t != this && t != null && t.group == group) t.Set(false, notify);
		}
		mIsActive = state;
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
		if (notify)
		{
			UIToggle prev = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = prev; }
		}
	}
}

public class UIToggledObjects : MonoBehaviour
{
	public List<GameObject> activate = new List<GameObject>();
	public List<GameObject> deactivate = new List<GameObject>();

	void Awake()
	{
		UIToggle toggle = GetComponent<UIToggle>();
		if (toggle != null) EventDelegate.Add(toggle.onChange, Toggle);
	}

	public void Toggle()
	{
		UIToggle t = UIToggle.current;
		if (t == null || !enabled) return;
		bool val = t.value;
		foreach (GameObject go in activate) if (go != null) go.SetActive(val);
		foreach (GameObject go in deactivate) if (go != null) go.SetActive(!val);
	}
}

public class UIProgressBar : MonoBehaviour
{
	public enum FillDirection { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

	/// <summary>The bar whose onChange is running.</summary>
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public FillDirection fillDirection = FillDirection.LeftToRight;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>How far the shown value moves toward the value each frame (a fraction of the bar at 60 fps); 0 shows the value at once.</summary>
	public float updateSpeed;

	[SerializeField] protected float mValue = 1f;
	[System.NonSerialized] protected float mDisplayValue = -1f;

	public float value
	{
		get { return mValue; }
		set { Set(value, true); }
	}

	/// <summary>The value the bar shows now.</summary>
	public float displayValue { get { return mDisplayValue < 0f ? value : mDisplayValue; } }

	protected void Set(float val, bool notify)
	{
		val = Mathf.Clamp01(val);
		if (mValue == val) return;
		float before = value;
		mValue = val;
		if (updateSpeed <= 0f || mDisplayValue < 0f) mDisplayValue = value;
		if (notify && before != value && current == null && EventDelegate.IsValid(onChange))
		{
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = null; }
		}
		ForceUpdate();
	}

	/// <summary>Shows the value now, without easing.</summary>
	public void SyncDisplayValue()
	{
		mDisplayValue = value;
		ForceUpdate();
	}

	protected virtual void Start()
	{
		if (mDisplayValue < 0f) mDisplayValue = value;
		ForceUpdate();
	}

	protected virtual void Update()
	{
		float target = value;
		if (mDisplayValue < 0f) mDisplayValue = target;
		if (mDisplayValue == target) return;
		if (updateSpeed <= 0f) mDisplayValue = target;
		else mDisplayValue = Mathf.MoveTowards(mDisplayValue, target, updateSpeed * Time.deltaTime * 60f);
		ForceUpdate();
	}

	/// <summary>Applies the shown value to the foreground: the fill amount of a filled sprite and the drawn region.</summary>
	public virtual void ForceUpdate()
	{
		float v = displayValue;
		if (foregroundWidget != null)
		{
			UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
			if (sprite != null && sprite.type == UIBasicSprite.Type.Filled)
			{
				sprite.fillAmount = v;
				sprite.invert = fillDirection == FillDirection.RightToLeft || fillDirection == FillDirection.TopToBottom;
			}
			switch (fillDirection)
			{
				case FillDirection.RightToLeft: foregroundWidget.drawRegion = new Vector4(1f - v, 0f, 1f, 1f); break;
				case FillDirection.BottomToTop: foregroundWidget.drawRegion = new Vector4(0f, 0f, 1f, v); break;
				case FillDirection.TopToBottom: foregroundWidget.drawRegion = new Vector4(0f, 1f - v, 1f, 1f); break;
				default: foregroundWidget.drawRegion = new Vector4(0f, 0f, v, 1f); break;
			}
		}
	}
}
