// Stand-in for the Unity engine: PlayerPrefs, key/value settings kept in a file in persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// one entry a line: kind (i, f or s), tab, key, tab, value; keys and values escaped
		const string FileName = "PlayerPrefs.txt";
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		static bool loaded;

		/// <summary>
		/// Unity keeps PlayerPrefs in a per-platform store, such as the registry on Windows or a
		/// plist on macOS. This stub reads and writes one text file under persistentDataPath
		/// instead.
		/// </summary>
		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, FileName); }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (!loaded)
				{
					loaded = true;
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
							Parse(line);
				}
				return values;
			}
		}

		static void Parse(string line)
		{
			string[] parts = line.Split('\t');
			if (parts.Length != 3)
				return;
			string key = Uri.UnescapeDataString(parts[1]);
			string value = Uri.UnescapeDataString(parts[2]);
			if (parts[0] == "i")
				values[key] = int.Parse(value, CultureInfo.InvariantCulture);
			else if (parts[0] == "f")
				values[key] = float.Parse(value, CultureInfo.InvariantCulture);
			else
				values[key] = value;
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value ?? "";
		}

		public static int GetInt(string key, int defaultValue)
		{
			return Values.TryGetValue(key, out object value) && value is int i ? i : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			return Values.TryGetValue(key, out object value) && value is string s ? s : defaultValue;
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
		}

		public static void DeleteAll()
		{
			Values.Clear();
		}

		public static void Save()
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, object> entry in Values)
			{
				string kind = entry.Value is int ? "i" : entry.Value is float ? "f" : "s";
				string value = entry.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
				text.Append(kind).Append('\t').Append(Uri.EscapeDataString(entry.Key)).Append('\t').Append(Uri.EscapeDataString(value)).Append('\n');
			}
			File.WriteAllText(FilePath, text.ToString(), Encoding.UTF8);
		}

		/// <summary>Forgets the values in memory without reading the file again (a fresh start between tests).</summary>
		internal static void ClearMemory()
		{
			values.Clear();
			loaded = true;
		}
	}
}
