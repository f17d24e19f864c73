/*
 * Resolves, for a given platform, which asset each named entry uses. AssetBundleListing holds
 * AssetBundleEntry items, and each entry keeps PlatformAssetPair records filled through Add.
 * GetListingForPlatform returns one element per entry, in the same order, falling back to the
 * "Default" platform and leaving null when neither is found.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AssetBundleListing : ScriptableObject{
	public List<AssetBundleEntry> assets; 
	public bool gatherDependencies = true;
	public bool compressed = true;
	public List<Object> GetListingForPlatform(string platform){
		return assets.ConvertAll<Object>( x => 
		                                 {
			Object target = x.GetAssetForPlatform(platform);
			// Unity's Object bool conversion treats both null and destroyed objects as missing, so
			// either one triggers the "Default" fallback.
			if(!target) target = x.GetAssetForPlatform("Default");
			
			return target;
		}).ToList();
	}
}

[System.Serializable]
public class AssetBundleEntry{

	public string name = string.Empty;

	public List<PlatformAssetPair> platformToAsset = new List<PlatformAssetPair>();
	
	public void Add(Object obj, string platform){
		
		// Only the first object added names the entry; later Add calls keep that name.
		if(name == string.Empty){
			name = obj.name;
		}
		
		// At most one pair per platform is kept, because adding again for the same platform
		// overwrites the asset rather than appending.
		PlatformAssetPair entry = platformToAsset.FirstOrDefault(x=>x.platform == platform);
		if(entry == null){
			entry = new PlatformAssetPair();
			platformToAsset.Add(entry);
		}
		entry.platform = platform;
		entry.asset = obj;
		
	}
	
	public Object GetAssetForPlatform(string platform){
		// A null list is recreated, so the lookup cannot throw, and an unknown platform simply
		// yields null.
		if(platformToAsset == null){
			platformToAsset = new List<PlatformAssetPair>();
		}

		PlatformAssetPair p = platformToAsset.FirstOrDefault(x=>x.platform == platform);
		return p == null ? null : p.asset;
	}
}
	
	[System.Serializable]
	public class PlatformAssetPair{
		public string platform;
		public Object asset;	
	}
