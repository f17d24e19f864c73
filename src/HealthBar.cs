/*
 * Shows a progress bar that hides itself when left without updates. Init sets the full and current
 * values. SyncValue or SyncTempValue writes the clamped ratio of either the main or the temporary
 * pair to the bar and jumps the display to it. Show fades the bar in and restarts the timer.
 * Update fades it out once HANG_TIME milliseconds of projected server time pass without another
 * Show.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{
	public static Color OFFENSE_COLOR = new Color32(66, 220, 116, byte.MaxValue);

	public static Color DEFENSE_COLOR = new Color32(245, 0, 0, byte.MaxValue);

	public static Color ABILITY_COLOR = new Color32(51, 201, 240, byte.MaxValue);

	public static Color WARD_COLOR = new Color32(143, 242, 245, byte.MaxValue);

	/// <summary>
	/// Milliseconds: the bar hides 1.2 s after the last Show.
	/// </summary>
	public static double HANG_TIME = 1200.0;

	public GameObject LabelRoot;

	public UILabel Label;

	public GameObject WardRoot;

	public UILabel WardLabel;

	public GameObject WardEffect;

	public UIProgressBar ProgressBar;

	public Vector3 Offset = Vector3.zero;

	public float MaxValue;

	public float CurrentValue;

	public float TempMaxValue;

	public float TempCurrentValue;

	private double startTime;

	private bool isVisible;

	public void Init(float maxValue)
	{
		MaxValue = (CurrentValue = maxValue);
		TempMaxValue = (TempCurrentValue = 0f);
		ProgressBar.updateSpeed = 0.01f;
	}

	public void SetColor(Color color)
	{
		ProgressBar.foregroundWidget.color = color;
	}

	public void SyncValue()
	{
		// The ratio is clamped to 0..1, so 30 of 120 gives 0.25 and overhealing still shows full.
		ProgressBar.value = Mathf.Clamp(CurrentValue / MaxValue, 0f, 1f);
		ProgressBar.SyncDisplayValue();
	}

	public void SyncTempValue()
	{
		ProgressBar.value = Mathf.Clamp(TempCurrentValue / TempMaxValue, 0f, 1f);
		ProgressBar.SyncDisplayValue();
	}

	public void Show()
	{
		if (!isVisible)
		{
			isVisible = true;
			base.gameObject.SetActive(value: true);
			TweenUtil.FadeIn(base.gameObject.gameObject);
		}
		startTime = ServiceLocator.time.projectedServerTimeInMilliseconds;
	}

	public void Hide()
	{
		if (isVisible)
		{
			isVisible = false;
			TweenUtil.FadeOut(base.gameObject.gameObject);
		}
	}

	private void Update()
	{
		if (isVisible && (double)(ServiceLocator.time.projectedServerTimeInMilliseconds - startTime) >= HANG_TIME)
		{
			Hide();
		}
	}
}
