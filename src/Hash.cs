using System;
using System.Collections.Generic;

/// <summary>
/// A substitution table for JB.LocWithParams, built from key/value pairs: new Hash("amount",
/// "10", "name", "Bob") or Hash.Create(...). Values are kept in their string form; a null value
/// becomes an empty string, and a trailing key without a value is ignored.
/// </summary>
public class Hash : Dictionary<string, string>
{
	public Hash(params object[] keysAndValues)
	{
		if (keysAndValues == null)
		{
			return;
		}
		for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
		{
			Put(keysAndValues[i], keysAndValues[i + 1]);
		}
	}

	public static Hash Create(params object[] keysAndValues)
	{
		return new Hash(keysAndValues);
	}

	/// <summary>
	/// Pairs given as rows of a table: Hash.Create(new object[,] { {"amount", "10"}, {"name", "Bob"} }).
	/// </summary>
	public static Hash Create(object[,] pairs)
	{
		Hash result = new Hash();
		if (pairs == null || pairs.GetLength(1) < 2)
		{
			return result;
		}
		for (int i = 0; i < pairs.GetLength(0); i++)
		{
			result.Put(pairs[i, 0], pairs[i, 1]);
		}
		return result;
	}

	private void Put(object key, object value)
	{
		this[Convert.ToString(key)] = value == null ? string.Empty : Convert.ToString(value);
	}
}
