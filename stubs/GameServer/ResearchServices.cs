// Stands in for the game's server: the lab's research (ResearchService), paid from the research template's Costs,
// timed by its DurationSeconds and, once done, giving what its OnComplete triggers raise; kept in the lab's
// PersistentData (ResearchContainer ActiveResearch: research by its start, in seconds) and the player's counters.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		private static JsonObject ActiveResearch(Call call)
		{
			JsonObject lab = FixtureData(call, Protocol.Text(call.Args, "buildingId"));
			return lab == null || TownTemplates.Component(Protocol.Text((JsonObject)lab.Parent, "Name"), "ResearchContainer") == null
				? null : Node(Node(lab, "ResearchContainer"), "ActiveResearch");
		}

		/// <summary>StartResearchTransaction: the research's Costs are paid and it starts now in the lab.</summary>
		[Answers("ResearchService/StartResearch")]
		private JsonObject StartResearch(Call call)
		{
			JsonObject active = ActiveResearch(call);
			string research = Protocol.Text(call.Args, "researchToStart");
			JsonObject component = Templates.Component(research, "Research");
			if (active == null || component == null || active[research] != null
				|| !Pay(call, TownTemplates.Consumed(component, "Requirements", "Costs")))
			{
				return Error(ERROR_OPERATION_FAILED, "Cannot start " + research + " in " + Protocol.Text(call.Args, "buildingId"), false);
			}
			active[research] = call.Now / 1000;
			return new JsonObject();
		}

		/// <summary>
		/// CompleteResearchTransaction: a research whose time has run (or rushed, paying its Rush costs) leaves the lab
		/// and its OnComplete triggers raise the player's counters (the troop's level).
		/// </summary>
		[Answers("ResearchService/CompleteResearch")]
		private JsonObject CompleteResearch(Call call)
		{
			JsonObject active = ActiveResearch(call);
			string research = Protocol.Text(call.Args, "researchToComplete");
			JsonObject component = Templates.Component(research, "Research");
			bool rush = Protocol.Text(call.Args, "isRush") == "true";
			// The client finishes by its estimate of the server's clock, which may run a little ahead of it.
			bool done = active?[research] != null && call.Now / 1000 + 2 >= Number(active[research]) + Number(component?["DurationSeconds"]);
			if (active?[research] == null || (!done && !rush) || (rush && !Pay(call, TownTemplates.Consumed(component, "Requirements", "Rush"))))
			{
				return Error(ERROR_OPERATION_FAILED, "Cannot complete " + research + " in " + Protocol.Text(call.Args, "buildingId"), false);
			}
			active.Remove(research);
			ApplyCounterTriggers(call, research, "OnComplete");
			return new JsonObject();
		}
	}
}
