// Stand-in for the Prime31 Etcetera Android plug-in: alerts wait until a host or test clicks a button; local notifications get an id each and are never delivered on this machine.
using System;
using UnityEngine;

public static class EtceteraAndroid
{
	public class Alert
	{
		public string Title;
		public string Message;
		public string PositiveButton;
		public string NegativeButton;
	}

	/// <summary>The alert on screen, or null.</summary>
	public static Alert CurrentAlert { get; private set; }

	static int s_NextNotificationId = 1;

	public static void setAlertDialogTheme(int theme)
	{
		// The theme only changes how the alert is drawn, and no alert is drawn here.
	}

	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		CurrentAlert = new Alert { Title = title, Message = message, PositiveButton = positiveButton, NegativeButton = negativeButton };
	}

	/// <summary>What a player's tap on one of the alert's buttons does: closes it and reports the button's label.</summary>
	public static void ClickAlertButton(string buttonLabel)
	{
		if (CurrentAlert == null)
		{
			return;
		}
		CurrentAlert = null;
		EtceteraAndroidManager.RaiseAlertButtonClicked(buttonLabel);
	}

	public static void askForReviewNow(string title, string message, bool isAmazonAppStore)
	{
		Debug.Log("EtceteraAndroid: review prompt \"" + title + "\" (no store app to open here)");
	}

	public static int scheduleNotification(AndroidNotificationConfiguration config)
	{
		return s_NextNotificationId++;
	}

	public static void cancelNotification(int notificationId)
	{
		// Nothing is delivered on this machine, so there is nothing to withdraw.
	}
}

public class EtceteraAndroidManager : MonoBehaviour
{
	public static event Action<string> alertButtonClickedEvent;
	public static event Action alertCancelledEvent;
	public static event Action<string> notificationReceivedEvent;

	internal static void RaiseAlertButtonClicked(string positiveButton)
	{
		if (alertButtonClickedEvent != null) alertButtonClickedEvent(positiveButton);
	}
}

public class AndroidNotificationConfiguration
{
	// What the notification would show; nothing reads it on this machine.
	public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
	{
	}
}
