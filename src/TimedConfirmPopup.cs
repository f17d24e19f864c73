/// <summary>
/// Confirm dialog whose OK button stays locked behind a wait overlay during a countdown. Setup
/// shows the starting count, OnOpenAnimComplete starts the ticking and schedules ActivateYes, and
/// OnConfirmClicked ignores clicks until IsActive is set.
/// </summary>
public class TimedConfirmPopup : PopupBehavior
{
	public UILabel TitleLabel;

	public UILabel BodyLabel;

	public UILabel CancelLabel;

	public UILabel OkLabel;

	public UnityEngine.GameObject WaitOverlayGO;

	protected int timedDelay;

	protected string confirmButtonText;

	protected Callback callback;

	protected int TimeLeft;

	protected bool IsActive;

	public void Setup(string title, string body, string cancelButtonText, string okButtonText, int timedDelay, Callback confirmCallback)
	{
		this.TitleLabel.text = title;
		this.BodyLabel.text = body;
		this.CancelLabel.text = cancelButtonText;
		this.callback = confirmCallback;
		this.confirmButtonText = okButtonText;
		this.timedDelay = timedDelay;
		if (this.timedDelay > 0)
		{
			this.OkLabel.text = timedDelay.ToString("N0");
			this.TimeLeft = this.timedDelay;
			this.timedDelay = timedDelay;
			this.WaitOverlayGO.SetActive(true);
		}
		else
		{
			this.OkLabel.text = okButtonText;
		}
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public override void OnOpenAnimComplete()
	{
		base.OnOpenAnimComplete();
		if (this.timedDelay > 0)
		{
			this.TimeLeft--;
			this.ShowTimeLeft();
			// Trace for a delay of 3: Setup shows 3, TimeLeft drops to 2 here, and ShowTimeLeft
			// shows 2 and leaves TimeLeft at 1. ActivateYes is therefore scheduled 2 seconds out,
			// and the tick one second later shows 1.
			this.SetTimeout((float)(this.TimeLeft + 1), new TimeoutHandler(this.ActivateYes));
		}
	}

	protected void ShowTimeLeft()
	{
		// this == null is true once the Unity object has been destroyed, so a timeout that fires
		// after the popup is gone does nothing.
		if (this == null)
		{
			return;
		}
		// Ticking stops once ActivateYes has run.
		if (this.IsActive)
		{
			return;
		}
		this.OkLabel.text = this.TimeLeft.ToString("N0");
		this.TimeLeft--;
		this.SetTimeout(1f, new TimeoutHandler(this.ShowTimeLeft));
	}

	protected void ActivateYes()
	{
		if (this == null)
		{
			return;
		}
		this.WaitOverlayGO.SetActive(false);
		this.OkLabel.text = this.confirmButtonText;
		this.IsActive = true;
	}

	public void OnConfirmClicked()
	{
		if (!this.IsActive)
		{
			return;
		}
		if (this.callback != null)
		{
			this.callback();
		}
		this.Close();
	}
}
