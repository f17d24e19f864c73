/*
 * Serializable list wrapper holding NarrativeItem entries.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class NarrativeCollection
{

    public List<NarrativeItem> NarrativeItems = new List<NarrativeItem>();
}
