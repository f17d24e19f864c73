/*
 * Base behaviour for UI popups: collider sizing, open and close animations, lifecycle hooks and a
 * typewriter text effect. PlayOpenAnim runs the tween chosen by TweenStyle, and 0.325 s later
 * OnOpenAnimComplete marks the popup open, subscribes to touches, calls OnOpen, runs any sync
 * deferred by SyncPopup and informs the UI manager. Close runs OnClose once, asks the UI manager
 * to close the popup and sets StartedClose. PlayCloseAnim reverses the tweens and calls Cleanup
 * 0.2 s later. Subclasses fill in the empty virtual hooks.
 */
using System.Collections;
using UnityEngine;

public class PopupBehavior : MonoBehaviour
{
	/// <summary>
	/// Custom matches no branch in PlayOpenAnim, so with it only the completion timer runs.
	/// </summary>
	public enum OpenTween
	{
		ScaleIn,
		Bottom2Center,
		Bottom2FlushTop,
		LeftFlush,
		RightFlush,
		Custom,
		FadeIn
	}

	[System.NonSerialized]
	public bool UseStandardAnimations = true;

	[System.NonSerialized]
	public bool AdjustUnderlay = true;

	[System.NonSerialized]
	public int Depth;

	[System.NonSerialized]
	public bool Initialized;

	/// <summary>
	/// When set, Awake shrinks the BoxCollider to fit the active UI size.
	/// </summary>
	public bool SmartCollider;

	[System.NonSerialized]
	public bool SkipOpenAnimation;

	[System.NonSerialized]
	public bool OpenImmediate;

	public OpenTween TweenStyle;

	[System.NonSerialized]
	public bool PlayTweenOnClose = true;

	public bool isOpenAnimComplete;

	/// <summary>
	/// Set when SyncPopup is called before the open animation ends, so that OnSync runs once it
	/// does.
	/// </summary>
	protected bool syncOnOpen;

	/// <summary>
	/// Set by Close; it blocks a second close and stops late open-complete and touch handlers from
	/// acting.
	/// </summary>
	[System.NonSerialized]
	public bool StartedClose;

	[System.NonSerialized]
	public bool isTyping;

	[System.NonSerialized]
	public OnCloseCallback OnClose;

	[System.NonSerialized]
	public OnCleanupCallback OnCleanup;

	[System.NonSerialized]
	public bool finishedTyping;

	private float typeWriterRate = 150f;

	/// <summary>
	/// How far the visible cut has been pushed past the tween index to skip bracketed markup.
	/// </summary>
	private int typeWriterOffset;

	private int lastUpdateIndex;

	[System.NonSerialized]
	public bool RefocusOnBuilding = true;

	[System.NonSerialized]
	public bool ShowUnderlay = true;

	[System.NonSerialized]
	public bool HideHUD;

	[System.NonSerialized]
	public GameObject SoundClick;

	/// <summary>
	/// Shared by all popups: destroys counted since the last expensive cache cleanup on low-memory
	/// devices.
	/// </summary>
	public static int CountSinceLastCleanup = 0;

	private static TimeoutHandler pw;

	public void Awake()
	{
		// Example: a 1200 by 900 collider on a 1024 by 768 active screen becomes 1024 by 768; each
		// axis is clamped separately and the z size is kept.
		if (SmartCollider)
		{
			BoxCollider component = base.gameObject.GetComponent<BoxCollider>();
			if (component != null)
			{
				if (component.size.y > (float)ServiceLocator.UIManager.ActiveHeight)
				{
					component.size = new Vector3(component.size.x, ServiceLocator.UIManager.ActiveHeight, component.size.z);
				}
				if (component.size.x > (float)ServiceLocator.UIManager.ActiveWidth)
				{
					component.size = new Vector3(ServiceLocator.UIManager.ActiveWidth, component.size.y, component.size.z);
				}
			}
		}
	}

	protected virtual void OnInitComplete()
	{
	}

	public virtual void PlayOpenAnim()
	{
		GameLog.warn("PlayOpenAnim");
		if (TweenStyle == OpenTween.FadeIn)
		{
			// SkipOpenAnimation shortens tweens only in this style and Bottom2FlushTop.
			float t = (SkipOpenAnimation ? 0f : 0.15f);
			TweenUtil.FadeIn(base.gameObject, t);
		}
		if (TweenStyle == OpenTween.ScaleIn)
		{
			TweenUtil.FadeIn(base.gameObject, 0.15f);
			TweenScale scale = base.gameObject.GetComponent<TweenScale>();
			if (scale == null)
			{
				scale = base.gameObject.AddComponent<TweenScale>();
			}
			// Grows vertically from 0.2 to 1.1, then the finish callback plays back from 1.1 to 1
			// over 0.0875 s, giving a small overshoot.
			scale.from = new Vector3(1f, 0.2f, 1f);
			scale.to = new Vector3(1f, 1.1f, 1f);
			scale.duration = 0.225f;
			scale.PlayForward();
			scale.SetOnFinished(delegate
			{
				scale.from = Vector3.one;
				scale.duration = 0.0875f;
				scale.PlayReverse();
			});
		}
		if (TweenStyle == OpenTween.Bottom2Center)
		{
			TweenAlpha tweenAlpha = base.gameObject.GetComponent<TweenAlpha>();
			// The fade is configured only when the component is new; an existing TweenAlpha is
			// left as it is.
			if (tweenAlpha == null)
			{
				tweenAlpha = base.gameObject.AddComponent<TweenAlpha>();
				tweenAlpha.from = 0.5f;
				tweenAlpha.to = 1f;
				tweenAlpha.duration = 0.2f;
				tweenAlpha.delay = 0f;
				tweenAlpha.PlayForward();
			}
			TweenPosition tweenPosition = base.gameObject.GetComponent<TweenPosition>();
			if (tweenPosition == null)
			{
				tweenPosition = base.gameObject.AddComponent<TweenPosition>();
			}
			tweenPosition.originIsCenterScreen = true;
			// Rises from a quarter screen below centre; with an active height of 768 it starts at
			// y = -192.
			tweenPosition.from = new Vector3(0f, (float)ServiceLocator.UIManager.ActiveHeight * -0.25f, 0f);
			tweenPosition.to = new Vector3(0f, 0f, 0f);
			tweenPosition.duration = 0.25f;
			tweenPosition.method = UITweener.Method.EaseOut;
			tweenPosition.PlayForward();
		}
		if (TweenStyle == OpenTween.Bottom2FlushTop)
		{
			TweenAlpha tweenAlpha2 = base.gameObject.GetComponent<TweenAlpha>();
			if (tweenAlpha2 == null)
			{
				tweenAlpha2 = base.gameObject.AddComponent<TweenAlpha>();
				tweenAlpha2.from = 0.5f;
				tweenAlpha2.to = 1f;
				tweenAlpha2.duration = 0.25f;
				tweenAlpha2.delay = 0f;
				if (SkipOpenAnimation)
				{
					tweenAlpha2.duration = 0f;
				}
				tweenAlpha2.PlayForward();
			}
			TweenPosition tweenPosition2 = base.gameObject.GetComponent<TweenPosition>();
			if (tweenPosition2 == null)
			{
				tweenPosition2 = base.gameObject.AddComponent<TweenPosition>();
			}
			tweenPosition2.originIsCenterScreen = false;
			tweenPosition2.method = UITweener.Method.EaseOut;
			BoxCollider component = base.gameObject.GetComponent<BoxCollider>();
			// Uses screen coordinates rather than a centre origin, and needs a BoxCollider.
			// Example: an active height of 768 and a collider half-height of 100 slide the centre
			// from y = 618 to 668, so the top edge meets the top of the screen.
			tweenPosition2.from = new Vector3((float)(ServiceLocator.UIManager.ActiveWidth / 2), (float)ServiceLocator.UIManager.ActiveHeight - component.extents.y * 1.5f, 0f);
			tweenPosition2.to = new Vector3((float)(ServiceLocator.UIManager.ActiveWidth / 2), (float)ServiceLocator.UIManager.ActiveHeight - component.extents.y, 0f);
			tweenPosition2.duration = 0.25f;
			if (SkipOpenAnimation)
			{
				tweenPosition2.duration = 0f;
			}
			tweenPosition2.PlayForward();
		}
		if (TweenStyle == OpenTween.LeftFlush)
		{
			TweenPosition tweenPosition3 = base.gameObject.GetComponent<TweenPosition>();
			if (tweenPosition3 == null)
			{
				tweenPosition3 = base.gameObject.AddComponent<TweenPosition>();
			}
			tweenPosition3.originIsCenterScreen = true;
			tweenPosition3.method = UITweener.Method.EaseOut;
			// Slides in from one screen width to the left until the collider's left edge meets the
			// left edge of the screen.
			tweenPosition3.from = new Vector3((float)(-ServiceLocator.UIManager.ActiveWidth), 0f, 0f);
			BoxCollider component2 = base.gameObject.GetComponent<BoxCollider>();
			tweenPosition3.to = new Vector3(component2.extents.x - (float)(ServiceLocator.UIManager.ActiveWidth / 2), 0f, 0f);
			tweenPosition3.duration = 0.25f;
			tweenPosition3.PlayForward();
		}
		if (TweenStyle == OpenTween.RightFlush)
		{
			TweenPosition tweenPosition4 = base.gameObject.GetComponent<TweenPosition>();
			if (tweenPosition4 == null)
			{
				tweenPosition4 = base.gameObject.AddComponent<TweenPosition>();
			}
			tweenPosition4.originIsCenterScreen = true;
			tweenPosition4.method = UITweener.Method.EaseOut;
			tweenPosition4.from = new Vector3((float)ServiceLocator.UIManager.ActiveWidth * 1.5f, 0f, 0f);
			BoxCollider component3 = base.gameObject.GetComponent<BoxCollider>();
			tweenPosition4.to = new Vector3((float)ServiceLocator.UIManager.ActiveWidth * 0.5f - component3.extents.x, 0f, 0f);
			tweenPosition4.duration = 0.25f;
			tweenPosition4.PlayForward();
		}
		// 0.325 s outlasts the longest open tween, including ScaleIn's 0.225 s plus its 0.0875 s
		// settle.
		this.SetTimeout(0.325f, OnOpenAnimComplete);
	}

	public virtual void OnOpenAnimComplete()
	{
		// Skipped if Close began during the animation, so a closing popup does not subscribe to
		// touches or report itself open.
		if (!StartedClose)
		{
			isOpenAnimComplete = true;
			EasyTouch.On_TouchStart += OnTouchStart;
			OnOpen();
			if (syncOnOpen)
			{
				SyncPopup();
			}
			ServiceLocator.UIManager.OnPopupOpen(this);
		}
	}

	public virtual void PlayCloseAnim()
	{
		if (!PlayTweenOnClose)
		{
			Cleanup();
			return;
		}
		// An existing fade is toggled to play back over 0.15 s; FadeIn creates a fresh fade-out
		// only when none exists.
		TweenAlpha component = base.gameObject.GetComponent<TweenAlpha>();
		if (component != null)
		{
			component.duration = 0.15f;
			component.Toggle();
		}
		if (TweenStyle == OpenTween.FadeIn)
		{
			if (component == null)
			{
				TweenUtil.FadeOut(base.gameObject, 0.15f);
			}
		}
		else if (TweenStyle == OpenTween.Bottom2Center)
		{
			TweenPosition tweenPosition = base.gameObject.GetComponent<TweenPosition>();
			if (tweenPosition == null)
			{
				tweenPosition = base.gameObject.AddComponent<TweenPosition>();
				tweenPosition.originIsCenterScreen = true;
				// A tween created here gets an empty finish list and moves from centre to a
				// quarter screen down over 0.2 s; an existing one is toggled back.
				tweenPosition.onFinished = new System.Collections.Generic.List<EventDelegate>();
				tweenPosition.to = new Vector3(0f, (float)ServiceLocator.UIManager.ActiveHeight * -0.25f, 0f);
				tweenPosition.from = new Vector3(0f, 0f, 0f);
				tweenPosition.duration = 0.2f;
				tweenPosition.Play();
			}
			else
			{
				tweenPosition.duration = 0.2f;
				tweenPosition.Toggle();
			}
		}
		else if (TweenStyle == OpenTween.ScaleIn)
		{
			TweenScale scale = base.gameObject.GetComponent<TweenScale>();
			if (scale == null)
			{
				scale = base.gameObject.AddComponent<TweenScale>();
			}
			// Stretches to 1.1 over 0.05 s, then the finish callback collapses it back to 0.2 over
			// 0.15 s.
			scale.to = new Vector3(1f, 1.1f, 1f);
			scale.duration = 0.05f;
			scale.PlayForward();
			scale.SetOnFinished(delegate
			{
				scale.from = new Vector3(1f, 0.2f, 1f);
				scale.duration = 0.15f;
				scale.PlayReverse();
			});
		}
		else
		{
			// Finish callbacks are cleared before reversing so that handlers added while opening
			// do not fire again.
			if (base.gameObject.HasComponent<TweenScale>())
			{
				base.gameObject.GetComponent<TweenScale>().onFinished.Clear();
				base.gameObject.GetComponent<TweenScale>().PlayReverse();
			}
			if (base.gameObject.HasComponent<TweenPosition>())
			{
				base.gameObject.GetComponent<TweenPosition>().onFinished.Clear();
				base.gameObject.GetComponent<TweenPosition>().PlayReverse();
			}
			if (base.gameObject.HasComponent<TweenAlpha>())
			{
				base.gameObject.GetComponent<TweenAlpha>().onFinished.Clear();
				base.gameObject.GetComponent<TweenAlpha>().PlayReverse();
			}
		}
		// Unity's overloaded == reports a destroyed component as null; in that case Cleanup runs
		// at once instead of on a timer.
		if (this == null)
		{
			Cleanup();
		}
		else
		{
			this.SetTimeout(0.2f, Cleanup);
		}
	}

	public virtual void OnOpen()
	{
	}

	public void SyncPopup()
	{
		// Ignored on inactive or closing popups; before the open animation ends, the sync is
		// deferred to OnOpenAnimComplete.
		if (base.gameObject.activeSelf && !StartedClose)
		{
			if (!isOpenAnimComplete)
			{
				syncOnOpen = true;
			}
			else
			{
				OnSync();
			}
		}
	}

	public virtual void OnSync()
	{
	}

	public virtual void OnInterceptorClick()
	{
		if (isOpenAnimComplete)
		{
			Close();
		}
	}

	private void OnTouchStart(Gesture gesture)
	{
		if (!StartedClose)
		{
			HideTooltips();
		}
	}

	public virtual void HideTooltips()
	{
	}

	public virtual void OnAnotherPopupClosed()
	{
	}

	public virtual void HandleEscapeIntent()
	{
		Close();
	}

	/// <summary>
	/// OnClose is cleared after it runs so it fires once; StartedClose makes later calls do
	/// nothing.
	/// </summary>
	public virtual void Close()
	{
		if (!StartedClose)
		{
			if (OnClose != null)
			{
				OnClose();
				OnClose = null;
			}
			ServiceLocator.UIManager.ClosePopup(base.gameObject, RefocusOnBuilding);
			StartedClose = true;
			if (ServiceLocator.UIManager.TownHUD != null && !HideHUD)
			{
				ServiceLocator.UIManager.TownHUD.SyncHUD();
			}
		}
	}

	public void DelayedCleanup()
	{
		StartCoroutine(DoDelayedCleanup());
	}

	public IEnumerator DoDelayedCleanup()
	{
		yield return new WaitForEndOfFrame();
		Cleanup();
	}

	/// <summary>
	/// Runs OnCleanup once, then hands the object to the UI manager's cleanup.
	/// </summary>
	public virtual void Cleanup()
	{
		if (OnCleanup != null)
		{
			OnCleanup();
			OnCleanup = null;
		}
		ServiceLocator.UIManager.CleanupPopup(base.gameObject, RefocusOnBuilding);
	}

	public void OnDestroy()
	{
		// Removes the handler added in OnOpenAnimComplete; removing a handler that was never added
		// has no effect on a C# event.
		EasyTouch.On_TouchStart -= OnTouchStart;
		if (SoundClick != null)
		{
			UnityEngine.Object.Destroy(SoundClick);
		}
		// With the counter starting at 0, the first cleanup is scheduled on the 11th destroy,
		// which resets the counter to 1; after that one comes every 10 destroys.
		if (GameConstants.IS_LOW_MEM_DEVICE)
		{
			if (CountSinceLastCleanup >= 10)
			{
				ServiceLocator.CoroutineEngine.SetTimeout(0.2f, delegate
				{
					ServiceLocator.ResourceCache.DoExpensiveCleanup();
				});
				CountSinceLastCleanup = 0;
			}
			CountSinceLastCleanup++;
		}
	}

	public static void DoFlushAssets()
	{
	}

	public virtual bool IsLockedPopup()
	{
		return false;
	}

	protected string getValidTypewriterString(ITypewriterInterface typeWriter, string baseText, int index)
	{
		// Keeps the partial typewriter text from ending inside a bracketed tag. Example: for "Hi
		// [b]x" at index 3 with lastUpdateIndex 3, the '[' pushes the offset to 3 and the result
		// is "Hi [b]". The whole text is returned once the cut reaches its end.
		if (typeWriterOffset + index >= baseText.Length || lastUpdateIndex < 0)
		{
			return baseText;
		}
		int num = typeWriterOffset + index - lastUpdateIndex;
		if (num < 0)
		{
			return baseText;
		}
		string text = baseText.Substring(lastUpdateIndex, num);
		if (baseText[index + typeWriterOffset] == '[')
		{
			while (baseText[index + typeWriterOffset] != ']' && index + typeWriterOffset < 10000)
			{
				typeWriterOffset++;
			}
			typeWriterOffset++;
		}
		else if (text.Contains("[") && !text.Contains("]"))
		{
			while (baseText[index + typeWriterOffset] != ']' && index + typeWriterOffset < 10000)
			{
				typeWriterOffset++;
			}
			typeWriterOffset++;
		}
		if (typeWriterOffset + index >= baseText.Length)
		{
			return baseText;
		}
		lastUpdateIndex = index + typeWriterOffset;
		return baseText.Substring(0, index + typeWriterOffset);
	}

	public void StartTypeWriterClick()
	{
		// The click sound is fetched only while none is held, and is left out in the editor unless
		// editor sounds are on.
		if ((!GameConstants.isEditor || GameConstants.playSoundsInEditor) && SoundClick == null)
		{
			SoundClick = ServiceLocator.ResourceCache.FetchPrefabFromDisk("as_UI_speach_bubble_text_appear_01");
			if (SoundClick != null)
			{
				SoundClick.transform.position = ServiceLocator.SoundManager.ListenerCoordinates;
			}
		}
	}

	public void StopTypeWriterClick()
	{
		if (SoundClick != null)
		{
			UnityEngine.Object.Destroy(SoundClick);
		}
	}

	public virtual void StartTyping(ITypewriterInterface typeWriter)
	{
		isTyping = true;
		lastUpdateIndex = 0;
		typeWriterOffset = 0;
		StartTypeWriterClick();
		string typewriterText = typeWriter.TypewriterText;
		int length = typewriterText.Length;
		int lengthNoMacros = typewriterText.getLengthNoMacros();
		// Tweens a value from 0 to the visible length, with macros excluded, at typeWriterRate, so
		// 300 characters take 2 s. iTween calls onUpdateTypewriter and onCompleteTypewriter by
		// name.
		iTween.ValueTo(base.gameObject, iTween.Hash("name", "TypeWriter", "from", 0, "to", (float)lengthNoMacros, "time", (float)lengthNoMacros / typeWriterRate, "onupdate", "onUpdateTypewriter", "oncomplete", "onCompleteTypewriter"));
	}

	public virtual void StopTyping()
	{
		isTyping = false;
		iTween.StopByName("TypeWriter");
		StopTypeWriterClick();
	}

	protected string parseForTypeWriter(ITypewriterInterface typeWriter, string text)
	{
		// Loads the label's settings into NGUIText first, because WrapText wraps using whatever
		// settings are loaded.
		typeWriter.TypewriterLabel.UpdateNGUIText();
		NGUIText.WrapText(text, out var wrapped);
		return wrapped;
	}

	public virtual void onUpdateTypewriter(float index)
	{
	}

	public virtual void onCompleteTypewriter()
	{
		StopTypeWriterClick();
	}
}
