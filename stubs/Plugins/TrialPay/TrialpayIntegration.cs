// Stand-in for the TrialPay plug-in: no offer is ever available; opening the offer wall reports that to the registered object on a later frame.
using System.Collections.Generic;
using UnityEngine;

public class TrialpayIntegration
{
	static TrialpayIntegration s_Instance;

	public string Sid { get; private set; }
	public string MessageObjectName { get; private set; }
	public string MessageMethodName { get; private set; }
	public readonly Dictionary<string, string> VicByTouchpoint = new Dictionary<string, string>();
	public readonly List<string> CheckedTouchpoints = new List<string>();

	public static TrialpayIntegration getInstance()
	{
		if (s_Instance == null)
		{
			s_Instance = new TrialpayIntegration();
		}
		return s_Instance;
	}

	public void setSid(string sid)
	{
		Sid = sid;
	}

	public void registerUnitySendMessage(string objectName, string methodName)
	{
		MessageObjectName = objectName;
		MessageMethodName = methodName;
	}

	public void registerVic(string touchpointName, string vic)
	{
		VicByTouchpoint[touchpointName] = vic;
	}

	public void startAvailabilityCheck(string touchpointName)
	{
		if (!CheckedTouchpoints.Contains(touchpointName))
		{
			CheckedTouchpoints.Add(touchpointName);
		}
	}

	public bool isAvailable(string touchpointName)
	{
		return false;
	}

	public void openOfferwallForTouchpoint(string touchpointName)
	{
		string target = MessageObjectName;
		string method = MessageMethodName;
		PluginCallbacks.Post(() => PluginCallbacks.SendTo(target, method, "offerwall_unavailable:" + touchpointName));
	}
}
