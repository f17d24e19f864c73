using UnityEngine;

/// <summary>
/// Receives an asset bundle once it has been fetched, or null when the fetch failed.
/// </summary>
public delegate void BundleReady(AssetBundle bundle);
