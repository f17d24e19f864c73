using UnityEngine;

/// <summary>
/// Counts a time down on the UILabel of its object and runs OnCompleteCallback when it reaches
/// zero.
/// </summary>
public class TimerDisplay : MonoBehaviour
{
	protected UILabel Label;

	public double timeRemaining;

	public TimeoutHandler OnCompleteCallback;

	protected bool running;

	public void Init(double seconds)
	{
		timeRemaining = seconds;
		running = false;
		if (Label == null)
		{
			Label = GetComponent<UILabel>();
		}
		Show();
	}

	public void StartTimer()
	{
		running = true;
		Show();
	}

	public void StopTimer()
	{
		running = false;
	}

	private void Update()
	{
		if (!running)
		{
			return;
		}

		timeRemaining -= Time.deltaTime;
		if (timeRemaining <= 0d)
		{
			timeRemaining = 0d;
			running = false;
			Show();
			if (OnCompleteCallback != null)
			{
				OnCompleteCallback();
			}
			return;
		}

		Show();
	}

	protected void Show()
	{
		if (Label != null)
		{
			Label.text = Util.FormatTime(timeRemaining, true);
		}
	}
}
