// Stands in for the game's server: the hospital's calls (HospitalService): wounded heroes admitted to a bed,
// discharged with what is left of their injury, their priority, and rushed, kept in the player's state.
using System;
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

		/// <summary>Every hospital's beds.</summary>
		private static List<JsonObject> AllBeds(Call call)
		{
			List<JsonObject> all = new List<JsonObject>();
			foreach (KeyValuePair<string, JsonNode> fixture in call.Map["Fixtures"] as JsonObject ?? new JsonObject())
			{
				if (((fixture.Value?["PersistentData"] as JsonObject)?["Hospital"] as JsonObject)?["HospitalBeds"] is JsonObject beds)
				{
					all.Add(beds);
				}
			}
			return all;
		}

		/// <summary>The seconds the hero still needs to heal: what is left in its bed, else the whole injury.</summary>
		private static int HealSecondsLeft(Call call, JsonObject hero, string heroId)
		{
			double duration = Number(HeroStats(hero)["InjuryDuration"]);
			foreach (JsonObject beds in AllBeds(call))
			{
				if (beds[heroId] != null)
				{
					return (int)Math.Ceiling(duration - (call.Now / 1000.0 - Number(beds[heroId])));
				}
			}
			return (int)Math.Ceiling(duration);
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
				HeroStats(hero)["InjuryDuration"] = Math.Ceiling(left);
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
			PayGems(call, GemsForSeconds(HealSecondsLeft(call, hero, heroId)));
			foreach (JsonObject beds in AllBeds(call))
			{
				beds.Remove(heroId);
			}
			HealHero(hero);
			return new JsonObject();
		}

		/// <summary>HospitalRushAllHeroesTransaction: every wounded hero is healed now and the beds empty.</summary>
		[Answers("HospitalService/RushAllHeroes")]
		private JsonObject RushAllHeroes(Call call)
		{
			foreach (KeyValuePair<string, JsonNode> hero in call.Player["Heroes"] as JsonObject ?? new JsonObject())
			{
				if (hero.Value is JsonObject heroObject && Number(HeroStats(heroObject)["InjuryDuration"]) > 0)
				{
					PayGems(call, GemsForSeconds(HealSecondsLeft(call, heroObject, hero.Key)));
					HealHero(heroObject);
				}
			}
			foreach (JsonObject beds in AllBeds(call))
			{
				beds.Clear();
			}
			return new JsonObject();
		}
	}
}
