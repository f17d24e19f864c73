using System;
using System.Collections.Generic;

/// <summary>
/// Reads the lists in parsed JSON (entity templates, server data) by key.
/// </summary>
public static class DataListExtensions
{
	/// <summary>
	/// One item made by load from each dictionary in the list under key, in order: entries that
	/// are not dictionaries are skipped, and a missing key or a value that is no list gives an
	/// empty list.
	/// </summary>
	public static List<T> LoadList<T>(this Dictionary<string, object> data, string key, Func<Dictionary<string, object>, T> load)
	{
		List<T> result = new List<T>();
		List<object> raw = data.ContainsKey(key) ? data[key] as List<object> : null;
		if (raw != null)
		{
			foreach (object entry in raw)
			{
				Dictionary<string, object> entryData = entry as Dictionary<string, object>;
				if (entryData != null)
				{
					result.Add(load(entryData));
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The entries of the list under key as strings, nulls left out: empty when the key is missing
	/// or holds no list.
	/// </summary>
	public static List<string> GetStrings(this Dictionary<string, object> data, string key)
	{
		List<string> result = new List<string>();
		List<object> raw = data.ContainsKey(key) ? data[key] as List<object> : null;
		if (raw != null)
		{
			foreach (object item in raw)
			{
				if (item != null)
				{
					result.Add(item.ToString());
				}
			}
		}
		return result;
	}
}
