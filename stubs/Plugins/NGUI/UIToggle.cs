// Stand-in for the NGUI plug-in: UIToggle (a check box: value, onChange; toggles of one group are radio
// buttons: checking one unchecks the others, and a click does not uncheck it), UIToggledObjects (activates
// objects with a toggle's state and deactivates others) and UIProgressBar (a 0..1 value shown on the foreground widget; this project's
// bars also ease the shown value toward the value at updateSpeed a frame, and SyncDisplayValue snaps it).
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	/// <summary>The toggle whose onChange is running.</summary>
	public static UIToggle current;

	/// <summary>Toggles of the group (0: none) on the screen, shown or hidden.</summary>
	static readonly List<UIToggle> list = new List<UIToggle>();

	public int group;
	public bool startsActive;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[System.NonSerialized] bool mIsActive = true;
	[System.NonSerialized] bool mStarted;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value) Set(value);
		}
	}

	bool isColliderEnabled
	{
		get
		{
			Collider c = GetComponent<Collider>();
			return c == null || c.enabled;
		}
	}

	void Awake()
	{
		if (group != 0) list.Add(this);
	}

	void OnDestroy()
	{
		list.Remove(this);
	}

	void Start()
	{
		if (mStarted) return;
		mStarted = true;
		mIsActive = !startsActive;
		Set(startsActive, true);
	}

	/// <summary>NGUI's click message: flips the toggle.</summary>
	void OnClick()
	{
		if (enabled && isColliderEnabled) value = !value;
	}

	/// <summary>Sets the state; onChange runs when the state changes and notify is set (or always, with forceNotify).</summary>
	public void Set(bool state, bool notify = true, bool forceNotify = false)
	{
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			if (!forceNotify) return;
		}
		if (mIsActive == state && !forceNotify) return;
		if (group != 0 && state)
		{
			foreach (UIToggle other in list.ToArray())
			{
				if (other != this && other.group == group && other.mStarted) other.Set(false);
			}
		}
		mIsActive = state;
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
	public UIWidget foregroundWidget;

	/// <summary>How far the shown value moves toward the value each frame (a fraction of the bar at 60 fps); 0 shows the value at once.</summary>
	public float updateSpeed;

	[SerializeField] protected float mValue = 1f;
	[System.NonSerialized] protected float mDisplayValue = -1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val) return;
			mValue = val;
			if (updateSpeed <= 0f || mDisplayValue < 0f) mDisplayValue = val;
			ForceUpdate();
		}
	}

	/// <summary>The value the bar shows now.</summary>
	float displayValue { get { return mDisplayValue < 0f ? value : mDisplayValue; } }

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

	/// <summary>Applies the shown value to the foreground: the fill amount of a filled sprite.</summary>
	public virtual void ForceUpdate()
	{
		UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
		if (sprite != null && sprite.type == UIBasicSprite.Type.Filled) sprite.fillAmount = displayValue;
	}
}
