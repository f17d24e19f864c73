/*
 * Parses a TextAsset's JSON into a dictionary and caches the result by the asset's instance id, so
 * repeat calls for the same asset skip parsing. Parse failures are logged and return null.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class JSONCacheManager {

	/// <summary>
	/// The constructor and init leave this null, so it must be assigned before fetchOrParse runs.
	/// </summary>
	public Dictionary<int, Dictionary<string, object>> dataCache;

	public bool disableCache = false;
		
	public JSONCacheManager()
	{

	}

	public void init() 
	{
	}

	protected void preparseRigData()
	{

	}

	public Dictionary<string, object> fetchOrParse(TextAsset ta) {

		// disableCache only skips the lookup; fresh parses are still written into the cache.
		if (dataCache.ContainsKey(ta.GetInstanceID()) && !disableCache) {

			return dataCache[ta.GetInstanceID()];
		}

		try {
			object od = Json.Deserialize(ta.text);
			// JSON whose top level is not an object becomes null here, and that null is cached.
			Dictionary<string, object> parsedData = od as Dictionary<string, object>;

			dataCache[ta.GetInstanceID()] = parsedData;
			
			return parsedData;
		} catch (Exception e) {
			GameLog.fatal("Caught exception parsing " + ta.name + ": " + ta.text);
			GameLog.exception(e);
			return null;
		}
	}


}
