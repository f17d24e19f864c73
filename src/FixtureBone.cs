using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A named attachment point on a fixture or creature asset (e.g. "HealthBar", "Effects"), as an
/// offset from the asset's origin.
/// </summary>
[Serializable]
public class FixtureBone
{
	public Vector3 Offset = Vector3.zero;

	/// <summary>
	/// Reads the offset from {"X":..,"Y":..,"Z":..} (either case), [x, y, z] or "x,y,z"; missing
	/// parts are 0.
	/// </summary>
	public static FixtureBone Load(object data)
	{
		FixtureBone bone = new FixtureBone();

		float[] parts = new float[3];
		Dictionary<string, object> dict = data as Dictionary<string, object>;
		List<object> list = data as List<object>;
		string text = data as string;
		if (dict != null)
		{
			string[] axes = { "X", "Y", "Z" };
			for (int i = 0; i < 3; i++)
			{
				if (dict.ContainsKey(axes[i]))
				{
					parts[i] = Convert.ToSingle(dict[axes[i]]);
				}
				else if (dict.ContainsKey(axes[i].ToLowerInvariant()))
				{
					parts[i] = Convert.ToSingle(dict[axes[i].ToLowerInvariant()]);
				}
			}
		}
		else if (list != null)
		{
			for (int i = 0; i < 3 && i < list.Count; i++)
			{
				parts[i] = Convert.ToSingle(list[i]);
			}
		}
		else if (!string.IsNullOrEmpty(text))
		{
			string[] split = text.Split(',');
			for (int i = 0; i < 3 && i < split.Length; i++)
			{
				parts[i] = float.Parse(split[i].Trim(), System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		bone.Offset = new Vector3(parts[0], parts[1], parts[2]);
		return bone;
	}
}
