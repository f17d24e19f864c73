// Stand-in for the Prime31 Etcetera Android plug-in: alerts wait until a host or test clicks a button; local notifications are kept in a list.
using System;
using System.Collections.Generic;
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

	public class ScheduledNotification
	{
		public int Id;
		public AndroidNotificationConfiguration Configuration;
		public DateTime FireTimeUtc;
	}

	/// <summary>The alert on screen, or null.</summary>
	public static Alert CurrentAlert { get; private set; }
	public static readonly List<ScheduledNotification> Notifications = new List<ScheduledNotification>();
	public static readonly List<Alert> ReviewRequests = new List<Alert>();
	public static int AlertDialogTheme { get; private set; }

	static int s_NextNotificationId = 1;

	public static void setAlertDialogTheme(int theme)
	{
		AlertDialogTheme = theme;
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

	/// <summary>What the back key does to an open alert: closes it and reports it cancelled.</summary>
	public static void CancelAlert()
	{
		if (CurrentAlert == null)
		{
			return;
		}
		CurrentAlert = null;
		EtceteraAndroidManager.RaiseAlertCancelled();
	}

	public static void askForReviewNow(string title, string message, bool isAmazonAppStore)
	{
		ReviewRequests.Add(new Alert { Title = title, Message = message });
	}

	public static int scheduleNotification(AndroidNotificationConfiguration config)
	{
		ScheduledNotification n = new ScheduledNotification();
		n.Id = s_NextNotificationId++;
		n.Configuration = config;
		n.FireTimeUtc = DateTime.UtcNow.AddSeconds(config.secondsFromNow);
		Notifications.Add(n);
		return n.Id;
	}

	public static void cancelNotification(int notificationId)
	{
		Notifications.RemoveAll(n => n.Id == notificationId);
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

	internal static void RaiseAlertCancelled()
	{
		if (alertCancelledEvent != null) alertCancelledEvent();
	}
}

public class AndroidNotificationConfiguration
{
	public long secondsFromNow;
	public string title;
	public string subtitle;
	public string tickerText;

	public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
	{
		this.secondsFromNow = secondsFromNow;
		this.title = title;
		this.subtitle = subtitle;
		this.tickerText = tickerText;
	}
}
