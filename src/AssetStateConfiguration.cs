using System.Collections.Generic;

/// <summary>
/// The asset to show in each visual state of a fixture ("Default", "Full", "HalfFull",
/// "QuarterFull", "Active", "Collect", "Destroyed"...), read from a "state": "asset" dictionary.
/// A named one applies to the fixture's child of that Name.
/// </summary>
[System.Serializable]
public class AssetStateConfiguration
{
	public string Name;
	// The states and their assets, as parallel lists (a prefab keeps lists, not dictionaries).
	public List<string> StateNames = new List<string>();
	public List<string> StateAssets = new List<string>();

	public static AssetStateConfiguration Load(string name, Dictionary<string, object> data)
	{
		AssetStateConfiguration config = new AssetStateConfiguration();
		config.Name = name;
		if (data != null)
		{
			foreach (KeyValuePair<string, object> kvp in data)
			{
				if (kvp.Key == "Name")
				{
					config.Name = kvp.Value as string;
				}
				else if (kvp.Value is string)
				{
					config.StateNames.Add(kvp.Key);
					config.StateAssets.Add(kvp.Value as string);
				}
			}
		}
		return config;
	}

	/// <summary>
	/// The asset for the state, or null when the state has none.
	/// </summary>
	public string GetStateValue(string state)
	{
		int index = state != null ? StateNames.IndexOf(state) : -1;
		return index >= 0 ? StateAssets[index] : null;
	}

	public string Default
	{
		get { return GetStateValue("Default"); }
	}

	public string Active
	{
		get { return GetStateValue("Active"); }
	}

	public string Collect
	{
		get { return GetStateValue("Collect"); }
	}

	public string Destroyed
	{
		get { return GetStateValue("Destroyed"); }
	}
}
