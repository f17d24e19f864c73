/*
 * Converts colours between Unity Color values and six-digit hex strings, with keyword shortcuts
 * for affinity and stat names. init fills UnitDamageColor through the same parser.
 */
using UnityEngine;

public class ColorManager
{
	public Color UnitDamageColor;

	public ColorManager ()
	{
	}
		
	public void init() {
		UnitDamageColor = HexToRGB("E06A1B", "", "");
	}
	
	/// <summary>
	/// Maps 0–15 to one uppercase hex digit.
	/// </summary>
	private static string GetHex(int num) 
	{
		return "" + "0123456789ABCDEF"[num];
	}
	
	/// <summary>
	/// Accepts only digits and uppercase A–F; lowercase letters and any other character give -1.
	/// </summary>
	private static int HexToInt(char hexChar) {
		switch (hexChar) {
		case '0': return 0;
		case '1': return 1;
		case '2': return 2;
		case '3': return 3;
		case '4': return 4;
		case '5': return 5;
		case '6': return 6;
		case '7': return 7;
		case '8': return 8;
		case '9': return 9;
		case 'A': return 10;
		case 'B': return 11;
		case 'C': return 12;
		case 'D': return 13;
		case 'E': return 14;
		case 'F': return 15;
		default:  return -1;
		}
	}
	
	/// <summary>
	/// Scales each channel to 0–255, rounds it, and splits it into high and low digits, so g = 0.2
	/// gives 51, written as "33". Alpha is dropped, and channels must lie in 0–1 for both digits to
	/// exist.
	/// </summary>
	public static string RGBToHex(Color color) {
		float r = color.r * 255f;
		float g = color.g * 255f;
		float b = color.b * 255f;
	
		string firstRed = GetHex(Mathf.RoundToInt(r) / 16);
		string secondRed = GetHex(Mathf.RoundToInt(r) % 16);
		
		string firstGreen = GetHex(Mathf.RoundToInt(g) / 16);
		string secondGreen = GetHex(Mathf.RoundToInt(g) % 16);
		
		string firstBlue = GetHex(Mathf.RoundToInt(b) / 16);
		string secondBlue = GetHex(Mathf.RoundToInt(b) % 16);
		
		return firstRed + secondRed + firstGreen + secondGreen + firstBlue + secondBlue;
	}

	/// <summary>
	/// Keywords are checked first. Otherwise the first six characters are read as RRGGBB with no
	/// leading '#', and alpha is fixed at 1. For example, "FF8000" gives r = 255/255 = 1, g =
	/// 128/255 ≈ 0.502, b = 0.
	/// </summary>
	public Color HexToRGB(string color, string affinity = "", string stat ="") {
        if (string.IsNullOrEmpty(color) || color == "none" || color == "NONE") {
            return Color.white;
        }

        // Affinity and stat names are lowercased before matching, and unknown names fall back to
        // white.
        if (color == "affinity") {
            affinity = affinity.ToLower();
            switch(affinity) {
                case "red": return Color.red;
                case "blue": return Color.blue;
                case "green": return Color.green;
                case "black": return new Color(1f, 0f, 1f, 1f);
                case "white": return Color.white;
                default: return Color.white;
            }
        }
        if (color == "stat") {
            stat = stat.ToLower();
             switch(stat) {
                case "attack": return Color.red;
                case "defense": return Color.red;
                case "magic": return Color.blue;
                case "magicdefense": return Color.blue;
                case "luck": return Color.green;
                default: return Color.white;
             }
        }
		float r = ((float)HexToInt(color[1]) + (float)HexToInt(color[0])*16f)/255f;
		float g = ((float)HexToInt(color[3]) + (float)HexToInt(color[2])*16f)/255f;
		float b = ((float)HexToInt(color[5]) + (float)HexToInt(color[4])*16f)/255f;
		Color ret = new Color() {
			r = r,
			g = g,
			b = b,
			a = 1f
		};
		return ret;
	}

}
