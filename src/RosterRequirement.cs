/*
 * Applies the same counting rule as the equipment-level check, but on hero Level: heroes that
 * match the StringValue tags and the CheckType comparison are counted against NumChecks. The
 * message needs ExtraData["HeroEtID"] to find an entity template whose StatisticsComponent
 * supplies HouseName for the text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RosterRequirement : Requirement {
	public static bool Check(Requirement req) {
		int count = 0;

		foreach (var kvp in GameState.Player.Heroes) {
			bool matchesTags = Requirement.RunHeroCheck(kvp.Value, req.StringValue);
			double heroLevel = kvp.Value.Stats.Level;
			// As in the equipment check, an unknown CheckType keeps the plain tag match.
			if (!string.IsNullOrEmpty(req.CheckType) && matchesTags) {
				switch (req.CheckType) {
					case ">":
						matchesTags = (heroLevel > req.Value);
						break;
					case "<":
						matchesTags = (heroLevel < req.Value);
						break;
					case CHECK_TYPE_EQ:
						matchesTags = (heroLevel == req.Value);
						break;
					case CHECK_TYPE_GTE:
						matchesTags = (heroLevel >= req.Value);
						break;
					case CHECK_TYPE_LTE:
						matchesTags = (heroLevel <= req.Value);
						break;
				}
			}
			if (matchesTags) {
				count++;
			}
		}

		// E.g. with ">=" 10 and NumChecks 2, having three heroes at level 10 or above passes.
		if (count >= req.NumChecks) {
			return true;
		}

		return false;
	}

	public static string GetLocalizedString(Requirement req, Dictionary<string, object> ExtraData) {
		GameObject heroData = null;
		// A missing ExtraData, template or StatisticsComponent logs a debug warning and returns an
		// empty string, while a missing HeroEtID key throws KeyNotFoundException.
		if (ExtraData == null) {
			GameLog.debugWarn("ExtraData is null.");
			return string.Empty;
		}
		
		heroData = ServiceLocator.EntityTemplates.getEntityTemplateByName(ExtraData["HeroEtID"].ToString(), false);

		StatisticsComponent statsComponent = null;
		if (heroData == null) {
			GameLog.debugWarn("heroData is null.  Did you pass a valid HeroEtID?");
			return string.Empty;
		}
		statsComponent = heroData.GetComponent<StatisticsComponent>();
		if(statsComponent == null) {
			GameLog.debugWarn("stats not found.  Does the heroData contain a StatisticsComponent?");
			return string.Empty;
		}
		return JB.LocWithParams("requirement_herolevel", Hash.Create("level", req.Value.ToString("N0"), "building", statsComponent.HouseName));
	}
}
