// Stands in for the game's server: the quests' calls (QuestService): a quest taken on, a task's resource paid, the
// quest started with its heroes (its outcome rolled from the quest success curve), and completed with what the
// quest's triggers grant for that outcome, kept in the player's state.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		private static readonly Random s_QuestRandom = new Random();

		/// <summary>The player's quest of the call; the client takes a quest on as soon as a task of it is met, so one not held
		/// yet is taken on here (null when the template is no quest).</summary>
		private static JsonObject PlayerQuest(Call call)
		{
			string template = Protocol.Text(call.Args, "entityTemplateId");
			JsonObject quests = Node(call.Player, "Quests");
			string entityId = Protocol.Text(call.Args, "entityId");
			if (!(quests[entityId] is JsonObject) && GameTemplates.Component(template, "Quest") != null)
			{
				quests[entityId] = new JsonObject
				{
					["Name"] = template,
					["PersistentData"] = new JsonObject { ["Quest"] = new JsonObject { ["QuestHeroes"] = new JsonArray(), ["QuestProgress"] = new JsonObject(), ["StartTime"] = 0 } }
				};
			}
			return quests[entityId] as JsonObject;
		}

		private static JsonObject QuestTask(string questTemplate, string task)
		{
			return GameTemplates.Component(questTemplate, "Quest")?["QuestTasks"]?[task] as JsonObject;
		}

		/// <summary>QuestInitTransaction: the quest taken on, not started; a quest without duration (its tasks done in town or in
		/// a fight) succeeds once they are.</summary>
		[Answers("QuestService/InitQuest")]
		private JsonObject InitQuest(Call call)
		{
			JsonObject quest = PlayerQuest(call);
			if (quest == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No quest " + Protocol.Text(call.Args, "entityTemplateId"), false);
			}
			if (Number(GameTemplates.Component(Protocol.Text(quest, "Name"), "Quest")["QuestDuration"]) > 0)
			{
				return new JsonObject();
			}
			Node(Node(quest, "PersistentData"), "Quest")["SuccessLevel"] = "Success";
			return new JsonObject { ["successLevel"] = "Success" };
		}

		/// <summary>QuestProgressTransaction: the task met; a resource task's amount is paid from the wallet.</summary>
		[Answers("QuestService/RegisterProgress")]
		private JsonObject RegisterQuestProgress(Call call)
		{
			JsonObject quest = PlayerQuest(call);
			string taskIndex = Protocol.Text(call.Args, "task");
			JsonObject task = QuestTask(Protocol.Text(call.Args, "entityTemplateId"), taskIndex);
			if (quest == null || task == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No quest task " + taskIndex, false);
			}
			double value = Number(task["Value"]);
			if (Protocol.Text(task, "Type") == "ConsumeResourceRequirement")
			{
				string resource = Protocol.Text(task, "CounterName");
				if (WalletValue(call.Player, resource) < value)
				{
					return Error(ERROR_OPERATION_FAILED, "Not enough " + resource, false);
				}
				Node(call.Player, "Wallet")[resource] = WalletValue(call.Player, resource) - value;
			}
			Node(Node(Node(quest, "PersistentData"), "Quest"), "QuestProgress")[taskIndex] = value;
			return new JsonObject();
		}

		/// <summary>
		/// QuestStartTransaction: the quest runs from now with its heroes. Its outcome is rolled here from the success
		/// curve (the chance of the quest's level and difficulty for each hero sent).
		/// </summary>
		[Answers("QuestService/StartQuest")]
		private JsonObject StartQuest(Call call)
		{
			JsonObject quest = PlayerQuest(call);
			JsonObject config = GameTemplates.Component(Protocol.Text(call.Args, "entityTemplateId"), "Quest");
			JsonArray heroes = call.Args["heroIds"] as JsonArray ?? new JsonArray();
			if (quest == null || config == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No quest " + Protocol.Text(call.Args, "entityId"), false);
			}
			int sent = 0;
			foreach (JsonNode hero in heroes)
			{
				string id = hero?.GetValue<string>() ?? "";
				if (id != "" && PlayerHero(call, id) == null)
				{
					return Error(ERROR_OPERATION_FAILED, "No hero " + id, false);
				}
				sent += id != "" ? 1 : 0;
			}
			double chance = 0;
			foreach (JsonNode row in GameTemplates.Component("e_quest_successdata", "QuestSuccess")?["Data"] as JsonArray ?? new JsonArray())
			{
				if (Number(row["Level"]) == Number(config["QuestLevel"]))
				{
					chance = Number(row[Protocol.Text(config, "Difficulty")]) * sent;
				}
			}
			bool success = s_QuestRandom.Next(100) < chance;
			JsonObject data = Node(Node(quest, "PersistentData"), "Quest");
			data["StartTime"] = call.Now / 1000;
			data["QuestHeroes"] = heroes.DeepClone();
			data["SuccessLevel"] = success ? "Success" : "Fail";
			return new JsonObject { ["successLevel"] = data["SuccessLevel"].DeepClone() };
		}

		/// <summary>
		/// QuestCompleteTransaction: the finished quest leaves the player's quests; a success grants what the quest's
		/// OnSuccess trigger gives and counts the completion and its time (a repeat quest's cooldown starts then).
		/// </summary>
		[Answers("QuestService/CompleteQuest")]
		private JsonObject CompleteQuest(Call call)
		{
			JsonObject quest = (call.Player["Quests"] as JsonObject)?[Protocol.Text(call.Args, "entityId")] as JsonObject;
			string template = Protocol.Text(call.Args, "entityTemplateId");
			JsonObject config = GameTemplates.Component(template, "Quest");
			JsonObject data = (quest?["PersistentData"] as JsonObject)?["Quest"] as JsonObject;
			if (data == null || config == null || Number(data["StartTime"]) + Number(config["QuestDuration"]) > call.Now / 1000)
			{
				return Error(ERROR_OPERATION_FAILED, "Quest not finished " + Protocol.Text(call.Args, "entityId"), false);
			}
			(call.Player["Quests"] as JsonObject).Remove(Protocol.Text(call.Args, "entityId"));
			bool success = Protocol.Text(data, "SuccessLevel") != "Fail";
			JsonObject wallet = Node(call.Player, "Wallet");
			foreach (JsonNode action in GameTemplates.Component(template, "Trigger")?[success ? "OnSuccess" : "OnFail"] as JsonArray ?? new JsonArray())
			{
				if (Protocol.Text(action as JsonObject, "ActionType") == "GrantResource")
				{
					string resource = Protocol.Text(action as JsonObject, "ActionKey");
					wallet[resource] = WalletValue(call.Player, resource) + Number(action["ActionQuantity"]);
				}
			}
			if (success)
			{
				AddCounter(call, template + "_completions", 1);
				Node(call.Player, "Counters")[template + "_completetime"] = call.Now / 1000;
			}
			return new JsonObject();
		}
	}
}
