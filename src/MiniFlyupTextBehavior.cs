using UnityEngine;

/// <summary>
/// A small label that rises from where it is placed (by Flyup, whose to.y the caller sets as the
/// rise), holds for HangTime, fades out, runs the callback and goes back to its pool.
/// </summary>
public class MiniFlyupTextBehavior : MonoBehaviour
{
	public UILabel Text;

	public TweenPosition Flyup;

	public float HangTime = 0.3f;

	public float FadeTime = 0.2f;

	protected EventDelegate.Callback onComplete;

	public void Init(string text, Color color, EventDelegate.Callback callback = null)
	{
		onComplete = callback;
		Text.text = text;
		Text.color = color;
		gameObject.SetAlpha(1f);
		Text.alpha = 1f;

		float rise = Flyup.to.y;
		Vector3 start = Flyup.transform.localPosition;
		Flyup.from = start;
		Flyup.to = new Vector3(start.x, start.y + rise, start.z);
		Flyup.onFinished.Clear();
		Flyup.AddOnFinished(OnRiseComplete);
		Flyup.ResetToBeginning();
		Flyup.PlayForward();
	}

	protected void OnRiseComplete()
	{
		this.SetTimeout(HangTime, delegate
		{
			TweenUtil.FadeOut(Text.gameObject, FadeTime, 0f, OnFadeComplete);
		});
	}

	protected void OnFadeComplete()
	{
		if (onComplete != null)
		{
			EventDelegate.Callback done = onComplete;
			onComplete = null;
			done();
		}
		gameObject.ReturnToPool();
	}
}
