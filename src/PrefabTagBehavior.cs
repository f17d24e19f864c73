using UnityEngine;

/// <summary>
/// Marks the wrapper of a pooled effect prefab. When the effect inside is used without its wrapper,
/// ApplyCopy carries the marking (tag and layer) over to it.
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
		copy.Tag = string.IsNullOrEmpty(Tag) ? gameObject.tag : Tag;
		target.tag = gameObject.tag;
		target.layer = gameObject.layer;
	}
}
