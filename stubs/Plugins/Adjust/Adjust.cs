// Stand-in for the Adjust attribution plug-in: keeps its app token and environment, and whether tracking was started.
using UnityEngine;

public class Adjust : MonoBehaviour
{
	public string appToken;
	public com.adjust.sdk.AdjustUtil.AdjustEnvironment environment = com.adjust.sdk.AdjustUtil.AdjustEnvironment.Sandbox;

	public bool IsLogging { get; private set; }

	public void StartLogging()
	{
		IsLogging = true;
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
