using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Maps the game's animation keys (TownIdle, Attack, FrontWalk...) to the names of the rig's
/// animations. The template lists them as "key": "name" pairs, directly or under "Animations".
/// </summary>
public class AnimationComponent : BaseComponent
{
	// The keys and the rig's animation names, as parallel lists (a prefab keeps lists, not dictionaries).
	public List<string> AnimationKeys = new List<string>();
	public List<string> AnimationNames = new List<string>();

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		AnimationKeys = new List<string>();
		AnimationNames = new List<string>();
		AddPairs(componentData);
		AddPairs(componentData.GetSubtree("Animations"));
	}

	protected void AddPairs(Dictionary<string, object> pairs)
	{
		if (pairs == null)
		{
			return;
		}
		foreach (KeyValuePair<string, object> kvp in pairs)
		{
			string value = kvp.Value as string;
			if (value != null)
			{
				int index = AnimationKeys.IndexOf(kvp.Key);
				if (index >= 0)
				{
					AnimationNames[index] = value;
				}
				else
				{
					AnimationKeys.Add(kvp.Key);
					AnimationNames.Add(value);
				}
			}
		}
	}

	/// <summary>
	/// The rig's name for the key; a key with no entry is taken as the rig's name itself.
	/// </summary>
	public string GetAnimation(string key)
	{
		int index = key != null ? AnimationKeys.IndexOf(key) : -1;
		return index >= 0 ? AnimationNames[index] : key;
	}
}
