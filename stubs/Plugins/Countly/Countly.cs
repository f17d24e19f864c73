// Stand-in for the Countly analytics plug-in: keeps its settings and the events posted to it.
using System.Collections.Generic;
using UnityEngine;

public class Countly : MonoBehaviour
{
	public string AppKey;
	public string ServerURL;
	public string AppVersion;
	public bool AutoStart;
	public int PackageSizeForEvents;
	public float SleepAfterFailedTry;
	public float DataCheckPeriod;
	public float KeepAliveSendPeriod;

	public readonly List<CountlyEvent> Events = new List<CountlyEvent>();

	public void PostEvent(CountlyEvent countlyEvent)
	{
		Events.Add(countlyEvent);
	}
}

public class CountlyEvent
{
	public string Key;
	public int Count;
	public double Sum;
	public Dictionary<string, string> Segmentation;
}
