using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Wraps one asset bundle fetched through the resource cache, queues callers until it arrives, and
/// caches assets loaded from it.
/// </summary>
public class CompositeBundle
{
	/// <summary>
	/// The first caller to Load waits here; every later caller goes into Callbacks, and all of them
	/// are called once the bundle arrives.
	/// </summary>
	protected BundleLoaded BundleReadyCallback;
	
	public string bundleName;

	public bool Loaded;
	public bool Failed;
	public bool IsPrefetch;
	public AssetBundle Bundle;

	protected BundleContents m_Contents;
	public List<BundleLoaded> Callbacks;

	//Objects that have been instantiated out of this bundle
	protected Dictionary<string, Object> LoadedObjects = new Dictionary<string, Object>();

	public static bool IsBundleLoaded(string bundleName)
	{
		// The bundle name is passed twice and the version is 1, matching the arguments Load gives
		// FetchAssetBundle.
		return ServiceLocator.ResourceCache.IsBundleLoaded(bundleName, bundleName, 1);
	}

	public void Eject()
	{
		if(Loaded)
		{
			ServiceLocator.ResourceCache.EjectBundle(bundleName);
		}
	}

	/// <summary>
	/// Warnings are logged but loading still goes ahead; the real guard is the null check on Bundle
	/// below.
	/// </summary>
	public Object GetGameObject(string assetName)
	{
		if(!Loaded)
		{
			GameLog.warn("Trying to load an asset before finished loading");		
		}
		if(Failed)
		{
			GameLog.warn("Trying to load an asset bundle that failed to load");		
		}

		if(string.IsNullOrEmpty(assetName) || Bundle == null)
		{
			return null;
		}

		//This is done because AssetBundle.Load doesn't keep around a reference to the object it loads
		if(!LoadedObjects.ContainsKey(assetName))
		{
			// A null result is cached as well, so a missing asset is looked up only once and
			// returns null from then on.
			LoadedObjects[assetName] = Bundle.LoadAsset(assetName);
		}

		return LoadedObjects[assetName];
	}

	public bool HasObject(string assetName)
	{
		// Throws if called before the bundle has loaded, because m_Contents is set only in
		// OnBundleLoaded.
		return m_Contents.Listing.Contains(assetName);
	}

	public GameObject CreateObject(string assetName, bool supressError = false)
	{
		Object gameObject = GetGameObject(assetName);
		if(gameObject != null)
		{
			return (GameObject)Object.Instantiate(gameObject);
		}
		else
		{
			if(!supressError)
			{
				GameLog.error("Couldn't instantiate " + assetName + " out of bundle " + bundleName);
				ListContents();
			}
			return null;
		}
	}

	public void Load(BundleLoaded callback)
	{
		// Once loaded, the callback runs synchronously, before Load returns.
		if(Loaded)
		{
			callback( this );
		}
		else
		{
			if(BundleReadyCallback != null)
			{
				if(Callbacks == null)
				{
					Callbacks = new List<BundleLoaded>();
				}
				Callbacks.Add(callback);
				return;
			}
			else
			{
				BundleReadyCallback = callback;
			}

			//Fonts, Localization and GameDataBundle must not unload because the game breaks when they do as there is no mechanism
			//for them being re-loaded
			bool shouldUnload = (!bundleName.Contains("Fonts") && !bundleName.Contains("Localization") && !bundleName.Contains("GameData"));

			// Only the first call to Load while the bundle is pending issues a fetch. Its
			// completion runs OnBundleLoaded, which calls back all callbacks registered so far.
			ServiceLocator.ResourceCache.FetchAssetBundle(bundleName, bundleName, 1, shouldUnload, IsPrefetch, (ab) => {OnBundleLoaded(ab);});
		}
	}
	
	public List<string> Contents
	{
		get { return m_Contents.Listing; }
	}

	public void ListContents()
	{
		GameLog.warn("=================");
		GameLog.warn("Contents of bundle " + bundleName);
		GameLog.warn("=================");
		foreach(string s in Contents)
		{
			GameLog.warn(s);
		}
		GameLog.warn("=================");
	}
		
	/// <summary>
	/// A null bundle marks the load as failed only for a normal load. A failed prefetch still
	/// counts as Loaded, with Failed left false.
	/// </summary>
	void OnBundleLoaded(AssetBundle ab)
	{
		Bundle = ab;

		if(ab == null && !IsPrefetch)
		{
			Failed = true;
		}

		Loaded = true;

		// Runs even when ab is null, so BundleContents.Load has to accept a null bundle.
		m_Contents = BundleContents.Load(ab);

        if (BundleReadyCallback != null)
        {
			BundleReadyCallback(this);
        }

		if(Callbacks != null)
		{
			foreach(BundleLoaded callback in Callbacks)
			{
				if(callback != null)
				{
					callback(this);
				}
			}
		}
	}
}
