// Stands in for the game's server: the first-time flow's calls (UserService/EndUXScript, HeroService/PickInitialHero),
// kept in the player state the next InitUser hands back.
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>
		/// EndUXScriptTransaction: the finished tutorial script is counted ("SCRIPT_completions", "SCRIPT_completetime"
		/// in seconds), as the client counted it, so a next login does not run it again.
		/// </summary>
		[Answers("UserService/EndUXScript")]
		private JsonObject EndUXScript(Call call)
		{
			string script = Protocol.Text(call.Args, "uxScript");
			if (script == "")
			{
				return Error(ERROR_OPERATION_FAILED, "No uxScript", false);
			}
			if (!(call.Player["Counters"] is JsonObject))
			{
				call.Player["Counters"] = new JsonObject();
			}
			JsonObject counters = (JsonObject)call.Player["Counters"];
			double done = counters[script + "_completions"] != null ? double.Parse(counters[script + "_completions"].ToJsonString(), CultureInfo.InvariantCulture) : 0;
			counters[script + "_completions"] = done + 1;
			counters[script + "_completetime"] = call.Now / 1000.0;
			return new JsonObject();
		}

		/// <summary>
		/// FTUEPickInitialHeroTransaction: the named first hero joins the player's heroes as their own (InitialHero).
		/// </summary>
		[Answers("HeroService/PickInitialHero")]
		private JsonObject PickInitialHero(Call call)
		{
			string id = Protocol.Text(call.Args, "id");
			string template = Protocol.Text(call.Args, "entityTemplateId");
			string name = Protocol.Text(call.Args, "customName");
			if (id == "" || template == "" || name == "")
			{
				return Error(ERROR_OPERATION_FAILED, "A first hero needs an id, a template and a name", false);
			}
			if (Protocol.Text(call.Player, "InitialHero") != "")
			{
				return Error(ERROR_OPERATION_FAILED, "The first hero is already picked", false);
			}
			if (!(call.Player["Heroes"] is JsonObject))
			{
				call.Player["Heroes"] = new JsonObject();
			}
			((JsonObject)call.Player["Heroes"])[id] = new JsonObject
			{
				["Name"] = template,
				["PersistentData"] = new JsonObject { ["Statistics"] = new JsonObject { ["CustomName"] = name } }
			};
			call.Player["InitialHero"] = id;
			return new JsonObject();
		}
	}
}
