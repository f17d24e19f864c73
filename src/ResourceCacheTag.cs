using UnityEngine;

/// <summary>
/// Put on every object ResourceCache issues from a cached asset; when the object is destroyed the
/// cache's issue count for that asset goes down, so unreferenced assets can be flushed.
/// </summary>
public class ResourceCacheTag : MonoBehaviour
{
	/// <summary>
	/// The ResourceCache key of the asset this object was issued from.
	/// </summary>
	public string Tag;

	void OnDestroy()
	{
		if (ServiceLocator.ResourceCache != null && !string.IsNullOrEmpty(Tag))
		{
			ServiceLocator.ResourceCache.ReturnTaggedAsset(this);
		}
	}
}
