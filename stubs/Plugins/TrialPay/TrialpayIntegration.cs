// Stand-in for the TrialPay plug-in: no offer is ever available; opening the offer wall reports that to the registered object on a later frame.
using UnityEngine;

public class TrialpayIntegration
{
	static TrialpayIntegration s_Instance;

	// Where the plug-in's messages go.
	string m_MessageObjectName;
	string m_MessageMethodName;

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
		// No offer service to sign in to on this machine.
	}

	public void registerUnitySendMessage(string objectName, string methodName)
	{
		m_MessageObjectName = objectName;
		m_MessageMethodName = methodName;
	}

	public void registerVic(string touchpointName, string vic)
	{
		// Offers are never available here, whatever the touchpoint.
	}

	public void startAvailabilityCheck(string touchpointName)
	{
		// The check finds no offer: isAvailable stays false.
	}

	public bool isAvailable(string touchpointName)
	{
		return false;
	}

	public void openOfferwallForTouchpoint(string touchpointName)
	{
		string target = m_MessageObjectName;
		string method = m_MessageMethodName;
		PluginCallbacks.Post(() => PluginCallbacks.SendTo(target, method, "offerwall_unavailable:" + touchpointName));
	}
}
