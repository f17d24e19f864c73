// Stands in for the game's server: a fight against the computer (PvpService's PvE calls): its entry paid from the
// combat template's Start cost, and its end, a victory counting toward the player's quests that ask for that fight.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>StartPVECombatTransaction: the combat's Start cost (CombatComponent.GetRequiredResource) paid, as the client
		/// took it (PvpManager.StartCombat).</summary>
		[Answers("PvpService/StartPVECombat")]
		private JsonObject StartPveCombat(Call call)
		{
			JsonObject combat = GameTemplates.Component(Protocol.Text(call.Args, "combatETID"), "Combat");
			if (combat == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No combat " + Protocol.Text(call.Args, "combatETID"), false);
			}
			foreach (JsonNode cost in (combat["Requirements"] as JsonObject)?["Start"] as JsonArray ?? new JsonArray())
			{
				if (Protocol.Text(cost as JsonObject, "Type") == "ConsumeResourceRequirement" && Number(cost["Value"]) > 0)
				{
					Spend(call, new Dictionary<string, double> { [Protocol.Text(cost as JsonObject, "CounterName")] = Number(cost["Value"]) });
					break;
				}
			}
			return new JsonObject { ["pveRewards"] = new JsonObject() };
		}

		/// <summary>
		/// FinishPveCombatTransaction: a victory grants the combat's loot and counts for each held quest's task that
		/// asks for this combat (QuestManager.HandleRequirementHook "CombatRequirement", as the client counts it).
		/// </summary>
		[Answers("PvpService/FinishPveCombat")]
		private JsonObject FinishPveCombat(Call call)
		{
			string combatId = Protocol.Text(call.Args, "combatId");
			if (call.Args["victory"]?.GetValue<bool>() != true)
			{
				return new JsonObject();
			}
			foreach (var loot in GameTemplates.Component(combatId, "Combat")?["Loot"] as JsonObject ?? new JsonObject())
			{
				Node(call.Player, "Wallet")[loot.Key] = WalletValue(call.Player, loot.Key) + Number(loot.Value);
			}
			foreach (var quest in Node(call.Player, "Quests"))
			{
				JsonObject tasks = GameTemplates.Component(Protocol.Text(quest.Value as JsonObject, "Name"), "Quest")?["QuestTasks"] as JsonObject;
				JsonObject progress = Node(Node(Node(quest.Value as JsonObject, "PersistentData"), "Quest"), "QuestProgress");
				foreach (var task in tasks ?? new JsonObject())
				{
					if (Protocol.Text(task.Value as JsonObject, "Type") == "CombatRequirement" && Protocol.Text(task.Value as JsonObject, "CounterName") == combatId)
					{
						progress[task.Key] = Number(progress[task.Key]) + 1;
					}
				}
			}
			return new JsonObject();
		}
	}
}
