// Stands in for the game's server: the jobs board of the forge (JobService). A job's daily tries are counted in the
// player's JobHistory (started again each UTC day), its cost taken from the forge's building energy (kept as the time
// it will be full, PersistentData BuildingEnergy CompletionTime, as BuildingEnergyComponent keeps it), its result
// drawn from its loot table's Roll contents.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		/// <summary>
		/// StartJobTransaction(eId, etID): the job run at the forge eId when a try is left today and the forge holds its
		/// MaterialCost of energy (JobManager.StartJob): the energy taken, the try counted, one of its loot table's
		/// contents drawn and granted, "jobResult" its name.
		/// </summary>
		[Answers("JobService/StartJob")]
		private JsonObject StartJob(Call call)
		{
			string jobId = Protocol.Text(call.Args, "etID");
			JsonObject job = Templates.Component(jobId, "Job");
			JsonObject fixture = (call.Map["Fixtures"] as JsonObject)?[Protocol.Text(call.Args, "eId")] as JsonObject;
			JsonObject energy = fixture != null ? Templates.Component(Protocol.Text(fixture, "Name"), "BuildingEnergy") : null;
			if (job == null || energy == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No job " + jobId + " at " + Protocol.Text(call.Args, "eId"), false);
			}
			JsonObject history = TodaysChild(call, "JobHistory");
			if (Templates.Number(history[jobId]) >= Templates.Number(job["DailyCap"]))
			{
				return Error(ERROR_OPERATION_FAILED, "No tries of " + jobId + " left today", false);
			}
			double capacity = Templates.Number(energy["Capacity"]), rate = Templates.Number(energy["Rate"]), now = call.Now / 1000d;
			JsonObject data = Child(Child(fixture, "PersistentData"), "BuildingEnergy");
			double value = data["CompletionTime"] != null ? Math.Max(0, capacity - Math.Max(0, Templates.Number(data["CompletionTime"]) - now) * rate) : capacity;
			double cost = Templates.Number(job["MaterialCost"]);
			if (Math.Floor(value + 1e-9) < cost)
			{
				return Error(ERROR_OPERATION_FAILED, "Not enough forge energy for " + jobId, false);
			}
			data["CompletionTime"] = rate > 0 ? now + (capacity - (value - cost)) / rate : now;
			history[jobId] = Templates.Number(history[jobId]) + 1;

			List<string> contents = new List<string>();
			foreach (JsonNode table in Templates.Component(Protocol.Text(job, "LootTable"), "Roll")?["RollTables"] as JsonArray ?? new JsonArray())
			{
				foreach (JsonNode content in table?["Contents"] as JsonArray ?? new JsonArray())
				{
					if (Protocol.Text(content as JsonObject, "Key") != "")
					{
						contents.Add(Protocol.Text(content as JsonObject, "Key"));
					}
				}
			}
			if (contents.Count == 0)
			{
				return Error(ERROR_OPERATION_FAILED, "Job " + jobId + " has nothing to find", false);
			}
			string result = contents[s_LootRandom.Next(contents.Count)];
			AddToWallet(call.Player, result, 1);
			Console.WriteLine("JobService/StartJob: " + jobId + " found " + result);
			return new JsonObject { ["jobResult"] = result };
		}

		/// <summary>
		/// ResetJobTriesTransaction(eId, etID): today's tries of the job given back for the master tuning's RefillJobCost
		/// in gems (JobsPopup.OnResetPremiumSpendConfirm).
		/// </summary>
		[Answers("JobService/ResetJobTries")]
		private JsonObject ResetJobTries(Call call)
		{
			double cost = Templates.Number(Templates.Component("e_master_tuning", "MasterTuning")?["RefillJobCost"]);
			if (WalletValue(call.Player, "e_resource_premium") < cost)
			{
				return Error(ERROR_OPERATION_FAILED, "Not enough gems to reset the job's tries", false);
			}
			AddToWallet(call.Player, "e_resource_premium", -cost);
			TodaysChild(call, "JobHistory").Remove(Protocol.Text(call.Args, "etID"));
			return new JsonObject();
		}
	}
}
