using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The hero appearance table: for each hair colour name ("Brown"...), the colours (hex
/// "#RRGGBB" or "RRGGBBAA") its hair is drawn with, from "HairColors".
/// </summary>
public class HeroAppearanceComponent : BaseComponent
{
	public List<HairColorSet> HairColors = new List<HairColorSet>();

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		HairColors = new List<HairColorSet>();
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
					colors.Add(Util.HexToColor(hex as string));
				}
			}
			else if (kvp.Value is string)
			{
				colors.Add(Util.HexToColor((string)kvp.Value));
			}
			HairColorSet set = new HairColorSet();
			set.Name = kvp.Key;
			set.Colors = colors;
			HairColors.Add(set);
		}
	}

	/// <summary>
	/// The colours of the named hair colour; an unknown name gives an empty list.
	/// </summary>
	public List<Color> ConvertHairColor(string hairColor)
	{
		HairColorSet set = hairColor != null ? HairColors.Find(entry => entry.Name == hairColor) : null;
		if (set != null)
		{
			return new List<Color>(set.Colors);
		}
		return new List<Color>();
	}
}
