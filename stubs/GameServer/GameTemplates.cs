// Stands in for the game's server: its copy of the game's entity templates (src/Resources/Data/Templates, copied
// beside the program under Templates/), read where an answer rests on the content (a producer's rate and capacity).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static class GameTemplates
	{
		/// <summary>The template of that name (null when there is none).</summary>
		public static JsonObject Find(string name)
		{
			return Templates.Get(name);
		}

		/// <summary>The named component of the template, or of the template it inherits from (null when neither has it).</summary>
		public static JsonObject Component(string name, string component)
		{
			for (JsonObject template = Find(name); template != null; template = Find(Protocol.Text(template, "Inherits")))
			{
				JsonObject found = (template["Components"] as JsonObject)?[component] as JsonObject;
				if (found != null)
				{
					return found;
				}
				if (Protocol.Text(template, "Inherits") == "")
				{
					break;
				}
			}
			return null;
		}

		public static double Number(JsonObject obj, string name, double otherwise = 0)
		{
			JsonNode node = obj?[name];
			return node != null ? double.Parse(node.ToJsonString(), CultureInfo.InvariantCulture) : otherwise;
		}
	}
}
