using UnityEngine;

/// <summary>
/// Receives a text asset the resource cache loaded, or null when it was not found.
/// </summary>
public delegate void TextAssetReady(TextAsset asset);
