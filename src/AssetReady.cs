using UnityEngine;

/// <summary>
/// Receives the object the resource cache created, or null when the asset could not be loaded.
/// </summary>
public delegate void AssetReady(GameObject go);
