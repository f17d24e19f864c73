using System;
using System.Collections.Generic;

/// <summary>
/// Amounts of the resources kept in a wallet, keyed by resource template id.
/// </summary>
public class Wallet
{
	public Dictionary<string, double> Values = new Dictionary<string, double>();

	public Wallet()
	{
	}

	/// <summary>
	/// Each key is a resource id and each value its amount; entries already held are replaced.
	/// Null amounts are skipped.
	/// </summary>
	public void loadFromServerData(Dictionary<string, object> data)
	{
		if (data == null)
		{
			return;
		}

		foreach (KeyValuePair<string, object> pair in data)
		{
			if (pair.Value != null)
			{
				Values[pair.Key] = Convert.ToDouble(pair.Value);
			}
		}
	}
}
