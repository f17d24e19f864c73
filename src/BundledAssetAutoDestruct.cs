using UnityEngine;

/// <summary>
/// Put on an object made from an asset bundle: when the object is destroyed the cache's hold on
/// the bundle is given back (ejected), unless AutoEject was turned off.
/// </summary>
public class BundledAssetAutoDestruct : MonoBehaviour
{
	public string BundleName;

	public bool AutoEject = true;

	private void OnDestroy()
	{
		if (AutoEject && ServiceLocator.ResourceCache != null)
		{
			ServiceLocator.ResourceCache.EjectBundle(BundleName);
		}
	}
}
