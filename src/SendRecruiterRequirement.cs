using System;
using System.Collections.Generic;

[Serializable]
public class SendRecruiterRequirement : Requirement {

	/// <summary>Checks the specified req.</summary>
	/// <returns><c>true</c>, if check was checked, <c>false</c> otherwise.</returns>
	/// <param name="req">Req.</param>
	/// <param name="ExtraData">Extra data.</param>
	public static bool Check(Requirement req, Dictionary<string, object> ExtraData) {
		if (ExtraData == null ||!ExtraData.ContainsKey("Progress")) {
			return false;
		}
		double progress = Convert.ToDouble(ExtraData["Progress"]);
		// A required value of zero or less is raised to 1, so some progress is always needed.
		double expNeeded = req.Value > 0 ? req.Value : 1;
		return Requirement.RunComparison(req.CheckType, progress, expNeeded);
	}

	public static string GetLocalizedString(Requirement req) {
		return JB.Loc("requirement_undefined");
	}
}
