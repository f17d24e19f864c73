// Stand-in for the AppLovin ads plug-in: no rewarded video is ever filled; the listener object hears of it on a later frame.
using UnityEngine;

public static class AppLovin
{
	// How long the SDK takes to give up on a load.
	const float LoadTimeoutSeconds = 5f;

	public static string SdkKey { get; private set; }
	public static bool Initialized { get; private set; }
	public static string ListenerObjectName { get; private set; }

	public static void SetSdkKey(string sdkKey)
	{
		SdkKey = sdkKey;
	}

	public static void InitializeSdk()
	{
		Initialized = true;
	}

	public static void SetUnityAdListener(string gameObjectName)
	{
		ListenerObjectName = gameObjectName;
	}

	public static void LoadRewardedInterstitial()
	{
		Send(LoadTimeoutSeconds, "LOADREWARDEDFAILED");
	}

	public static void ShowRewardedInterstitial()
	{
		Send(0f, "DISPLAYFAILED");
	}

	static void Send(float delay, string ev)
	{
		string target = ListenerObjectName;
		PluginCallbacks.Post(delay, () => PluginCallbacks.SendTo(target, "onAppLovinEventReceived", ev));
	}
}
