/*
 * Hands out text-mesh prefabs by font face name, fetched from the shared resource cache; the
 * constants name three faces, and init does nothing.
 */
using System;
using UnityEngine;
using Prime31;
using Object = UnityEngine.Object;


public class TextCacheManager
{

    public const string FONT_FACE_MINION_ITALICBOLD_WHITE_24 = "Minion-ItalicBold-White-24-TextPrefab";
    public const string FONT_FACE_MINION_ITALICBOLD_YELLOW_24 = "Minion-ItalicBold-Yellow-24-TextPrefab";
    public const string FONT_FACE_MINION_SEMIBOLD_SHADOW_18 = "Minion-SemiBold-Shadow-18-TextPrefab";

    public void init()
    {
    }

    public GameObject GetTextMesh (string fontFace)
    {
        return ServiceLocator.ResourceCache.FetchPrefabFromDisk(fontFace);
    }
}
