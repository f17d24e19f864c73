/*
 * Video ad provider backed by the TrialPay offerwall under the touchpoint id Interstitial. init
 * takes priority and VIC ids from the TrialPay settings subtree, registers this object's
 * TrialpayMessage as the message receiver and starts an availability check. IsVideoAvailable and
 * PlayVideo then query and open that same touchpoint.
 */
using UnityEngine;

public class TrialPayAdProvider : MonoBehaviour, IVideoAdProvider
{
	public int priority = 0;
	public VideoAdsManager.VideoFinished callback = null;


	public string iOSVIC = "YOUR_TRIALPAY_IOS_VIC";
	public string AndroidVIC = "YOUR_TRIALPAY_ANDROID_VIC";

	public void init(VideoAdsManager manager)
	{
		// Settings override only the keys they contain; missing keys keep the field defaults.
		if (manager.RuntimeSettings != null && manager.RuntimeSettings.ContainsKey("TrialPay"))
		{
			var settings = manager.RuntimeSettings.GetSubtree("TrialPay");
			if(settings.ContainsKey("priority"))
			{
				priority = System.Convert.ToInt32(settings["priority"]);
			}
			if(settings.ContainsKey("iOSVIC"))
			{
				iOSVIC = System.Convert.ToString(settings["iOSVIC"]);
			}
			if(settings.ContainsKey("AndroidVIC"))
			{
				AndroidVIC = System.Convert.ToString(settings["AndroidVIC"]);
			}
		}

		var trialpay = TrialpayIntegration.getInstance();
		trialpay.setSid("Th1234");
		// Messages are routed by this GameObject's name to the method named TrialpayMessage, so
		// renaming either one stops delivery.
		trialpay.registerUnitySendMessage(name, "TrialpayMessage");
		var vicId = "Interstitial";
		trialpay.registerVic(vicId, AndroidVIC);
		trialpay.startAvailabilityCheck(vicId);
	}

	/// <summary>
	/// Game audio is paused while the offerwall is open; closing it reports true to the callback
	/// however the user left, then restores audio. Any other message is only logged.
	/// </summary>
	public void TrialpayMessage(string message)
	{
		if(message.Contains("offerwall_open"))
		{
			AudioListener.pause = true;
		}
		else if(message.Contains("offerwall_close"))
		{
			if(callback != null)
			{
				callback(true);
			}
			AudioListener.pause = false;
		}
		else
		{
			GameLog.debugWarn("TP Message: " + message);
		}

	}

	public bool IsVideoAvailable()
	{
		return TrialpayIntegration.getInstance().isAvailable("Interstitial");
	}

	public void ConfigureCallback(VideoAdsManager.VideoFinished callback)
	{
		this.callback = callback;
	}

	public void PlayVideo()
	{
		TrialpayIntegration.getInstance().openOfferwallForTouchpoint("Interstitial");
	}

	public string Name()
	{
		return "TrialPay";
	}

	public int Priority()
	{
		return priority;
	}
}
