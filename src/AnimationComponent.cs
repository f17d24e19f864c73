using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Maps the game's animation keys (TownIdle, Attack, FrontWalk...) to the names of the rig's
/// animations. The template lists them as "key": "name" pairs, directly or under "Animations".
/// </summary>
public class AnimationComponent : BaseComponent
{
	public Dictionary<string, string> Animations = new Dictionary<string, string>();

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		Animations = new Dictionary<string, string>();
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
				Animations[kvp.Key] = value;
			}
		}
	}

	/// <summary>
	/// The rig's name for the key; a key with no entry is taken as the rig's name itself.
	/// </summary>
	public string GetAnimation(string key)
	{
		string name;
		if (key != null && Animations.TryGetValue(key, out name))
		{
			return name;
		}
		return key;
	}
}
