// Stands in for the game's server: the entity templates it reads its content from (what a shop item costs, what a
// chest holds), the same files as the client's GameData bundle (src/Resources/Data/Templates, copied beside the
// server as Templates/), each read once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static class Templates
	{
		private static readonly Dictionary<string, JsonObject> s_Read = new Dictionary<string, JsonObject>();

		/// <summary>The template of that entity name, or null when the game has none.</summary>
		public static JsonObject Get(string name)
		{
			lock (s_Read)
			{
				JsonObject template;
				if (!s_Read.TryGetValue(name ?? "", out template))
				{
					string file = Path.Combine(AppContext.BaseDirectory, "Templates", name + ".json");
					template = !string.IsNullOrEmpty(name) && File.Exists(file)
						? JsonNode.Parse(File.ReadAllText(file), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }) as JsonObject
						: null;
					s_Read[name ?? ""] = template;
				}
				return template;
			}
		}

		/// <summary>The names of all the templates.</summary>
		public static IEnumerable<string> Names()
		{
			foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Templates"), "*.json"))
			{
				yield return Path.GetFileNameWithoutExtension(file);
			}
		}

		/// <summary>A component of the template ("Shop", "Loot"...), or null.</summary>
		public static JsonObject Component(string name, string component)
		{
			return (Get(name)?["Components"] as JsonObject)?[component] as JsonObject;
		}

		/// <summary>A number of the stored JSON (an int, long or double node; 0 when absent).</summary>
		public static double Number(JsonNode node)
		{
			return node == null ? 0 : double.Parse(node.ToJsonString(), CultureInfo.InvariantCulture);
		}
	}
}
