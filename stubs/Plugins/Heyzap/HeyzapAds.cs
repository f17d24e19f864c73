// Stand-in for the Heyzap ads plug-in: no ad is ever filled; fetches and shows report failure to the display listener on a later frame.
using System;
using UnityEngine;

public static class HeyzapAds
{
	public const int FLAG_NO_OPTIONS = 0;

	public static void start(string publisherId, int options)
	{
		// No ad network to reach on this machine: fetch and show below report failure.
	}
}

public static class HZIncentivizedAd
{
	public delegate void AdDisplayListener(string state, string tag);

	static AdDisplayListener s_Listener;

	public static void setDisplayListener(AdDisplayListener listener)
	{
		s_Listener = listener;
	}

	public static void fetch(string tag)
	{
		Report("fetch_failed", tag);
	}

	public static bool isAvailable(string tag)
	{
		return false;
	}

	public static void show(string tag)
	{
		Report("show_failed", tag);
	}

	static void Report(string state, string tag)
	{
		PluginCallbacks.Post(() =>
		{
			if (s_Listener != null) s_Listener(state, tag);
		});
	}
}
