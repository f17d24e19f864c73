/*
 * Counts the player's heroes that match the tag expression in StringValue and, when CheckType is
 * set, whose equipment level also compares true against Value. The check passes once at least
 * NumChecks heroes qualify.
 */
using System;

[Serializable]
public class RosterPromoteRequirement : Requirement {
	public static bool Check(Requirement req) {
		int count = 0;

		foreach (var kvp in GameState.Player.Heroes) {
			bool matchesTags = Requirement.RunHeroCheck(kvp.Value, req.StringValue);
			double equipLevel = kvp.Value.Stats.EquipmentLevel;
			// An empty CheckType counts every tag match. An unknown non-empty one leaves
			// matchesTags unchanged, so it also counts tag matches.
			if (!string.IsNullOrEmpty(req.CheckType) && matchesTags) {
				switch (req.CheckType) {
					case ">":
						matchesTags = (equipLevel > req.Value);
						break;
					case "<":
						matchesTags = (equipLevel < req.Value);
						break;
					case CHECK_TYPE_EQ:
						matchesTags = (equipLevel == req.Value);
						break;
					case CHECK_TYPE_GTE:
						matchesTags = (equipLevel >= req.Value);
						break;
					case CHECK_TYPE_LTE:
						matchesTags = (equipLevel <= req.Value);
						break;
				}
			}
			if (matchesTags) {
				count++;
			}
		}

		// E.g. NumChecks 3 with two qualifying heroes fails, and NumChecks 0 passes even with no
		// heroes.
		if (count >= req.NumChecks) {
			return true;
		}

		return false;
	}

	public static string GetLocalizedString(Requirement req) {
		return JB.LocWithParams("requirement_equiplevel", Hash.Create("level", req.Value.ToString("N0")));
	}
}
