using UnityEngine;

/// <summary>
/// Marks a pooled copy with the name of the prefab it was made from. When the effect inside a
/// wrapper is used without the wrapper, ApplyCopy carries the marking over to it.
/// </summary>
public class PrefabTagBehavior : MonoBehaviour
{
	public string Tag;

	public void ApplyCopy(GameObject target)
	{
		PrefabTagBehavior copy = target.GetComponent<PrefabTagBehavior>();
		if (copy == null)
		{
			copy = target.AddComponent<PrefabTagBehavior>();
		}
		copy.Tag = Tag;
	}
}
