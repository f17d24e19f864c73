using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One named hair colour of the hero appearance table ("Brown"...) and the colours its hair is
/// drawn with (HeroAppearanceComponent.HairColors).
/// </summary>
[System.Serializable]
public class HairColorSet
{
	public string Name;
	public List<Color> Colors = new List<Color>();
}
