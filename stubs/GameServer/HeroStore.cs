// Stands in for the game's server: the entity templates it rolls heroes from (the game's own
// src/Resources/Data/Templates, as Templates reads them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Store
	{
		/// <summary>The template of that entity name ({"Name", "Components": {...}}), null when there is none.</summary>
		public static JsonObject Template(string name)
		{
			return Templates.Get(name);
		}

		/// <summary>The named component of the template, null when either is missing.</summary>
		public static JsonObject TemplateComponent(string name, string component)
		{
			return (Template(name)?["Components"] as JsonObject)?[component] as JsonObject;
		}
	}
}
