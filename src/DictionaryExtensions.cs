/*
 * Extension helpers for reading values out of string-keyed object dictionaries, such as parsed
 * nested data, with a fallback when a key is absent. Each getter checks ContainsKey first, so a
 * missing key yields the default. A present key is converted with System.Convert, which can throw
 * for values it cannot convert.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class DictionaryExtensions
{
	public static Dictionary<string, object> GetSubtree(this Dictionary<string, object> dictionary, string subtree)
	{
		if (dictionary.ContainsKey (subtree))
		{
			// Returns null both when the key is missing and when its value is not a nested
			// Dictionary<string, object>, since as yields null on a type mismatch.
			return dictionary[subtree] as Dictionary<string, object>;
		}
		return null;
	}

	/// <summary>
	/// Gets the first key.
	/// </summary>
	/// <returns>The first key.</returns>
	/// <param name="dictionary">Dictionary.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	/// <typeparam name="K">The 2nd type parameter.</typeparam>
	public static T FirstKey<T,K>(this Dictionary<T, K> dictionary)
	{
		// Takes whichever key enumeration yields first, which is not a sorted order; on an empty
		// dictionary MoveNext fails and Current holds default(T).
		var enumerator = dictionary.Keys.GetEnumerator();
		enumerator.MoveNext();
		return enumerator.Current;
	}

	public static double SafeGetDouble(this Dictionary<string, object> dictionary, string name, double defaultVal = 0) {
		if (dictionary.ContainsKey(name)) {
			// A stored null converts to 0, and a string is parsed with the current culture and
			// throws if it is not numeric.
			return Convert.ToDouble(dictionary[name]);
		}
		return defaultVal;
	}

	public static long SafeGetLong(this Dictionary<string, object> dictionary, string name, long defaultVal) {
		if (dictionary.ContainsKey(name)) {
			// Convert.ToInt64 rounds a double to the nearest even value, so 2.5 becomes 2, and it
			// throws OverflowException outside the long range.
			return Convert.ToInt64(dictionary[name]);
		}
		return defaultVal;
	}
	
	public static int SafeGetInt(this Dictionary<string, object> dictionary, string name, int defaultVal = 0) {
		if (dictionary.ContainsKey(name)) {
			return Convert.ToInt32(dictionary[name]);
		}
		return defaultVal;
	}
	
	public static bool SafeGetBool(this Dictionary<string, object> dictionary, string name, bool defaultVal = false) {
		if (dictionary.ContainsKey(name)) {
			return Convert.ToBoolean(dictionary[name]);
		}
		return defaultVal;
	}
	
	public static string SafeGetString(this Dictionary<string, object> dictionary, string name, string defaultVal = null) {
		if (dictionary.ContainsKey(name)) {
			// Unlike the other getters, a present value that is not a string gives null rather
			// than the default.
			return dictionary[name] as string;
		}
		return defaultVal;
	}

	public static K GetOrDefault<T,K>(this Dictionary<T,K> dictionary, T key, K defaultReturn) {
		if (dictionary.ContainsKey(key)) {
			return dictionary[key];
		} 
		return defaultReturn;
	}
}
