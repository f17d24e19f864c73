// Stand-in for the Adjust attribution plug-in: keeps its app token and environment and logs when tracking starts; no attribution server is reached from this machine.
using UnityEngine;

public class Adjust : MonoBehaviour
{
	public string appToken;
	public com.adjust.sdk.AdjustUtil.AdjustEnvironment environment = com.adjust.sdk.AdjustUtil.AdjustEnvironment.Sandbox;

	public void StartLogging()
	{
		Debug.Log("Adjust: tracking started for " + appToken + " (" + environment + ")");
	}
}

namespace com.adjust.sdk
{
	public static class AdjustUtil
	{
		public enum AdjustEnvironment
		{
			Sandbox,
			Production
		}
	}
}
