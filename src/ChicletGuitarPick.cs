/*
 * Drives a guitar-pick badge that can show a countdown bar, a timer label, an icon, action text or
 * a hero chiclet. SetTime stores an absolute end time in seconds. While that end time is
 * non-negative, Update calls UpdateProgress every frame, and UpdateProgress compares the end time
 * against projected server time. When the bar fills and looping is off, SetComplete clears the
 * timer and fires OnCompleteCallback once. Setting IsTimerRushed makes the countdown advance by a
 * per-frame step so it drains in about RUSH_TIMER_MAX_DURATION seconds. The state methods only
 * toggle child objects, and some of them also stop the loading particles.
 */
using UnityEngine;

public class ChicletGuitarPick : MonoBehaviour
{
	protected const float LOW_PROGRESS_Y = -33f;
	protected const float LOW_TEXT_Y = -14f;

	public TimeoutHandler OnCompleteCallback;

	public const string BLACK_BACKGROUND = "GuitarPickBGStroke@sprite";
	public const string GREEN_BACKGROUND = "GuitarPickGreenBGStroke@sprite.png";
	public const string RED_BACKGROUND = "GuitarPickRedBGStroke@sprite";
	public const string SMALL_WHITE_BACKGROUND = "GuitarPickSmlWhite@sprite";
	public const string EXCLAIM_ICON = "IconExclaim100@sprite";
	public const double RUSH_TIMER_MAX_DURATION = 2.5;

	public GameObject QuestMark;
	public GameObject GodRays;
	public GameObject ActionTextPick;
	public UILabel ActionTextLabel;
	public HeroChiclet HeroChiclet;
	public UILabel TimerText;
	public UIProgressBar ProgressBar;
	public UIProgressBar RedProgressBar;
	public GameObject Border;
	public GameObject Background;
	public GameObject PlusIcon;
	public GameObject FullIcon;
	public GameObject IconRoot;
	public GameObject FullTextGO;
	public UIParticleSystem LoadingBarFX;
	public UIParticleSystem LoadingBarExplosion;
	public EntityPersistentData HeroData;

	protected bool Looping;
	protected GameObject Icon;
	private bool _IsTimerRushed;
	protected double RushedTimerCount;
	protected double CurrentTimerCount;
	protected double TimeRemainingBeforeRush;

	public Vector3 LargePickIconRoot = new Vector3(0f, 0f, 0f);
	public Vector3 XLargePickIconRoot = new Vector3(0f, 5f, 0f);
	public Vector3 SmallPickIconRoot = new Vector3(-1f, 2f, 0f);
	public Color DarkBackgroundColor = Color.black;
	public Color WarningBackgroundColor = Color.blue;

	protected double StartTime = -1d;
	protected double Duration = -1d;
	protected double TimeComplete = -1d;

	/// <summary>
	/// Setting true while a timer runs hides the timer label and starts the loading particles if
	/// they are not already playing. The sound and explosion follow 0.4 s later. Setting false has
	/// no visual effect here; StopLoadingFXAnim handles the teardown.
	/// </summary>
	public bool IsTimerRushed
	{
		get
		{
			return _IsTimerRushed;
		}
		set
		{
			_IsTimerRushed = value;
			if (_IsTimerRushed && IsTimerRunning())
			{
				TimerText.gameObject.SetActive(false);
				if (LoadingBarFX != null && !LoadingBarFX.GetComponent<ParticleSystem>().isPlaying)
				{
					LoadingBarFX.Play();
					ServiceLocator.CoroutineEngine.SetTimeout(0.4f, () =>
					{
						ServiceLocator.SoundManager.PlayClip("GM_combat_fire_started_01");
						if (LoadingBarExplosion != null)
						{
							LoadingBarExplosion.Play();
						}
					});
				}
			}
		}
	}

	private void OnDestroy()
	{
		// Drops the completion callback so no later SetComplete can invoke it.
		OnCompleteCallback = null;
	}

	/// <summary>
	/// Resets only the visuals to an empty, unlooped bar at the low position; TimeComplete is left
	/// untouched.
	/// </summary>
	public void SetEmptyProgressBar()
	{
		SetProgressBarOnly(false);
		SetUpdating();
		TimerText.text = string.Empty;
		ProgressBar.value = 0f;
		ProgressBar.SyncDisplayValue();
		StopLoadingFXAnim();
	}

	/// <summary>
	/// Times are in seconds, matching GetTimeRemaining's server-time conversion. A startTime of
	/// zero or less is treated as no timer and completes at once, which fires the callback.
	/// Example: start 1000, duration 60 gives TimeComplete 1060.
	/// </summary>
	public void SetTime(double startTime, double duration, bool redProgress = false)
	{
		if (startTime > 0d)
		{
			if (redProgress)
			{
				SetRedUpdating();
			}
			else
			{
				SetUpdating();
			}
			StartTime = startTime;
			Duration = duration;
			TimeComplete = StartTime + Duration;
			UpdateProgress();
		}
		else
		{
			SetComplete();
		}
	}

	public void SetAsSmallPick(Color tint)
	{
		// Must come before the tint, because SetBorderAndBackground resets both colours to white.
		SetBorderAndBackground(SMALL_WHITE_BACKGROUND);
		Background.GetComponent<UISprite>().color = tint;
		Border.GetComponent<UISprite>().color = tint;
		IconRoot.transform.localPosition = SmallPickIconRoot;
	}

	public void SetAsLargePick(string sprite)
	{
		IconRoot.transform.localPosition = LargePickIconRoot;
		SetBorderAndBackground(sprite);
	}

	public void SetAsXLargePick(string sprite)
	{
		IconRoot.transform.localPosition = XLargePickIconRoot;
		SetBorderAndBackground(sprite);
	}

	public void SetBorderAndBackground(string background)
	{
		Border.GetComponent<UISprite>().spriteName = background;
		Border.GetComponent<UISprite>().color = Color.white;
		Background.GetComponent<UISprite>().spriteName = background;
		Background.GetComponent<UISprite>().color = Color.white;
	}

	public void EnableIcon(bool enable)
	{
		IconRoot.SetActive(enable);
	}

	public void EnableFullIcon(bool enable)
	{
		FullIcon.SetActive(enable);
	}

	public void EnableFullTextGO()
	{
		FullTextGO.SetActive(true);
		FullIcon.SetActive(false);
		Border.SetActive(false);
		Background.SetActive(false);
		IconRoot.SetActive(false);
	}

	public void DisableFullTextGO()
	{
		FullTextGO.SetActive(false);
	}

	public bool IsTimerRunning()
	{
		return TimeComplete >= 0d;
	}

	/// <summary>
	/// Existing handlers are cleared, so only this delegate remains. The action-text pick takes
	/// priority over the hero chiclet, and if neither is active no handler is attached.
	/// </summary>
	public void SetButtonCallback(MonoBehaviour target, string method)
	{
		EventDelegate del = new EventDelegate();
		del.target = target;
		del.methodName = method;

		if (ActionTextPick.activeSelf)
		{
			ActionTextPick.GetComponent<UIButton>().onClick.Clear();
			ActionTextPick.GetComponent<UIButton>().onClick.Add(del);
		}
		else if (HeroChiclet.gameObject.activeSelf)
		{
			HeroChiclet.gameObject.GetComponent<UIButton>().onClick.Clear();
			HeroChiclet.gameObject.GetComponent<UIButton>().onClick.Add(del);
		}
	}

	public void OverridePlusIcon(string spriteName)
	{
		PlusIcon.GetComponent<UISprite>().spriteName = spriteName;
	}

	protected void UpdateProgress()
	{
		// Negative remaining time is clamped so the label and bar never go past done.
		double timeRemaining = GetTimeRemaining();
		if (timeRemaining < 0d)
		{
			timeRemaining = 0d;
		}

		// One second is added before formatting, so with 0.4 s left the formatter receives 1.4.
		TimerText.text = Util.FormatTime(timeRemaining + 1d, true, false);

		// Example: Duration 60 and 15 s remaining give progress 0.75. Both bars get the value even
		// though usually only one is visible.
		float progress = 1f - (float)(timeRemaining / Duration);
		ProgressBar.value = progress;
		ProgressBar.SyncDisplayValue();
		RedProgressBar.value = progress;
		RedProgressBar.SyncDisplayValue();

		// A looping bar stays full with TimeComplete still set, so Update keeps running it.
		if (progress >= 1f && !Looping)
		{
			SetComplete();
		}
	}

	/// <summary>
	/// This is not a pure query while rushed: each call advances CurrentTimerCount by one step.
	/// TimeRemainingBeforeRush stays frozen at the last server-time reading.
	/// </summary>
	public double GetTimeRemaining()
	{
		if (!IsTimerRushed)
		{
			CurrentTimerCount = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
			TimeRemainingBeforeRush = TimeComplete - CurrentTimerCount;
		}
		else
		{
			CurrentTimerCount += RushedTimerCount;
		}
		return TimeComplete - CurrentTimerCount;
	}

	public void Update()
	{
		if (IsTimerRunning())
		{
			UpdateProgress();
			if (IsTimerRushed)
			{
				// The step is computed after UpdateProgress, so each frame uses the previous
				// frame's step. Example: 10 s left at 60 fps gives about 0.0667 s per frame, or
				// 150 frames (2.5 s) to drain.
				RushedTimerCount = Time.deltaTime * TimeRemainingBeforeRush / RUSH_TIMER_MAX_DURATION;
			}
		}
	}

	public void SetIcon(string iconAsset)
	{
		// Only the first call creates an icon; later calls are ignored while Icon is set.
		if (Icon == null)
		{
			SetDefault();
			Icon = ServiceLocator.ResourceCache.FetchPrefabFromDisk(iconAsset);
			IconRoot.AddChild(Icon);
			Icon.transform.localPosition = Vector3.zero;
			Icon.transform.localScale = Vector3.one;
			Icon.GetComponent<UIWidget>().depth = 6;
			ActionTextPick.SetActive(true);
		}
	}

	public void SetCallToActionState()
	{
		PlusIcon.SetActive(true);
		FullIcon.SetActive(false);
		Border.SetActive(false);
		Background.SetActive(true);
	}

	public void SetCollectState()
	{
		PlusIcon.SetActive(false);
		FullIcon.SetActive(false);
		Border.SetActive(true);
		Background.SetActive(false);
	}

	public void SetFullState()
	{
		PlusIcon.SetActive(false);
		FullIcon.SetActive(true);
		Border.SetActive(false);
		Background.SetActive(true);
	}

	public void SetQuestionMark()
	{
		HideProgressBar();
		QuestMark.SetActive(true);
		GodRays.SetActive(true);
	}

	public void SetHeroChiclet(EntityPersistentData heroData = null, bool showInActionTextPick = false)
	{
		// A null heroData reuses the stored HeroData and shows the god rays.
		if (heroData == null)
		{
			GodRays.SetActive(true);
			heroData = HeroData;
		}
		HeroData = heroData;

		QuestMark.SetActive(false);
		HeroChiclet.gameObject.SetActive(true);
		HeroChiclet.Init(heroData, true, false, true);

		if (showInActionTextPick)
		{
			// Reparents the chiclet under the icon root and hides its background, border and stars
			// so it sits inside the action-text pick.
			IconRoot.AddChild(HeroChiclet.gameObject);
			HeroChiclet.gameObject.transform.localPosition = Vector3.zero;
			HeroChiclet.Background.GetComponent<UISprite>().enabled = false;
			HeroChiclet.Border.gameObject.SetActive(false);
			HeroChiclet.StarRoot.SetActive(false);
			ActionTextPick.SetActive(true);
		}

		HeroChiclet.gameObject.transform.localScale = new Vector3(0.55f, 0.55f, 1f);
	}

	public void ShowSmallHeroChiclet(EntityPersistentData heroData = null)
	{
		if (heroData == null)
		{
			GodRays.SetActive(true);
			heroData = HeroData;
		}
		HeroData = heroData;

		QuestMark.SetActive(false);
		HeroChiclet.gameObject.SetActive(true);
		HeroChiclet.Init(heroData, true, false, true);
		HeroChiclet.gameObject.transform.localPosition = new Vector3(-57f, -32f, 0f);
		HeroChiclet.gameObject.transform.localScale = Vector3.one / 3f;
	}

	public void SetProgressBarOnly(bool loop = false)
	{
		ActionTextPick.SetActive(false);
		ProgressBar.gameObject.transform.setLocalY(LOW_PROGRESS_Y);
		RedProgressBar.gameObject.transform.setLocalY(LOW_PROGRESS_Y);
		TimerText.gameObject.transform.setLocalY(LOW_TEXT_Y);
		Looping = loop;
	}

	public void SetActionText(string text)
	{
		SetDefault();
		ActionTextPick.SetActive(true);
		ActionTextLabel.text = text;
	}

	/// <summary>
	/// Hides the bar without clearing TimeComplete, so a running timer keeps updating and can still
	/// complete.
	/// </summary>
	public void SetDefault()
	{
		QuestMark.SetActive(false);
		TimerText.gameObject.SetActive(false);
		ProgressBar.gameObject.SetActive(false);
		RedProgressBar.gameObject.SetActive(false);
		GodRays.SetActive(false);
		ActionTextPick.SetActive(false);
		StopLoadingFXAnim();
	}

	public void SetUpdating()
	{
		TimerText.gameObject.SetActive(true);
		ProgressBar.gameObject.SetActive(true);
		GodRays.SetActive(false);
	}

	public void SetRedUpdating()
	{
		TimerText.gameObject.SetActive(true);
		RedProgressBar.gameObject.SetActive(true);
		GodRays.SetActive(false);
		StopLoadingFXAnim();
	}

	/// <summary>
	/// Same as SetComplete except that the callback is not fired.
	/// </summary>
	public void ClearProgressBar()
	{
		TimeComplete = -1d;
		HideProgressBar();
	}

	public void SetComplete()
	{
		TimeComplete = -1d;
		HideProgressBar();
		if (OnCompleteCallback != null)
		{
			// The callback is cleared before it runs, so it fires at most once even if it sets a
			// new callback or re-enters.
			TimeoutHandler callback = OnCompleteCallback;
			OnCompleteCallback = null;
			callback();
		}
	}

	public void HideProgressBar()
	{
		TimerText.gameObject.SetActive(false);
		ProgressBar.gameObject.SetActive(false);
		RedProgressBar.gameObject.SetActive(false);
		StopLoadingFXAnim();
	}

	protected void StopLoadingFXAnim()
	{
		// Also clears the rush flag. Because the setter is given false, it triggers nothing
		// further.
		IsTimerRushed = false;
		if (LoadingBarFX != null)
		{
			LoadingBarFX.GetComponent<ParticleSystem>().Stop(true);
			LoadingBarFX.gameObject.SetActive(false);
		}
		if (LoadingBarExplosion != null)
		{
			LoadingBarExplosion.GetComponent<ParticleSystem>().Stop(true);
			LoadingBarExplosion.gameObject.SetActive(false);
		}
	}
}
