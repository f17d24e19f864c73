using System.Collections.Generic;
using UnityEngine;

/**************************************************
   
   CountlyStatsManager.cs
   
**************************************************/


public class CountlyStatsManager
{
	/// <summary>
	/// Created in Init; every Count overload needs Init to have run first.
	/// </summary>
	protected Countly Countly;
	
	/**
		INIT STUFF 
	**/

	public static string COUNTLY_APP_ID = "YOUR_COUNTLY_APP_KEY";
	
	private bool m_Enabled = false;
	
	public bool Enabled {
		get { return m_Enabled; }
		set { m_Enabled = value; }	
	}
	
	public void Init(GameObject root)
	{				
		// create the game object
		GameObject go = new GameObject();
		go.name = "Countly";
		
		// make it a child of the root
		go.transform.parent = root.transform;

		// but now lets kick it off
		Countly = go.AddComponent<Countly>() as Countly;
		
		// these need to be set before calling start
		Countly.AppKey = COUNTLY_APP_ID;
		Countly.ServerURL = "https://cloud.count.ly";	
	
		Countly.AutoStart = true;
				
		// between one and ten events, but it uses a timeout as well, so keep the timeouts lower than this value for fastest time to live since the package size is much larger than our events are generally
		Countly.PackageSizeForEvents = 10; 
		
		// timeout interval after unsuccessful attempt to send data to server (in seconds)
		Countly.SleepAfterFailedTry = 5f; // seconds
		
		// time interval between checking and sending data 
		Countly.DataCheckPeriod = 10f;	

		// time interval for sending keep-alive (to count online users)
		Countly.KeepAliveSendPeriod = 130f;
		
		// what is our version
		Countly.AppVersion = GameConstants.APP_VERSION;		
	}
	
	public void Count(string EventName, float val)
	{	
		Count (EventName, val, null);
	}
	
	public void Count(string EventName, Dictionary<string,string> args)
	{
		// Attribute-only events record a sum of 1.0 per call.
		Count (EventName, 1.0f, args);	
	}
	
	/// <summary>
	/// Each call posts one occurrence with val as its sum, so two calls with val 3 total count 2,
	/// sum 6.
	/// </summary>
	public void Count(string EventName, float val, Dictionary<string,string> args)
	{
		CountlyEvent newEvent = new CountlyEvent();
		newEvent.Key = EventName;
		
		// the value
		newEvent.Sum = (double)val;
		
		// A null dictionary leaves Segmentation unset rather than empty.
		if(args != null)
		{
			// attach my args
			newEvent.Segmentation = args;
		}

		// and the count
		newEvent.Count = 1;
				
		// write it
		Countly.PostEvent(newEvent);
	}			
}
