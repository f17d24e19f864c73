/*
 * Rewarded-video provider backed by the AppLovin SDK. init reads priority and the SDK key from the
 * AppLovin settings subtree, starts the SDK and preloads a rewarded ad. onAppLovinEventReceived
 * then keeps videosAvailable as a count of loaded ads, requests a new ad after each failed load or
 * finished view, pauses game audio during playback and reports the outcome through the callback
 * set by ConfigureCallback.
 */
using UnityEngine;

public class AppLovinAdProvider : MonoBehaviour, IVideoAdProvider
{
	public int videosAvailable = 0;
	public VideoAdsManager.VideoFinished callback = null;
	public int priority = 1;

	public void init(VideoAdsManager manager)
	{
		string sdkKey = "YOUR_APPLOVIN_SDK_KEY";

		if (manager.RuntimeSettings != null && manager.RuntimeSettings.ContainsKey("AppLovin"))
		{
			var settings = manager.RuntimeSettings.GetSubtree("AppLovin");
			if(settings.ContainsKey("priority"))
			{
				priority = System.Convert.ToInt32(settings["priority"]);
			}
			if(settings.ContainsKey("SDKKey"))
			{
				sdkKey = System.Convert.ToString(settings["SDKKey"]);
			}
		}


		AppLovin.SetSdkKey(sdkKey);
		AppLovin.InitializeSdk();
		AppLovin.SetUnityAdListener("VideoAdsGameObject");
		AppLovin.LoadRewardedInterstitial();
	}

	/// <summary>
	/// Events are matched by substring in this order, so a string containing several keywords takes
	/// only the first matching branch.
	/// </summary>
	public void onAppLovinEventReceived(string ev)
	{
		if(ev.Contains("LOADEDREWARDED"))
		{
			videosAvailable++;
		}
		else if(ev.Contains("LOADFAILED"))
		{
			AppLovin.LoadRewardedInterstitial();
		}
		else if(ev.Contains("REWARDAPPROVED"))
		{
			// Without a configured callback the ad is neither counted down nor reloaded.
			if(callback != null)
			{
				videosAvailable--;
				AppLovin.LoadRewardedInterstitial();
				callback(true);
			}
		}
		else if(ev.Contains("USERCLOSEDEARLY"))
		{
			// An early close uses up the loaded ad just like a reward does, but reports false.
			if(callback != null)
			{
				videosAvailable--;
				AppLovin.LoadRewardedInterstitial();
				callback(false);
			}
		}
		else if(ev.Contains("VIDEOBEGAN"))
		{
			AudioListener.pause = true;
		}
		else if(ev.Contains("VIDEOSTOPPED"))
		{
			AudioListener.pause = false;
		}
	}

	public bool IsVideoAvailable()
	{
		return videosAvailable > 0;
	}
	public void ConfigureCallback(VideoAdsManager.VideoFinished callback)
	{
		this.callback = callback;
	}

	public void PlayVideo()
	{
		AppLovin.ShowRewardedInterstitial();
	}

	public string Name()
	{
		return "AppLovin";
	}

	public int Priority()
	{
		return priority;
	}
}
