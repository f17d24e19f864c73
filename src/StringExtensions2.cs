using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// String helpers for text shown to the player (macros, markup, format), asset keys and request
/// bodies.
/// </summary>
public static class StringExtensions2
{
	private static readonly Regex MacroPattern = new Regex("<[A-Z0-9_]+>");
	private const string BASE36 = "0123456789abcdefghijklmnopqrstuvwxyz";

	/// <summary>
	/// Replaces the player placeholders in text: &lt;PLAYERNAME&gt; with the player's screen
	/// name, and the hero placeholders Util.ParseTarget knows (&lt;PLAYERHERO&gt;,
	/// &lt;SECONDARYHERO&gt;) with that hero's name. Unknown placeholders stay as they are.
	/// </summary>
	public static string ApplyMacros(this string text)
	{
		if (string.IsNullOrEmpty(text) || text.IndexOf('<') < 0 || GameState.Player == null)
		{
			return text;
		}
		return MacroPattern.Replace(text, delegate(Match match)
		{
			if (match.Value == "<PLAYERNAME>")
			{
				return GameState.Player.ScreenName;
			}
			string heroId = Util.ParseTarget(match.Value);
			if (heroId != match.Value && GameState.Player.Heroes.ContainsKey(heroId))
			{
				return GameState.Player.Heroes[heroId].GetNameLabel();
			}
			return match.Value;
		});
	}

	/// <summary>
	/// The number of characters the player sees: NGUI markup in square brackets ("[ff0000]",
	/// "[-]", "[b]") does not count.
	/// </summary>
	public static int getLengthNoMacros(this string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return 0;
		}
		int length = 0;
		bool inMarkup = false;
		foreach (char c in text)
		{
			if (inMarkup)
			{
				if (c == ']')
				{
					inMarkup = false;
				}
			}
			else if (c == '[')
			{
				inMarkup = true;
			}
			else
			{
				length++;
			}
		}
		return length;
	}

	/// <summary>
	/// The number of line breaks in the text.
	/// </summary>
	public static int CountNewlines(this string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return 0;
		}
		int count = 0;
		foreach (char c in text)
		{
			if (c == '\n')
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Turns the escapes the localization sheets write as text ("\n", "\t") into the characters.
	/// </summary>
	public static string ApplySubs(this string text)
	{
		if (string.IsNullOrEmpty(text) || text.IndexOf('\\') < 0)
		{
			return text;
		}
		return text.Replace("\\n", "\n").Replace("\\t", "\t");
	}

	/// <summary>
	/// string.Format with the string as the format: "info_{0}".Fmt(x).
	/// </summary>
	public static string Fmt(this string format, params object[] args)
	{
		return string.Format(format, args);
	}

	/// <summary>
	/// The asset name in a resource key: what follows the last ':' and the last '/', without an
	/// extension, e.g. "chiclet:heroes/hero_knight.png" gives "hero_knight".
	/// </summary>
	public static string GetAssetName(this string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return key;
		}
		string name = key.Substring(key.LastIndexOf(':') + 1);
		name = name.Substring(name.LastIndexOf('/') + 1);
		int dot = name.LastIndexOf('.');
		return dot > 0 ? name.Substring(0, dot) : name;
	}

	/// <summary>
	/// The text as UTF-8, gzip-compressed: the body of the game's requests to the server.
	/// </summary>
	public static ByteArray Zip(this string text)
	{
		byte[] raw = Encoding.UTF8.GetBytes(text ?? string.Empty);
		using (MemoryStream output = new MemoryStream())
		{
			using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
			{
				ByteArray.CopyStream(new MemoryStream(raw), gzip);
			}
			ByteArray result = new ByteArray();
			result.Bytes = output.ToArray();
			return result;
		}
	}

	/// <summary>
	/// Util.ParseTarget as a string method.
	/// </summary>
	public static string ParseTarget(this string target)
	{
		return Util.ParseTarget(target);
	}

	/// <summary>
	/// A short random id (up to 13 base-36 characters) for naming a session.
	/// </summary>
	public static string GenerateShortUniqueId()
	{
		ulong value = BitConverter.ToUInt64(Guid.NewGuid().ToByteArray(), 0);
		StringBuilder id = new StringBuilder();
		do
		{
			id.Insert(0, BASE36[(int)(value % 36)]);
			value /= 36;
		}
		while (value > 0);
		return id.ToString();
	}
}
