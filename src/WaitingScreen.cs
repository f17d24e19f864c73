/*
 * Single shared loading popup held in _instance that stays up for at least MIN_SHOW_TIME.
 * OpenScreen creates it once and restarts StartTime on every call. CloseScreen either closes it
 * right away or stores the callback for Update to run once a second has passed.
 */
using System;

public class WaitingScreen : PopupBehavior
{
	public const float MIN_SHOW_TIME = 1f;

	public float StartTime;

	public float CloseTime;

	public UILabel TextObject;

	public Callback m_closeCallback;

	public static WaitingScreen _instance = null;

	public void CleanUp()
	{
		UnityEngine.Object.DestroyObject(this.gameObject);
	}

	public static void OpenScreen(string text = "Loading...")
	{
		if (WaitingScreen._instance == null)
		{
			WaitingScreen._instance = ServiceLocator.UIManager.OpenPopupImmediate<WaitingScreen>("WaitingScreen", true, false);
			WaitingScreen._instance.TextObject.text = text;
			ServiceLocator.UIManager.OnPopupReady(WaitingScreen._instance);
		}
		WaitingScreen._instance.StartTime = UnityEngine.Time.time;
	}

	public static void CloseScreen(Callback callback)
	{
		if (WaitingScreen._instance != null)
		{
			WaitingScreen._instance.CloseTime = UnityEngine.Time.time;
			// Example: opened at 10.0 and closed at 10.4, the callback is stored, and the first
			// Update after 11.0 runs it and closes the screen. A later deferred call replaces an
			// earlier stored callback.
			if (UnityEngine.Time.time - WaitingScreen._instance.StartTime > 1f)
			{
				if (callback != null)
				{
					callback();
				}
				WaitingScreen._instance.Close();
			}
			else
			{
				WaitingScreen._instance.m_closeCallback = callback;
			}
		}
		else
		{
			// With no screen open, the callback runs at once.
			if (callback != null)
			{
				callback();
			}
		}
	}

	private void Update()
	{
		if (this.CloseTime != 0f && UnityEngine.Time.time - WaitingScreen._instance.StartTime > 1f)
		{
			if (this.m_closeCallback != null)
			{
				this.m_closeCallback();
				this.m_closeCallback = null;
			}
			this.Close();
		}
	}
}
