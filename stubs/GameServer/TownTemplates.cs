// Stands in for the game's server: the building templates it shares with the client (src/Resources/Data/Templates,
// copied beside the server as Templates/), read for what the town's calls change: a template's upgrade target and
// time, and the resources its requirement sets consume.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static class TownTemplates
	{
		private static Dictionary<string, JsonObject> s_Templates;

		private static Dictionary<string, JsonObject> All
		{
			get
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
								templates[Protocol.Text(template, "Name")] = template;
							}
						}
						break;
					}
					s_Templates = templates;
				}
				return s_Templates;
			}
		}

		/// <summary>The template's component of that name, its own or the nearest one it inherits; null when none.</summary>
		public static JsonObject Component(string templateName, string component)
		{
			JsonObject template;
			for (string name = templateName; name != "" && All.TryGetValue(name, out template); name = Protocol.Text(template, "Inherits"))
			{
				JsonObject found = (template["Components"] as JsonObject)?[component] as JsonObject;
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public static double Number(JsonObject obj, string name)
		{
			JsonNode node = obj?[name];
			return node == null ? 0 : double.Parse(node.ToJsonString().Trim('"'), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// What a requirement set consumes: each ConsumeResourceRequirement's resource and value (requirementsKey is
		/// "ShopRequirements" of Shop or "UpgradeRequirements" of Upgrade).
		/// </summary>
		public static Dictionary<string, double> Consumed(JsonObject component, string requirementsKey, string set)
		{
			Dictionary<string, double> amounts = new Dictionary<string, double>();
			JsonArray requirements = (component?[requirementsKey] as JsonObject)?[set] as JsonArray;
			if (requirements == null)
			{
				return amounts;
			}
			foreach (JsonNode node in requirements)
			{
				JsonObject requirement = node as JsonObject;
				if (Protocol.Text(requirement, "Type") == "ConsumeResourceRequirement")
				{
					string resource = Protocol.Text(requirement, "CounterName");
					amounts[resource] = (amounts.ContainsKey(resource) ? amounts[resource] : 0) + Number(requirement, "Value");
				}
			}
			return amounts;
		}
	}
}
