// Stand-in for the Prime31 Google Cloud Messaging plug-in: no push service is reachable, so registration fails on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GoogleCloudMessaging
{
	public static void register(string gcmSenderId)
	{
		PluginCallbacks.Post(() => GoogleCloudMessagingManager.RaiseRegistrationFailed("SERVICE_NOT_AVAILABLE"));
	}
}

public class GoogleCloudMessagingManager : MonoBehaviour
{
	public static event Action<Dictionary<string, object>> notificationReceivedEvent;
	public static event Action<string> registrationSucceededEvent;
	public static event Action<string> registrationFailedEvent;

	internal static void RaiseRegistrationFailed(string error)
	{
		if (registrationFailedEvent != null) registrationFailedEvent(error);
	}
}
