using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The hero appearance table: for each hair colour name ("Brown"...), the colours (hex
/// "#RRGGBB" or "RRGGBBAA") its hair is drawn with, from "HairColors".
/// </summary>
public class HeroAppearanceComponent : BaseComponent
{
	public Dictionary<string, List<Color>> HairColors = new Dictionary<string, List<Color>>();

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		HairColors = new Dictionary<string, List<Color>>();
		Dictionary<string, object> hairColors = componentData.GetSubtree("HairColors");
		if (hairColors == null)
		{
			return;
		}
		foreach (KeyValuePair<string, object> kvp in hairColors)
		{
			List<Color> colors = new List<Color>();
			List<object> list = kvp.Value as List<object>;
			if (list != null)
			{
				foreach (object hex in list)
				{
					colors.Add(ParseHex(hex as string));
				}
			}
			else if (kvp.Value is string)
			{
				colors.Add(ParseHex((string)kvp.Value));
			}
			HairColors[kvp.Key] = colors;
		}
	}

	/// <summary>
	/// The colours of the named hair colour; an unknown name gives an empty list.
	/// </summary>
	public List<Color> ConvertHairColor(string hairColor)
	{
		List<Color> colors;
		if (hairColor != null && HairColors.TryGetValue(hairColor, out colors))
		{
			return new List<Color>(colors);
		}
		return new List<Color>();
	}

	protected static Color ParseHex(string hex)
	{
		if (string.IsNullOrEmpty(hex))
		{
			return Color.white;
		}
		hex = hex.TrimStart('#');
		try
		{
			float r = Convert.ToInt32(hex.Substring(0, 2), 16) / 255f;
			float g = Convert.ToInt32(hex.Substring(2, 2), 16) / 255f;
			float b = Convert.ToInt32(hex.Substring(4, 2), 16) / 255f;
			float a = hex.Length >= 8 ? Convert.ToInt32(hex.Substring(6, 2), 16) / 255f : 1f;
			return new Color(r, g, b, a);
		}
		catch (Exception)
		{
			GameLog.warn("HeroAppearanceComponent: bad colour " + hex);
			return Color.white;
		}
	}
}
