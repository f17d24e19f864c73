// Stand-in for the AppLovin ads plug-in: no rewarded video is ever filled; the listener object hears of it on a later frame.
using UnityEngine;

public static class AppLovin
{
	// How long the SDK takes to give up on a load.
	const float LoadTimeoutSeconds = 5f;

	// The object that hears of loads and shows.
	static string s_ListenerObjectName;

	public static void SetSdkKey(string sdkKey)
	{
		// No ad network to sign in to on this machine.
	}

	public static void InitializeSdk()
	{
		// No ad network to reach on this machine: loads and shows below report failure.
	}

	public static void SetUnityAdListener(string gameObjectName)
	{
		s_ListenerObjectName = gameObjectName;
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
		string target = s_ListenerObjectName;
		PluginCallbacks.Post(delay, () => PluginCallbacks.SendTo(target, "onAppLovinEventReceived", ev));
	}
}
