/*
 * Compares one numeric field of a hero's stats, chosen by CounterName through reflection, against
 * Value. Delta is always 0, and the message is a fixed string.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

[Serializable]
public class StatsRequirement : Requirement {
	/// <summary>Delta the specified req and ExtraData.</summary>
	/// <param name="req">Req.</param>
	/// <param name="ExtraData">Extra data.</param>
	public static double Delta(Requirement req, Dictionary<string, object> ExtraData) {
		return 0;
	}

	/// <summary>Checks the specified req and ExtraData.</summary>
	/// <param name="req">Req.</param>
	/// <param name="ExtraData">Extra data.</param>
	public static bool Check(Requirement req, Dictionary<string, object> ExtraData) {
		double currAmount = 0;

		EntityPersistentData hero;
		// The hero comes from ExtraData["heroData"]. Failing that, it comes from the building
		// fixture when buildingId and heroId are both present. Otherwise it comes from the
		// player's heroes by heroId, which needs a non-null ExtraData holding heroId.
		if (ExtraData != null && ExtraData.ContainsKey("heroData")) {
			hero = ExtraData["heroData"] as EntityPersistentData;
		} else if (ExtraData != null && ExtraData.ContainsKey("buildingId") && ExtraData.ContainsKey("heroId")) {
			string heroId = ExtraData["heroId"].ToString();
			string buildingId = ExtraData["buildingId"].ToString();
			EntityPersistentData buildingData = GameState.Map.Fixtures[buildingId];

			// The first resident is taken when Processing is set, and the check fails if that
			// hero's EntityId differs from heroId.
			hero = buildingData.Processing != null ? buildingData.Processing.Residents[0] : buildingData.Recruitment.HeroResult;
			if (hero.EntityId != heroId) {
				return false;
			}
		} else {
			hero = GameState.Player.Heroes[ExtraData["heroId"].ToString()];
		}
		
		// Field names are matched case-insensitively. If no field matches, currAmount stays 0 and
		// that zero is what gets compared.
		FieldInfo[] fieldInfo = hero.Stats.GetType().GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
		foreach( FieldInfo field in fieldInfo ) {
			if(field.Name.ToLower() == req.CounterName.ToLower()) {
				currAmount = Convert.ToDouble(field.GetValue(hero.Stats));
			}
		}
		
		return Requirement.RunComparison(req.CheckType, currAmount, req.Value);
	}

	public static string GetLocalizedString(Requirement req) {
		return "FIX THIS";
	}
}
