// Stands in for the game's server: the entity templates it rolls heroes from (the game's own
// src/Resources/Data/Templates, copied beside the server), read once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Store
	{
		private static Dictionary<string, JsonObject> s_Templates;

		/// <summary>The template of that entity name ({"Name", "Components": {...}}), null when there is none.</summary>
		public static JsonObject Template(string name)
		{
			if (s_Templates == null)
			{
				Dictionary<string, JsonObject> templates = new Dictionary<string, JsonObject>();
				foreach (string dir in new[] { Path.Combine(AppContext.BaseDirectory, "Templates"), Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "Templates") })
				{
					if (!Directory.Exists(dir))
					{
						continue;
					}
					foreach (string file in Directory.GetFiles(dir, "*.json"))
					{
						JsonObject template = JsonNode.Parse(File.ReadAllText(file), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }) as JsonObject;
						if (template != null)
						{
							templates[Path.GetFileNameWithoutExtension(file)] = template;
						}
					}
				}
				s_Templates = templates;
			}
			JsonObject found;
			return name != null && s_Templates.TryGetValue(name, out found) ? found : null;
		}

		/// <summary>The named component of the template, null when either is missing.</summary>
		public static JsonObject TemplateComponent(string name, string component)
		{
			return (Template(name)?["Components"] as JsonObject)?[component] as JsonObject;
		}
	}
}
