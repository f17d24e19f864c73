using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using UnityEngine;

public delegate void AudioAssetReady(AudioClip go);

/// <summary>
/// Loads asset bundles from cloudfront (with static caching).
/// Loads prefabs from local resource bundle.
/// </summary>
public class ResourceCache
{
    protected CompositeBundle RigBundle;
    protected Callback RigBundleReadyCallback;
    public Dictionary<string, UnityEngine.Object> CachedAssets = new Dictionary<string, UnityEngine.Object>();
    public Dictionary<string, TextAsset> CachedTextAssets = new Dictionary<string, TextAsset>();

    public Dictionary<string, int> IssuedAssets = new Dictionary<string, int>();

    /// <summary>
    /// Holds loaded asset bundles.
    /// </summary>
    public Dictionary<string, Dictionary<string, AssetBundle>> LoadedBundles = new Dictionary<string, Dictionary<string, AssetBundle>>();

    /// <summary>
    /// Holds loaded composite bundles
    /// </summary>
    private Dictionary<string, Dictionary<string, CompositeBundle>> LoadedCompositeBundles = new Dictionary<string, Dictionary<string, CompositeBundle>>();
    /// <summary>
    /// BundleRefCount is a set of reference counts for each loaded bundle so the bundle can be disposed at the appropriate time.
    /// </summary>
    public Dictionary<string, Dictionary<string, int>> BundleRefCount = new Dictionary<string, Dictionary<string, int>>();
    /// <summary>
    /// Holds references to the loaded TK2D sprite resources
    /// </summary>
    public Dictionary<string, tk2dResource> CachedTk2DAssets = new Dictionary<string, tk2dResource>();

    /// <summary>
    /// Holds a set of fixture names to their resource path. This is used in the editor for finding assets.
    /// </summary>
    private Dictionary<string, string> BundledFixturePaths = new Dictionary<string, string>();

    /// <summary>
    /// Holds a set of versions keyed by bundle name.
    /// </summary>
    public Dictionary<string, Dictionary<string, int>> assetVersions = new Dictionary<string, Dictionary<string, int>>();

    /// <summary>
    /// Initializes the resource cache. Loads the asset manifest as well as initializes the local fixture cache in the editor only.
    /// </summary>
	public void init()
	{		
        assetVersions["Hx"] = new Dictionary<string, int>();
        assetVersions["1x"] = new Dictionary<string, int>();
        assetVersions["2x"] = new Dictionary<string, int>();
        assetVersions["4x"] = new Dictionary<string, int>();

        LoadedBundles["Hx"] = new Dictionary<string, AssetBundle>();
        LoadedBundles["1x"] = new Dictionary<string, AssetBundle>();
        LoadedBundles["2x"] = new Dictionary<string, AssetBundle>();
        LoadedBundles["4x"] = new Dictionary<string, AssetBundle>();

        LoadedCompositeBundles["Hx"] = new Dictionary<string, CompositeBundle>();
        LoadedCompositeBundles["1x"] = new Dictionary<string, CompositeBundle>();
        LoadedCompositeBundles["2x"] = new Dictionary<string, CompositeBundle>();
        LoadedCompositeBundles["4x"] = new Dictionary<string, CompositeBundle>();

        BundleRefCount["Hx"] = new Dictionary<string, int>();
        BundleRefCount["1x"] = new Dictionary<string, int>();
        BundleRefCount["2x"] = new Dictionary<string, int>();
        BundleRefCount["4x"] = new Dictionary<string, int>();

		if(GameConstants.isEditor)
		{
			DirectoryInfo dir = new DirectoryInfo("Assets/Fixtures");
			List<DirectoryInfo> directories = new List<DirectoryInfo>();
			directories.AddRange(dir.GetDirectories());
			while(directories.Count > 0)
			{
				DirectoryInfo subDir = directories[0];
				directories.RemoveAt(0);
				if(subDir.Name == "Bundled")
				{
					foreach(FileInfo file in subDir.GetFiles())
					{
						if(!file.Name.Contains(".meta") && file.Name.Contains(".prefab"))
						{
                            string path = "Assets/Fixtures" + file.FullName.Replace("\\", "/").Split(new string[] { "Assets/Fixtures" }, StringSplitOptions.None)[1];
                            BundledFixturePaths[file.Name.Replace(".prefab", string.Empty)] = path;
						}
					}
				}
				else
				{
					directories.AddRange(subDir.GetDirectories());
				}
			}
		}
	}
		
    /// <summary>
    /// Initializes the "Rig" bundle that handles skeletal animation.
    /// </summary>
    /// <param name="callback">Callback.</param>
    public void InitializeRigBundle(Callback callback)
    {
        RigBundleReadyCallback = callback;
        RigBundle = new CompositeBundle();
        RigBundle.bundleName = "Rigs";
        RigBundle.Load(OnRigBundleLoaded);
    }

    protected void OnRigBundleLoaded(CompositeBundle bundle)
    {
        RigBundleReadyCallback();
    }

    /// <summary>
    /// Fetches asset from the bundled Rigs bundle.
    /// </summary>
    /// <returns>The asset.</returns>
    /// <param name="assetName">Asset name.</param>
    public TextAsset FetchBundledRig(string assetName)
    {
        assetName += ".bytes";
        TextAsset result = (TextAsset)(UnityEngine.Object)RigBundle.GetGameObject(assetName);

        if (result == null)
        {
            GameLog.warn("Bundled Text Asset " + assetName + " was null!!!");
        }

        return result;
    }

    /// <summary>
    /// Loads the asset manifest. Must have already downloaded it from server before this.
    /// </summary>
    /// <param name="manifestRaw">Manifest raw.</param>
    public void LoadAssetManifest(string manifestRaw)
    {
        if (manifestRaw != null)
        {
            string[] assetLines = manifestRaw.Split('\n');
            for (int i = 0; i < assetLines.Length; i++)
            {
                string[] parts = assetLines[i].Split(',');
                if (parts.Length == 2)
                {
                    string path = parts[0];
                    string version = parts[1];
                    string[] pathparts = path.Split('/');
                    string fileName = pathparts[pathparts.Length-1];
                    string folderName = pathparts[pathparts.Length-2];
                    fileName = fileName.Replace(".prefab", string.Empty);
                    fileName = fileName.Replace(".png", string.Empty);
                    fileName = fileName.Replace(".wav",string.Empty);
                    fileName = fileName.Replace(".mp3",string.Empty);
                    if (folderName == "Directory" || folderName == "Icons" || folderName == "Rigs")
                    {
                        int ver = Convert.ToInt32(version);
                        if(assetVersions["1x"].ContainsKey(fileName) && ver < assetVersions["1x"][fileName])
                        {
                            continue;
                        }
                        assetVersions["Hx"][fileName] = ver;
                        assetVersions["1x"][fileName] = ver;
                        assetVersions["2x"][fileName] = ver;
                        assetVersions["4x"][fileName] = ver;
                    }
                    else if (assetVersions.ContainsKey(folderName))
                    {
                        assetVersions[folderName][fileName] = Convert.ToInt32(version);
                    }
                }
            }
        }
    }

    public int GetAssetVersion(string bundleName, string size)
    {
        if (assetVersions.ContainsKey(size) && assetVersions[size].ContainsKey(bundleName))
        {
            return assetVersions[size][bundleName];
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Gets the game object from local disk cache. Must be a valid prefab for this to work.
    /// </summary>
    /// <returns>The game object.</returns>
    /// <param name="key">Key.</param>
    public GameObject GetGameObject(string key)
    {
        if (string.IsNullOrEmpty(key)) return null;
        if (!CachedAssets.ContainsKey(key))
        {
            if (!IssuedAssets.ContainsKey(key))
            {
                IssuedAssets[key] = 0;
            }
            UnityEngine.Object loadedObject = UnityEngine.Resources.Load(key);
            if(loadedObject is GameObject)
            {
                CachedAssets[key] = loadedObject as GameObject;
            }
            else
            {
                GameLog.info(key + " was not a game object");
                return null;
            }
        }
        return CachedAssets[key] as GameObject;
    }
    /// <summary>
    /// Fetches the t k2 d asset.
    /// </summary>
    /// <returns>The t k2 d asset.</returns>
    /// <param name="key">Key.</param>
    public tk2dResource GetTk2DAsset(string key)
    {
        if (!CachedTk2DAssets.ContainsKey(key)) CachedTk2DAssets[key] = UnityEngine.Resources.Load(key, typeof(tk2dResource)) as tk2dResource;
        return CachedTk2DAssets[key];
    }
    /// <summary>
    /// Creates the text asset from a downloaded bundle.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="callback">Callback.</param>
    public void CreateTextAsset(string key, TextAssetReady callback)
    {
        if (key == "Female_rig.skel" ||
            key == "Male_rig.skel")
        {
            callback(FetchBundledRig(key));
        }
        else
        {
            callback(FetchTextAssetFromDisk(key));
        }
    }

    /// <summary>
    /// Initiates a prefetch with no callback
    /// </summary>
    /// <param name="key">Key to prefetch</param>
    public void Prefetch(string key)
    {
        Prefetch(key, delegate(GameObject go)
        {
            GameObject.Destroy(go);
        });
    }

    /// <summary>
    /// Prefetches the given key
    /// </summary>
    /// <param name="key">Key to prefetch</param>
    /// <param name="callback">Callback when prefetch completed</param>
    public void Prefetch(string key, AssetReady callback)
    {
       Create (key, 1, ServiceLocator.MainGame.gameObject, false, false, callback, false, false, true);
    }

    /// <summary>
    /// Creates the game object from a bundled asset by prefix. Handles 3 prefixes: 
    /// prefab - prefab:ExactPrefabNameHere
    /// icon - icon:BUNDLENAME
    /// chiclet - chiclet:BUNDLENAME
    /// bundle - just the non-composite bundle.
    /// 
    /// Composite bundles are formatted as such: ASSETPREFIX_BUNDLENAME_OBJECTNAME. Example: 'chat_p31_chat_bg_left'
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="caller">Caller.</param>
    public void Create(string key, GameObject caller, AssetReady callback, bool forceTk2d = false)
    {
		Create(key, 1, caller, false, false, callback, false, forceTk2d, false);
    }

    /// <summary>
    /// Creates the game object from a bundled asset by prefix. If silent is true, will not error if it fails to load
    /// Handles 3 prefixes: 
    /// prefab - prefab:ExactPrefabNameHere
    /// icon - icon:BUNDLENAME
    /// chiclet - chiclet:BUNDLENAME
    /// bundle - just the non-composite bundle.
    /// 
    /// Composite bundles are formatted as such: ASSETPREFIX_BUNDLENAME_OBJECTNAME. Example: 'chat_p31_chat_bg_left'
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="caller">Caller.</param>
	public void Create(string key, GameObject caller, bool silent, AssetReady callback, bool forceTk2d = false)
    {
		Create(key, 1, caller, false, silent, callback, false, forceTk2d, false);
    }

	public void FetchBundledAudio(string key, int size, bool allowDefault, bool silent, bool isPrefetch, AudioAssetReady callback)
    {
        int assetVersion = 1;

		
        string reqPlatform = GameConstants.ASSET_PLATFORM;
		
        if (size > 1 && !GameConstants.isEditor)
        {
            reqPlatform = "2x";
        }
        else if (size < 1)
        {
            reqPlatform = "Hx";
        }

		string extension = ".wav";
		string folder = "WAV/";

		if (key.Contains(":"))
		{
			string[] keyInfo = key.Split(':');
			key = keyInfo[1];
			
			if (keyInfo[0].ToUpper() == "MP3")
			{
				extension = ".mp3";
				folder = "MP3/";
			}
		}
		
		if (GameConstants.isEditor)
		{
		}
		else
		{
			ServiceLocator.ResourceCache.FetchAssetBundle(key, key, assetVersion, extension, true, isPrefetch, delegate(AssetBundle ab) {
				if (isPrefetch)
				{
					callback(null);
					return;
				}

				if (ab != null)
				{
					AudioClip clip = (ab.mainAsset as AudioClip);
                    if (callback != null) callback(clip);
				}
			} );
		}		
    }

    /// <summary>
    /// Returns a callback that respects with null object if the caller no longer exists.
    /// </summary>
    /// <param name="caller">Caller.</param>
    /// <param name="callback">Callback.</param>
    public AssetReady CreateNestedCallback(GameObject caller, AssetReady callback)
    {
        return delegate(GameObject go)
        {
            if (caller == null)
            {
                GameObject.Destroy(go);
            }
            else
            {
                callback(go);
            }
        };
    }

    /// <summary>
    /// Fetches a prefab or bundle by size. exposed for all bundle possibilities but used for the NGUI creation post bundling.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="size">Size.</param>
    /// <param name="caller">Caller.</param>
    /// <param name="allowDefault">If set to <c>true</c> allow default placeholder.</param>
    /// <param name="silent">If set to <c>true</c> will suppress errors.</param>
    /// <param name="callback">Callback.</param>
    public void Create(string key, int size, GameObject caller, bool allowDefault, bool silent, AssetReady callback, bool hasDelayed = false, bool useTk2d = false, bool isPrefetch = false)
    {
        if (caller == null)
        {
            callback(null);
            return;
        }

        int assetVersion = 1;

        string reqPlatform = GameConstants.ASSET_PLATFORM;

        if (size > 1 && !GameConstants.isEditor)
        {
            reqPlatform = "2x";
        }
        else if (size < 1)
        {
            reqPlatform = "Hx";
        }

        AssetReady nestedCallback = CreateNestedCallback(caller, callback);

        if (key.Contains(":"))
        {

            string[] bundleInfo = key.Split(':');

            if (bundleInfo[0] == "prefab") // Prefab function
            {
                nestedCallback(FetchPrefabFromDisk(key, allowDefault, silent));
                return;
            }
            
            // simulate delay to prepare for the wire
            if (!hasDelayed && GameConstants.isEditor && GameConstants.SIMULATE_NETWORK_DELAY)
            {
                float lag = 1.2f;
                ServiceLocator.CoroutineEngine.SetTimeout(lag, delegate()
                    {
                        ServiceLocator.ResourceCache.Create(key, size, caller, allowDefault, silent, callback, true, useTk2d, false);
                    });
                return;
            }

            if (bundleInfo[0] == "chiclet") // Chiclet function
            {
                if (GameConstants.isEditor)
                {
                    return;
                }
                ServiceLocator.ResourceCache.FetchAssetBundle(bundleInfo[1], bundleInfo[1], assetVersion, ".prefab", true, isPrefetch, delegate(AssetBundle ab)
                        {
                            if (isPrefetch)
                            {
                                callback(null);
                                return;
                            }

                            GameObject loadedObject = null;
                            if (null != ab) // Attemps to retrieve the icon object
                            {
                                loadedObject = ab.mainAsset as GameObject;
                            }

                            if (loadedObject != null)
                            {
                                loadedObject = GameObject.Instantiate(loadedObject) as GameObject;
                                BundledAssetAutoDestruct autoDest = loadedObject.AddComponent<BundledAssetAutoDestruct>();
                                autoDest.BundleName = bundleInfo[1];
                            }
                            else
                            {
                                loadedObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("IconPlaceHolder");
                            }

                            if (callback != null)
                            {
                                nestedCallback(loadedObject);
                            }
                        });
            }
            else if (bundleInfo [0] == "icon" || bundleInfo [0] == "profile" || bundleInfo[0] == "quest") // Icon function, also used for Avatars
            {
                if (GameConstants.isEditor)
                {                    
                    return;
                }

                ServiceLocator.ResourceCache.FetchAssetBundle(bundleInfo[1], bundleInfo[1], assetVersion, ".png", true, isPrefetch, delegate(AssetBundle ab)
                        {
                            if (isPrefetch)
                            {
                                callback(null);
                                return;
                            }

                            GameObject loadedObject = null;
                            if (null != ab) // Attemps to retrieve the icon object
                            {
                                Texture iconTexture = ab.mainAsset as Texture;
                                if (null == iconTexture)
                                {
                                    loadedObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("IconPlaceHolder");
                                }
                                else
                                {
                                    loadedObject = new GameObject();
                                    BundledAssetAutoDestruct autoDest = loadedObject.AddComponent<BundledAssetAutoDestruct>();
                                    autoDest.BundleName = bundleInfo[1];

                                    if (useTk2d)
                                    {
                                        var tcTk2d = loadedObject.AddComponent<tk2dSpriteFromTexture>();
                                        tcTk2d.texture = iconTexture;
                                        tcTk2d.ForceBuild();
                                        tcTk2d.Sprite.MakePixelPerfect();
                                    }
                                    else
                                    {
                                        UITexture uiTexture = loadedObject.AddComponent<UITexture>();
                                        uiTexture.mainTexture = iconTexture;
                                        uiTexture.MakePixelPerfect();
                                    }

                                    loadedObject.name = bundleInfo[1];
                                }
                            }
                            else
                            {
                                loadedObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("IconPlaceHolder");
                            }

                            if (callback != null)
                            {
                                nestedCallback(loadedObject);
                            }
                        });
            }
            else if (bundleInfo[0] == "bundle")
            {
                ServiceLocator.ResourceCache.FetchBundledAsset(bundleInfo[1], nestedCallback);
            }
            else // Composite bundles based object fetch
            {
                string composite = reqPlatform + "_" + bundleInfo[0] + "_" + bundleInfo[0];
                if (LoadedCompositeBundles[reqPlatform].ContainsKey(composite)) // Loaded composites resource
                {
					if (isPrefetch)
					{
                        callback(null);
						return;
					}

                    BundleRefCount[reqPlatform][composite]++;
                    if (LoadedCompositeBundles[reqPlatform][composite].Loaded) // Check if it is loaded
                    {
                        nestedCallback(LoadedCompositeBundles[reqPlatform][composite].CreateObject(bundleInfo[1], false));
                    }
                    else
                    {
                        LoadedCompositeBundles[reqPlatform][composite].Callbacks.Add(delegate(CompositeBundle go)
                            {
                                GameObject lgo = go.CreateObject(bundleInfo[1], false);
                                if (lgo != null)
                                {
                                    BundledAssetAutoDestruct autoDest = lgo.AddComponent<BundledAssetAutoDestruct>();
                                    autoDest.BundleName = bundleInfo[1];
                                }
                                nestedCallback(lgo);
                            });
                    }
                }
                else // No composite resource found
                {
                    CompositeBundle cb = new CompositeBundle();
                    cb.bundleName = bundleInfo[0];
					cb.IsPrefetch = isPrefetch;
                    cb.Load(delegate(CompositeBundle go)
                        {
                            if (isPrefetch)
                            {
                                callback(null);
                            	return;
                            }

                            LoadedCompositeBundles[reqPlatform][composite] = cb;
                            BundleRefCount[reqPlatform][composite] = 1;

                            GameObject lgo = go.CreateObject(bundleInfo[1], false);
                            if (lgo != null)
                            {
                                BundledAssetAutoDestruct autoDest = lgo.AddComponent<BundledAssetAutoDestruct>();
                                autoDest.BundleName = bundleInfo[1];
                            }
                            nestedCallback(lgo);
                        });
                }
            }
        }
        else
        {
            nestedCallback(FetchPrefabFromDisk(key, allowDefault, silent));
        }
    }

    /// <summary>
    /// Issues a text asset from local cache.
    /// </summary>
    /// <returns>The text asset from disk.</returns>
    /// <param name="key">Key.</param>
    public TextAsset FetchTextAssetFromDisk(string key)
    {
        if (!CachedTextAssets.ContainsKey(key))
        {
            TextAsset loadedObject = (TextAsset) UnityEngine.Resources.Load(key);

            if (loadedObject != null)
            {
                CachedTextAssets[key] = loadedObject;
            }
            else
            {
                GameLog.warn("FAILED TO LOAD TEXT ASSET " + key);
                return null;
            }
        }
		
        return CachedTextAssets[key];
    }

    /// <summary>
    /// Convenience method to fetch prefab from local disk.
    /// </summary>
    /// <returns>The prefab from disk.</returns>
    /// <param name="key">Key.</param>
    public GameObject FetchPrefabFromDisk(string key)
    {
        return FetchPrefabFromDisk(key, false, false);
    }

    /// <summary>
    /// Convenience method to fetch prefab from local disk.
    /// </summary>
    /// <returns>The prefab from disk.</returns>
    /// <param name="key">Key.</param>
    public GameObject FetchPrefabFromDisk(string key, bool silent)
    {
        return FetchPrefabFromDisk(key, false, silent);
    }

    /// <summary>
    /// Creates a game object from a local prefab path.
    /// </summary>
    /// <returns>The object from resources.</returns>
    /// <param name="key">Key.</param>
	/// <param name="allowDefault">If set to <c>true</c> allow default placeholder.</param>
	/// <param name="silent">If set to <c>true</c> will suppress errors.</param>
	public GameObject FetchPrefabFromDisk(string key, bool allowDefault, bool silent)
    {
        key = key.Replace("prefab:", string.Empty);
        GameObject go = GetGameObject(key);
        if (go == null)
        {
            if (!silent)
            {
                GameLog.error("Couldn't instantiate from prefab " + key);
            }

            if (allowDefault)
            {
                return FetchPrefabFromDisk("IconPlaceHolder", false);
            }
            else
            {
                return null;
            }
        }
        return IssueAsset(key);
    }

    /// <summary>
    /// Promotes loading of the game object from disk
    /// </summary>
    /// <param name="key">Key to load</param>
    /// <param name="caller">Caller that invoked it</param>
    /// <param name="callback">Callback when loaded</param>
    public void FetchPrefabFromDiskAsync(string key, GameObject caller, AssetReady callback)
    {
        ServiceLocator.CoroutineEngine.StartCoroutine(GetGameObjectAsync(key, caller, callback));
    }

    public IEnumerator GetGameObjectAsync(string key, GameObject caller, AssetReady callback)
    {
        if (string.IsNullOrEmpty(key) || caller == null)
        {
            callback(null);
            yield break;
        }
        if (!CachedAssets.ContainsKey(key))
        {
            if (!IssuedAssets.ContainsKey(key))
            {
                IssuedAssets[key] = 0;
            }
            ResourceRequest request = UnityEngine.Resources.LoadAsync(key);
            yield return request;

            GameObject go = request.asset as GameObject;

            if (go != null)
            {
                CachedAssets[key] = go;
            }
            else
            {
                GameLog.info(key + " was not a game object");
                callback(null);
                yield break;
            }
        }

        AssetReady nestedCallback = CreateNestedCallback(caller, callback);
        nestedCallback(IssueAsset(key));
    }

    /// <summary>
    /// Fetches icon style data for inventory icons sent from server.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="caller">Caller.</param>
    /// <param name="callback">Callback.</param>
    public void FetchIconComponentAsset(string key, GameObject caller, AssetReady callback)
    {
        if (key.Contains(":"))
        {
            string[] bundleInfo = key.Split(':');
            if (GameConstants.isEditor && GameConstants.USE_BUNDLE_PREFABS)
            {
                GameObject obj = null;	
                if (caller != null && obj == null)
                {
                    obj = ServiceLocator.ResourceCache.FetchPrefabFromDisk("IconPlaceHolder");
                }
                if (callback != null) callback(obj);
            }
            else
            {
                ServiceLocator.ResourceCache.FetchBundledAsset(bundleInfo[0], bundleInfo[0], delegate(GameObject inventoryItemIcon)
                {
                    if (caller != null)
                    {
                        if (inventoryItemIcon == null)
                        {
                            inventoryItemIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("IconPlaceHolder");
                        }
                        else
                        {
                            BundledAssetAutoDestruct ad = inventoryItemIcon.AddComponent<BundledAssetAutoDestruct>();
                            ad.BundleName = bundleInfo[0];
                        }
                    }

                    if (callback != null) callback(inventoryItemIcon);
                });
            }
        }
        else
        {
            GameObject inventoryItemIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk(key);
            if (inventoryItemIcon == null)
            {
                inventoryItemIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("IconPlaceHolder");
            }
            callback(inventoryItemIcon);
        }
    }

    /// <summary>
    /// Fetches a non composite bundled asset, requires that the bundle and name are the same.
    /// </summary>
    /// <param name="bundle">Bundle.</param>
    /// <param name="callback">Callback.</param>
    public void FetchBundledAsset(string bundle, AssetReady callback)
    {
        FetchBundledAsset(bundle, bundle, 1, callback);
    }

    /// <summary>
    /// Fetches a non composite bundled asset by name,
    /// </summary>
    /// <param name="bundle">Bundle.</param>
    /// <param name="name">The name of the prefab in the bundle</param>
    /// <param name="callback">Callback.</param>
    public void FetchBundledAsset(string bundle, string name, AssetReady callback)
    {
        FetchBundledAsset(bundle, name, 1, callback);
    }

    /// <summary>
    /// Fetches a non composite bundled asset by name with a size parameter.
    /// </summary>
    /// <param name="bundle">Bundle.</param>
    /// <param name="name">The name of the prefab in the bundle</param>
    /// <param name="size">Size of the asset, ie: 1x</param>
    /// <param name="callback">Callback.</param>
    public void FetchBundledAsset(string bundle, string name, int size, AssetReady callback, bool isPrefetch = false)
    {
        int assetVersion = 1;
        string reqPlatform = GameConstants.ASSET_PLATFORM;
        if (size > 1 && !GameConstants.isEditor)
        {
            reqPlatform = "2x";
        }
        else if (size < 1)
        {
            reqPlatform = "Hx";
        }

        if (!assetVersions.ContainsKey(reqPlatform))
        {
            GameLog.fatal("Asset versions didn't have " + reqPlatform + " platform");
            return;
        }

        if (assetVersions[reqPlatform].ContainsKey(bundle))
        {
            assetVersion = assetVersions[reqPlatform][bundle];

            if (GameConstants.isEditor && !GameConstants.USE_MANIFEST_IN_EDITOR)
            {
                assetVersion = 1;
            }
        }
        else if(!GameConstants.isEditor)
        {
            GameLog.error("Bundle " + bundle + " (" + reqPlatform + ") was not in manifest!");
        }

        string composite = reqPlatform + "_" + bundle + "_" + name;
        if (GameConstants.isEditor && GameConstants.USE_BUNDLE_PREFABS && name.Contains("skin_"))
        {
			if (isPrefetch)
			{
                callback(null);
				return;
			}

            if (CachedAssets.ContainsKey(composite) && CachedAssets[composite] != null)
            {
                if (!BundleRefCount[reqPlatform].ContainsKey(composite))
                {
                    BundleRefCount[reqPlatform][composite] = 0;
                }
                BundleRefCount[reqPlatform][composite]++;
                callback((GameObject)GameObject.Instantiate(CachedAssets[composite]));
            }
            else
            {
                callback(null);
            }
        }
        else if ((GameConstants.isEditor && !GameConstants.USE_BUNDLES_IN_EDITOR) || (!GameConstants.USE_BUNDLES))
        {
			if (isPrefetch)
			{
                callback(null);
				return;
			}

			if (!CachedAssets.ContainsKey(composite))
            {
                if (BundledFixturePaths.ContainsKey(name)) // Found the path in the bundle definitions
                {
#if UNITY_EDITOR
					CachedAssets[composite] = (UnityEngine.GameObject)UnityEditor.AssetDatabase.LoadAssetAtPath(BundledFixturePaths[name], typeof(UnityEngine.GameObject));
#endif
                }
                else
                {
                    CachedAssets[composite] = UnityEngine.Resources.Load(reqPlatform + "/" + name) as GameObject;
                }
            }
            

            if (CachedAssets[composite] != null)
            {
                if (!BundleRefCount[reqPlatform].ContainsKey(composite))
                {
                    BundleRefCount[reqPlatform][composite] = 0;
                }
                BundleRefCount[reqPlatform][composite]++;
                callback((GameObject)GameObject.Instantiate(CachedAssets[composite]));
            }
            else
            {
                GameLog.error("Could not load bundle: " + bundle);
                callback(null);
            }
        }
        else if ((GameConstants.isEditor && GameConstants.USE_BUNDLES_IN_EDITOR) || (!GameConstants.isEditor))
        {
            if (!CachedAssets.ContainsKey(composite))
            {
                if (LoadedBundles[reqPlatform].ContainsKey(composite))
                {
					if (isPrefetch)
                	{
                        callback(null);
                    	return;
                	}

					AssetBundle bundleAsset = LoadedBundles[reqPlatform][composite];
                    if (!BundleRefCount[reqPlatform].ContainsKey(composite))
                    {
                        BundleRefCount[reqPlatform][composite] = 0;
                    }
                    UnityEngine.Object mainAssetObject = bundleAsset.mainAsset;
                    
                    CachedAssets[composite] = bundleAsset.mainAsset as GameObject;
                    
                    BundleRefCount[reqPlatform][composite]++;
                    callback((GameObject)GameObject.Instantiate(CachedAssets[composite]));
                }
                else
                {
                    string bundleUrl = string.Empty;
                    if (!GameConstants.isEditor || GameConstants.USE_BUNDLES_IN_EDITOR)
                    {
                        bundleUrl = GameConstants.ASSET_URL + reqPlatform + "/" + bundle + ".prefab" + "/v" + assetVersion + "/" + bundle + ".prefab." + reqPlatform + ".bundle";
                    }
                    else
                    {
                        bundleUrl = "file://" + GameConstants.BASE_BUNDLE_PATH + GameConstants.BUILD_PLATFORM + "/" + reqPlatform + "/" + bundle + ".prefab" +  "/v" + GetBundleLatestVersion(GameConstants.BUILD_PLATFORM, reqPlatform, bundle) + "/" + bundle + ".prefab." + reqPlatform + ".bundle";
                    }
                    HTTPRequest www = new HTTPRequest(bundleUrl);

					GameLog.info("Loading " + bundleUrl);
                    www.AssetBundleRequest = true;
                    www.AssetVersion = assetVersion;
                    www.Fast = true;
					www.IsPrefetch = isPrefetch;
                    www.OnSuccess += delegate (HTTPRequest finished)
                        {
							if (isPrefetch)
							{
								callback(null);
								return;
							}

							CachedAssets[composite] = finished.AssetBundle.mainAsset as GameObject;
						LoadedBundles[reqPlatform][composite] = finished.AssetBundle;
						if (!BundleRefCount[reqPlatform].ContainsKey(composite))
						{
							BundleRefCount[reqPlatform][composite] = 0;
						}
						BundleRefCount[reqPlatform][composite]++;
						GameObject returnGo = (GameObject)GameObject.Instantiate(CachedAssets[composite]);
						
						callback(returnGo);
                        };

                    www.OnError += delegate (HTTPRequest finished)
                        {
                        	 GameLog.warn("HTTP Request FAILED hit for " + bundleUrl);
                            callback(null);
                        };

                    www.Perform();
                }
 
            }
            else
            {
				if (isPrefetch)
				{
                    callback(null);
				    return;
				}

				if (!BundleRefCount[reqPlatform].ContainsKey(composite))
                {
                    BundleRefCount[reqPlatform][composite] = 0;
                }
                BundleRefCount[reqPlatform][composite]++;
                callback((GameObject)GameObject.Instantiate(CachedAssets[composite]));
            }


        }
    }


    /// <summary>
    /// Determines whether is asset bundle cached the specified prefix bundle and size.
    /// </summary>
    /// <returns><c>true</c> if is asset bundle cached the specified prefix bundle and size; otherwise, <c>false</c>.</returns>
    public bool IsAssetBundleCached(string prefix, string bundle, int size)
    {
        string suffix = ".prefab";

        if (prefix == "icon" || prefix == "profile" || prefix == "quest" || prefix == "chiclet")
        {
            suffix = ".png";
        }
        else if (prefix == "WAV")
        {
            suffix = ".wav";
        }
        else if (prefix == "MP3")
        {
            suffix = ".mp3";
        }

        string reqPlatform = GameConstants.ASSET_PLATFORM;

        if (size > 1 && !GameConstants.isEditor)
        {
            reqPlatform = "2x";
        }
        else if (size < 1)
        {
            reqPlatform = "Hx";
        }

        int assetVersion = 1;

        if (assetVersions [reqPlatform].ContainsKey (bundle)) {

            assetVersion = assetVersions [reqPlatform] [bundle];

            if (GameConstants.isEditor && !GameConstants.USE_MANIFEST_IN_EDITOR) {
                assetVersion = 1;
            }

        }

        string bundleUrl = string.Empty;

        if (!GameConstants.isEditor || GameConstants.USE_BUNDLES_IN_EDITOR)
        {
            bundleUrl = GameConstants.ASSET_URL + reqPlatform +"/"+ bundle + suffix +"/v" + assetVersion +"/"+ bundle + suffix + "." + reqPlatform + ".bundle";
        } 
        else 
        {
            bundleUrl = "file://" + GameConstants.BASE_BUNDLE_PATH + GameConstants.BUILD_PLATFORM + "/" + reqPlatform + "/" + bundle + suffix + "/v" + GetBundleLatestVersion(GameConstants.BUILD_PLATFORM, reqPlatform, bundle) +"/"+ bundle + suffix + "." + reqPlatform + ".bundle";
        }

        if(GameConstants.ENABLE_FAST_CACHE)
        {
            if (GameConstants.isEditor)
            {
                return true;
            }
            string adjusted = Application.persistentDataPath +"/assets/"+ bundleUrl.Replace(GameConstants.ASSET_URL, string.Empty);

            return File.Exists (adjusted);
        }
        else
        {
            return Caching.IsVersionCached (bundleUrl, assetVersion);
        }
    }

    public void RefreshAssetBundleExpiry(string bundle, int size)
    {
        if (!IsAssetBundleCached(".prefab", bundle, size) && !IsAssetBundleCached (".png", bundle, size)) {
            return;
        }

        string reqPlatform = GameConstants.ASSET_PLATFORM;

        if (size > 1 && !GameConstants.isEditor)
        {
            reqPlatform = "2x";
        }
        else if (size < 1)
        {
            reqPlatform = "Hx";
        }

        int assetVersion = 1;

        if (assetVersions [reqPlatform].ContainsKey (bundle)) 
        {

            assetVersion = assetVersions [reqPlatform] [bundle];

            if (GameConstants.isEditor && !GameConstants.USE_MANIFEST_IN_EDITOR) {
                assetVersion = 1;
            }

        }

        string bundleUrl = string.Empty;

        if (!GameConstants.isEditor || GameConstants.USE_BUNDLES_IN_EDITOR)
        {
            bundleUrl = GameConstants.ASSET_URL + reqPlatform +"/"+ bundle +".prefab/v" + assetVersion +"/"+ bundle + ".prefab." + reqPlatform + ".bundle";
        } 
        else 
        {
            bundleUrl = "file://" + GameConstants.BASE_BUNDLE_PATH + GameConstants.BUILD_PLATFORM + "/" + reqPlatform + "/" + bundle + ".prefab/v" + GetBundleLatestVersion(GameConstants.BUILD_PLATFORM, reqPlatform, bundle) +"/"+ bundle + ".prefab." + reqPlatform + ".bundle";
        }

        Caching.MarkAsUsed (bundleUrl, assetVersion);
    }

    /// <summary>
    /// Ejects the bundle.
    /// </summary>
    /// <param name="bundle">Bundle.</param>
    public void EjectBundle(string bundle)
    {
        EjectBundle(bundle, 1);
    }

    /// <summary>
    /// Ejects the bundle.
    /// </summary>
    /// <param name="bundle">Bundle.</param>
    public void EjectBundle(string bundle, int size)
    {
        string reqPlatform = GameConstants.ASSET_PLATFORM;
        if (size > 1 && !GameConstants.isEditor)
        {
            reqPlatform = "2x";
        }
        else if (size < 1)
        {
            reqPlatform = "Hx";
        }

        string composite = reqPlatform + "_" + bundle + "_" + bundle;
        if (LoadedBundles[reqPlatform].ContainsKey(composite))
        {

            AssetBundle ab = LoadedBundles[reqPlatform][composite];
            if (BundleRefCount[reqPlatform].ContainsKey(composite))
            {
                BundleRefCount[reqPlatform][composite]--;
                if (BundleRefCount[reqPlatform][composite] <= 0)
                {
                    if (ab != null)
                        ab.Unload(true);
                    LoadedBundles[reqPlatform].Remove(composite);
                }
            } 
            else if (ab != null) 
            {
                GameLog.error("Bundle ref counts not found for " + reqPlatform + ":" + composite);
                ab.Unload(true);
                LoadedBundles[reqPlatform].Remove(composite);
            }
        }

        if (LoadedCompositeBundles[reqPlatform].ContainsKey(composite))
        {

            CompositeBundle ab = LoadedCompositeBundles[reqPlatform][composite];
            if (BundleRefCount[reqPlatform].ContainsKey(composite))
            {
                BundleRefCount[reqPlatform][composite]--;
                if (BundleRefCount[reqPlatform][composite] <= 0)
                {
                    if (ab != null)
                        ab.Eject();
                    LoadedCompositeBundles[reqPlatform].Remove(composite);
                }
            } 
            else if (ab != null) 
            {
                GameLog.error("Bundle ref counts not found for composite " + reqPlatform + ":" + composite);
                ab.Eject();
                LoadedCompositeBundles[reqPlatform].Remove(composite);
            }
        }

        if (CachedAssets.ContainsKey(composite))
        {
            if (!BundleRefCount[reqPlatform].ContainsKey(composite) || BundleRefCount[reqPlatform][composite] <= 0)
            {
                CachedAssets.Remove(composite);
            }
        }
    }

    public void DebugBundles()
    {
        foreach (KeyValuePair<string, Dictionary<string, AssetBundle>> dict2 in LoadedBundles)
        {
            foreach (KeyValuePair<string, AssetBundle> dict in dict2.Value)
            {
                GameLog.error(dict.ToString() + "@" + dict2.Key);
            }
        }
    }

    public bool IsBundleLoaded(string bundle, string name, int size)
    {
        string reqPlatform = GameConstants.ASSET_PLATFORM;
        if (size > 1 && !GameConstants.isEditor)
        {
            reqPlatform = "2x";
        }
        else if (size < 1)
        {
            reqPlatform = "Hx";
        }

        string composite = reqPlatform + "_" + bundle + "_" + name;
        return LoadedBundles[reqPlatform].ContainsKey(composite);
    }

    /// <summary>
    /// Unloads all bundles.
    /// </summary>
    public void UnloadAllBundles()
    {
        foreach (KeyValuePair<string, Dictionary<string, AssetBundle>> bundlePlatform in LoadedBundles)
        {
            foreach (KeyValuePair<string, AssetBundle> bundlePair in bundlePlatform.Value)
            {
                bundlePair.Value.Unload(true);
            }
        }
    }

    /// <summary>
    /// fetch a remote asset bundle
    /// </summary>
    /// <param name="bundle"></param>
    /// <param name="name"></param>
    /// <param name="size"></param>
    /// <param name="callback"></param>
    public void FetchAssetBundle(string bundle, string name, int size, bool fast, bool isPrefetch, BundleReady callback)
    {
        FetchAssetBundle(bundle, name, size, ".prefab", fast, isPrefetch, callback);
    }

    public void FetchAssetBundle(string bundle, string name, int size, string extension, bool fast, bool isPrefetch, BundleReady callback)
    {
        int assetVersion = 1;
        string reqPlatform = GameConstants.ASSET_PLATFORM;
        if (size > 1 && !GameConstants.isEditor)
        {
            reqPlatform = "2x";
        }
        else if (size < 1)
        {
            reqPlatform = "Hx";
        }

        if (assetVersions[reqPlatform].ContainsKey(bundle))
        {
            assetVersion = assetVersions[reqPlatform][bundle];

            if (GameConstants.isEditor && !GameConstants.USE_MANIFEST_IN_EDITOR)
            {
                assetVersion = 1;
            }
        }

        string composite = reqPlatform + "_" + bundle + "_" + name;
        if (LoadedBundles[reqPlatform].ContainsKey(composite))
        {
            AssetBundle bundleAsset = LoadedBundles[reqPlatform][composite];
            if (!BundleRefCount[reqPlatform].ContainsKey(composite))
            {
                BundleRefCount[reqPlatform].Add(composite, 0);
            }
            BundleRefCount[reqPlatform][composite]++;
            callback(LoadedBundles[reqPlatform][composite]);
        }
        else
        {
            string bundleUrl = string.Empty;

            if (!GameConstants.isEditor || GameConstants.USE_BUNDLES_IN_EDITOR)
            {
                bundleUrl = GameConstants.ASSET_URL + reqPlatform + "/" + bundle + extension + "/v" + assetVersion + "/" + bundle + extension + "." + reqPlatform + ".bundle";
            } 
            else
            {
                bundleUrl = "file://" + GameConstants.BASE_BUNDLE_PATH + GameConstants.BUILD_PLATFORM + "/" + reqPlatform + "/" + bundle + extension + "/v" + GetBundleLatestVersion(GameConstants.BUILD_PLATFORM, reqPlatform, bundle) + "/" + bundle + extension + "." + reqPlatform + ".bundle";
            }

            HTTPRequest www = new HTTPRequest(bundleUrl);
            www.AssetBundleRequest = true;
            www.AssetVersion = assetVersion;
            www.Fast = fast;
            www.IsPrefetch = isPrefetch;
            www.OnSuccess += delegate(HTTPRequest finished)
            {
                    if (isPrefetch)
                    {
                        callback(null);
                        return;
                    }

                    if (!BundleRefCount[reqPlatform].ContainsKey(composite))
                    {
                        BundleRefCount[reqPlatform].Add(composite, 0);
                    }

                    BundleRefCount[reqPlatform][composite]++;
                    LoadedBundles[reqPlatform][composite] = finished.AssetBundle;
                    callback(LoadedBundles[reqPlatform][composite]);
            };

            www.OnError += delegate(HTTPRequest finished)
            {
                    GameLog.warn("HTTP Request FAILED hit for " + bundleUrl);
                    callback(null);
            };
            www.Perform();
        }
    }

    /// <summary>
    /// Issues the asset and keeps track of how many times it's been issued, used for manual garbage collection.
    /// </summary>
    /// <returns>The asset.</returns>
    /// <param name="key">Key.</param>
    protected GameObject IssueAsset(string key)
    {
        GameObject go = (GameObject)GameObject.Instantiate(CachedAssets[key]);
        if (go != null)
        {
            if (!IssuedAssets.ContainsKey(key))
            {
                IssuedAssets[key] = 0;
            }
            IssuedAssets[key]++;
            ResourceCacheTag rct = go.AddComponent<ResourceCacheTag>();
            rct.Tag = key;
        }
        else
        {
            GameLog.warn("Couldn't issue an asset by key "+key);
        }
        return go;
    }

    /// <summary>
    /// Returns a tagged asset used by ResourceCacheTag.OnDestroy
    /// </summary>
    /// <param name="tag">Tag.</param>
    public void ReturnTaggedAsset(ResourceCacheTag tag)
    {
        if (IssuedAssets.ContainsKey(tag.Tag))
        {
            IssuedAssets[tag.Tag]--;
            if (IssuedAssets[tag.Tag] <= 0)
            {
                IssuedAssets[tag.Tag] = 0;
            }
        }
    }

    /// <summary>
    /// Does expensive resource cleanup
    /// </summary>
    public void DoExpensiveCleanup()
    {
        // Do cheap cleanup proactively.
        FlushUnreferencedAssets();

        // Force the trash compactor, this should cause a heavy penalty
        // if the user performs actions on this hit, hopefully it doesn't
        // happen often
        System.GC.Collect();
    }

    /// <summary>
    /// Flushes unreferenced assets.
    /// </summary>
    public void FlushUnreferencedAssets()
    {
        foreach (KeyValuePair<string, int> assetCount in IssuedAssets)
        {
            if (assetCount.Value <= 0 && CachedAssets.ContainsKey(assetCount.Key))
            {
                CachedAssets[assetCount.Key] = null as UnityEngine.Object;
                CachedAssets.Remove(assetCount.Key);
            }
        }
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Gets the bundle latest version.
    /// </summary>
    /// <returns>The bundle latest version.</returns>
    /// <param name="platform">Platform.</param>
    /// <param name="bundleName">Bundle name.</param>
    protected int GetBundleLatestVersion(string platform, string reqSize, string bundleName)
    {
        int highestVersion = 1;
        string bundlePath = "Assets/Bundled/" + platform + "/" + reqSize + "/" + bundleName + ".prefab";
        DirectoryInfo dirInfo = new DirectoryInfo(@bundlePath);

        // Check if the folder even exists, if not highestVersion remains as 1
        if (!dirInfo.Exists) 
        {     
            highestVersion = 1;
        } 
        else 
        {
            DirectoryInfo[] versionFolderDirInfo = dirInfo.GetDirectories();

            for (int i = 0; i < versionFolderDirInfo.Length; i++)
            {
                string strVersion = versionFolderDirInfo[i].Name;
                strVersion = strVersion.Replace("v", string.Empty);
                int versionNum = Convert.ToInt32(strVersion);
            
                if (versionNum > highestVersion)
                {
                    highestVersion = versionNum;
                }
            }
        }

        return highestVersion;
    }
}
