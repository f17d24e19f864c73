using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The names of the assets an asset bundle holds, read from the AssetBundleListing the bundle
/// carries as its main asset.
/// </summary>
public class BundleContents
{
	public List<string> Listing = new List<string>();

	/// <summary>
	/// A null bundle (a failed or prefetch-only load) gives an empty listing.
	/// </summary>
	public static BundleContents Load(AssetBundle bundle)
	{
		BundleContents contents = new BundleContents();
		if (bundle == null)
		{
			return contents;
		}

		AssetBundleListing listing = bundle.mainAsset as AssetBundleListing;
		if (listing != null && listing.assets != null)
		{
			foreach (AssetBundleEntry entry in listing.assets)
			{
				if (entry != null && !string.IsNullOrEmpty(entry.name) && !contents.Listing.Contains(entry.name))
				{
					contents.Listing.Add(entry.name);
				}
			}
		}
		else
		{
			GameLog.debug("BundleContents: bundle " + bundle.name + " carries no listing");
		}

		return contents;
	}
}
