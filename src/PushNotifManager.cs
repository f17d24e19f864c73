using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;

/// <summary>
/// Drives the one-time push opt-in: a soft in-game prompt first, then device registration, then
/// sending the token to the game server.
/// </summary>
public class PushNotifManager
{
	public const string pnAuthPersistenceKey = "PUSH_NOTIFICATIONS_REGISTERED";
	public const string pnAuthRegisteredValue = "REGISTERED";
	public const string pnAuthNotRegisteredValue = "NOT_REGISTERED";

	public PushNotifManager()
	{
	}

	public void init()
	{
		if(Util.GetSDKLevel() >= 21)
		{
			// Fix for Android L Etc Dialogs that pop up, still does not look gooood
			EtceteraAndroid.setAlertDialogTheme(16974394);
		}

		//subscribe to events
		GoogleCloudMessagingManager.notificationReceivedEvent += androidRemoteNotificationReceived;
		EtceteraAndroidManager.notificationReceivedEvent += notificationReceivedEvent;

		// Seeds the flag only when absent, so a stored "REGISTERED" survives later calls to init.
		if (string.IsNullOrEmpty(ServiceLocator.persistence.getProperty(pnAuthPersistenceKey))) {
			ServiceLocator.persistence.setProperty(pnAuthPersistenceKey, pnAuthNotRegisteredValue);
		}
	}

	public bool requestPushNotifPerms()
	{
		if (GameConstants.IS_KINDLE) {
			return false;
		}

		// Once registration has succeeded the prompt is never shown again; a cancelled or failed
		// attempt leaves the flag unchanged, so the prompt can return.
		if (ServiceLocator.persistence.getProperty(pnAuthPersistenceKey) == pnAuthRegisteredValue)
		{
			//Already authed for notifications
			return false;
		}

		ServiceLocator.Stats.Count("AuthorizePush.Google.Prompt");
	
		PromptGameLevelRegister();
		// True means a prompt was shown; false means Kindle or already registered.
		return true;
	}

	public void PromptGameLevelRegister() {
		if (GameConstants.IS_KINDLE) {
			return;
		}

		// Both handlers are added on every prompt and removed by whichever fires first, so the two
		// don't pile up across repeated prompts.
		EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClickedEvent;
		EtceteraAndroidManager.alertCancelledEvent += alertCancelledEvent;

		EtceteraAndroid.showAlert(JB.Loc("pn_soft_prompt_title"), JB.Loc("pn_soft_prompt_body"), "OK", "Cancel");
	}

	public void RequestRegisterFromUser() {
		if (GameConstants.IS_KINDLE) {
			return;
		}

		// Detached again in both result handlers, so each register call gets exactly one pair of
		// listeners.
		GoogleCloudMessagingManager.registrationSucceededEvent += registrationSucceededEvent;
		GoogleCloudMessagingManager.registrationFailedEvent += registrationFailedEvent;

		GoogleCloudMessaging.register( "YOUR_GCM_SENDER_ID" );
	}

	protected void alertButtonClicked( string text )
	{
	}


	/// <summary>
	/// fired when the token request comes back from the server. Send the token back to your server so it can
	/// send you notifications. Token is nil if there was an error and it will match what is passed into the error event
	/// </summary>
	protected void remoteRegistrationSucceeded( string deviceToken )
	{
		if (GameConstants.IS_KINDLE) {
			return;
		}
	}


	/// <summary>
	/// fired when the token request fails
	/// </summary>
	protected void remoteRegistrationFailed( string error )
	{
		if (GameConstants.IS_KINDLE) {
			return;
		}
	}
	
	/// <summary>
	/// Every entry is logged. A local notice is raised only when Title, Body and Ticker are all
	/// present; a value that isn't a string is passed on as null.
	/// </summary>
	private void androidRemoteNotificationReceived(Dictionary<string, object> notification) {
		foreach (KeyValuePair<string, object> entry in notification) {
			GameLog.warnSample(entry.Key.ToString() + " = " + entry.Value.ToString());
		}
		
		if (notification.ContainsKey("Title") && notification.ContainsKey("Body") && notification.ContainsKey("Ticker")) {
			ServiceLocator.LocalNotifManager.LocalNotifImmediate(notification["Title"] as string, notification["Body"] as string, notification["Ticker"] as string);
		}
	}

	/// <summary>
	/// fired when a remote notification is received
	/// </summary>
	private void remoteNotificationReceived( IDictionary notification )
	{
		if (GameConstants.IS_KINDLE) {
			return;
		}
	}
	

	/// <summary>
	/// fired when a remote notification is received but only at Launch
	/// </summary>
	private void remoteNotificationReceivedAtLaunch( IDictionary notification )
	{
	}
	
	//Android
	protected void alertButtonClickedEvent( string positiveButton )
	{
		EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClickedEvent;
		EtceteraAndroidManager.alertCancelledEvent -= alertCancelledEvent;
		
		GameLog.debug("alertButtonClickedEvent: " + positiveButton);
		// Only the button labelled "OK" goes on to register; any other button just closes the
		// prompt.
		if(positiveButton == "OK") {
			ServiceLocator.Stats.Count("AuthorizePush.Google.UserAccept");
			RequestRegisterFromUser();
		}
	}
	
	private void alertCancelledEvent() 
	{
		EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClickedEvent;
		EtceteraAndroidManager.alertCancelledEvent -= alertCancelledEvent;
		
		GameLog.debug("alertCancelledEvent");
	}

	private void notificationReceivedEvent(string extraData)
	{
		//Empty because it overrides the other notification event.
	}

	private void registrationSucceededEvent(string registrationId)
	{
		ServiceLocator.Stats.Count("AuthorizePush.Google.Success");

		GoogleCloudMessagingManager.registrationSucceededEvent -= registrationSucceededEvent;
		GoogleCloudMessagingManager.registrationFailedEvent -= registrationFailedEvent;
		GameLog.debug("registrationSucceededEvent: " + registrationId);

		// Marked as registered before the token transaction is queued, so a later failure to send
		// the token does not bring the prompt back.
		ServiceLocator.persistence.setProperty(pnAuthPersistenceKey, pnAuthRegisteredValue);

		RegisterPNTokenTransaction rpt = new RegisterPNTokenTransaction("Android", registrationId);
		rpt.queue();
	}

	private void registrationFailedEvent(string error)
	{
		ServiceLocator.Stats.Count("AuthorizePush.Google.Fail");

		GoogleCloudMessagingManager.registrationSucceededEvent -= registrationSucceededEvent;
		GoogleCloudMessagingManager.registrationFailedEvent -= registrationFailedEvent;
		GameLog.warn("registrationFailedEvent: " + error);
	}

	private void unregistrationFailedEvent(string error)
	{
		GameLog.warn("unregistrationFailedEvent: " + error);
	}

	private void unregistrationSucceededEvent()
	{
		GameLog.debug("UnregistrationSucceededEvent");
	}
}
