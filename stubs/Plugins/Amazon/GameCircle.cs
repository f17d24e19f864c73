// Stand-in for the Amazon GameCircle plug-in: the service never becomes ready; Whispersync keeps its strings in memory.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameCircleManager : MonoBehaviour
{
}

public static class AGSClient
{
	public static event Action ServiceReadyEvent;
	public static event Action<string> ServiceNotReadyEvent;

	public static void Init(bool supportsLeaderboards, bool supportsAchievements, bool supportsWhispersync)
	{
		PluginCallbacks.Post(() =>
		{
			if (ServiceNotReadyEvent != null) ServiceNotReadyEvent("GameCircle is not available on this device");
		});
	}

	public static bool IsServiceReady()
	{
		return false;
	}
}

public static class AGSWhispersyncClient
{
	internal static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();

	public static AGSGameDataMap GetGameData()
	{
		return new AGSGameDataMap();
	}
}

public class AGSGameDataMap : IDisposable
{
	public AGSSyncableString GetLatestString(string name)
	{
		return new AGSSyncableString(name);
	}

	public void Dispose()
	{
	}
}

public class AGSSyncableString : IDisposable
{
	readonly string m_Name;

	public AGSSyncableString(string name)
	{
		m_Name = name;
	}

	public string GetValue()
	{
		string value;
		return AGSWhispersyncClient.Strings.TryGetValue(m_Name, out value) ? value : null;
	}

	public void Set(string value)
	{
		AGSWhispersyncClient.Strings[m_Name] = value;
	}

	public void Dispose()
	{
	}
}
