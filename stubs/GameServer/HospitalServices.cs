// Stands in for the game's server: the hospital's calls (HospitalService): wounded heroes admitted to a bed,
// discharged with what is left of their injury, their priority, and rushed, kept in the player's state.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Services
	{
		private static JsonObject HeroStats(JsonObject hero)
		{
			return Node(Node(hero, "PersistentData"), "Statistics");
		}

		private static JsonObject Beds(Call call, string hospitalId)
		{
			JsonObject hospital = FixtureData(call, hospitalId);
			return hospital == null ? null : Node(Node(hospital, "Hospital"), "HospitalBeds");
		}

		private static void HealHero(JsonObject hero)
		{
			JsonObject stats = HeroStats(hero);
			stats.Remove("InjurySeverity");
			stats["InjuryTime"] = 0;
			stats["InjuryDuration"] = 0;
			stats["InjuryPriority"] = 0;
		}

		/// <summary>HospitalAdmitTransaction: the wounded hero takes a bed of the hospital from now (seconds).</summary>
		[Answers("HospitalService/AdmitHero")]
		private JsonObject AdmitHero(Call call)
		{
			JsonObject beds = Beds(call, Protocol.Text(call.Args, "hospitalId"));
			string heroId = Protocol.Text(call.Args, "heroId");
			JsonObject hero = PlayerHero(call, heroId);
			if (beds == null || hero == null || Number(HeroStats(hero)["InjuryDuration"]) <= 0)
			{
				return Error(ERROR_OPERATION_FAILED, "Cannot admit " + heroId, false);
			}
			beds[heroId] = call.Now / 1000;
			return new JsonObject();
		}

		/// <summary>HospitalDischargeTransaction: the hero leaves the bed with the injury time still left, healed when none is.</summary>
		[Answers("HospitalService/DischargeHero")]
		private JsonObject DischargeHero(Call call)
		{
			JsonObject beds = Beds(call, Protocol.Text(call.Args, "hospitalId"));
			string heroId = Protocol.Text(call.Args, "heroId");
			JsonObject hero = PlayerHero(call, heroId);
			if (beds == null || hero == null || beds[heroId] == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No patient " + heroId, false);
			}
			double left = Number(HeroStats(hero)["InjuryDuration"]) - (call.Now / 1000.0 - Number(beds[heroId]));
			beds.Remove(heroId);
			if (left > 0)
			{
				HeroStats(hero)["InjuryDuration"] = System.Math.Ceiling(left);
			}
			else
			{
				HealHero(hero);
			}
			return new JsonObject();
		}

		/// <summary>HospitalPriorityTransaction: the wounded hero's place in the hospital's list.</summary>
		[Answers("HospitalService/UpdatePriority")]
		private JsonObject UpdatePriority(Call call)
		{
			JsonObject hero = PlayerHero(call, Protocol.Text(call.Args, "heroId"));
			if (hero == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No hero " + Protocol.Text(call.Args, "heroId"), false);
			}
			HeroStats(hero)["InjuryPriority"] = Number(call.Args["priority"]);
			return new JsonObject();
		}

		/// <summary>HospitalRushHeroTransaction: the hero is healed now, out of its bed if it had one.</summary>
		[Answers("HospitalService/RushHero", "HospitalService/RushHeroWithoutHospital")]
		private JsonObject RushHero(Call call)
		{
			string heroId = Protocol.Text(call.Args, "heroId");
			JsonObject hero = PlayerHero(call, heroId);
			if (hero == null)
			{
				return Error(ERROR_OPERATION_FAILED, "No hero " + heroId, false);
			}
			Beds(call, Protocol.Text(call.Args, "hospitalId"))?.Remove(heroId);
			HealHero(hero);
			return new JsonObject();
		}

		/// <summary>HospitalRushAllHeroesTransaction: every wounded hero is healed now and the beds empty.</summary>
		[Answers("HospitalService/RushAllHeroes")]
		private JsonObject RushAllHeroes(Call call)
		{
			foreach (KeyValuePair<string, JsonNode> fixture in call.Map["Fixtures"] as JsonObject ?? new JsonObject())
			{
				JsonObject hospital = (fixture.Value?["PersistentData"] as JsonObject)?["Hospital"] as JsonObject;
				if (hospital != null)
				{
					hospital["HospitalBeds"] = new JsonObject();
				}
			}
			foreach (KeyValuePair<string, JsonNode> hero in call.Player["Heroes"] as JsonObject ?? new JsonObject())
			{
				if (hero.Value is JsonObject heroObject && Number(HeroStats(heroObject)["InjuryDuration"]) > 0)
				{
					HealHero(heroObject);
				}
			}
			return new JsonObject();
		}
	}
}
