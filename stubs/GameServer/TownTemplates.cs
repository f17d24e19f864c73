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
		/// <summary>The template's component of that name, its own or the nearest one it inherits; null when none.</summary>
		public static JsonObject Component(string templateName, string component)
		{
			return GameTemplates.Component(templateName, component);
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
