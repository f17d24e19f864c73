using System;
using System.Collections.Generic;

[Serializable]
public class RequirementSet {
	/// <summary>Gets or sets the name of the requirement.</summary>
	/// <value>The name of the requirement.</value>
	public string RequirementName;

	/// <summary>Gets or sets the requirements.</summary>
	/// <value>The requirements.</value>
	public Requirement[] Requirements;

	/// <summary>Initialize the specified requirements.</summary>
	/// <param name="requirements">Requirements.</param>
	public void Initialize(List<object> requirements) {
			List<Requirement> temp = new List<Requirement>();
			if (requirements != null) {
				for (int j = 0; j < requirements.Count; j++) {
					Requirement myNewReq = Requirement.Create(requirements[j] as Dictionary<string,object>);
					temp.Add(myNewReq);
				}
			} else {
				GameLog.fatal("REQUIREMENTS WAS NULL " + this.RequirementName);
			}
			this.Requirements = temp.ToArray();
	}

	/// <summary>Checks the and meet requirements.</summary>
	/// <returns><c>true</c>, if and meet requirements was checked, <c>false</c> otherwise.</returns>
	/// <param name="ExtraData">Extra data.</param>
	public bool CheckAndMeetRequirements(Dictionary<string, object> ExtraData = null) {
		// All checks run before any charge, so a failure never leaves a partial spend. A null
		// array counts as met.
		if (this.Requirements != null) {
			for (int i = 0; i < this.Requirements.Length; ++i) {
				if (!this.Requirements[i].Check(ExtraData)) {
					return false;
				}
			}

			for (int j = 0; j < this.Requirements.Length; ++j) {
				this.Requirements[j].Process(ExtraData);
			}
		}

		return true;
	}

	/// <summary>Checks the requirements.</summary>
	/// <returns><c>true</c>, if requirements was checked, <c>false</c> otherwise.</returns>
	/// <param name="ExtraData">Extra data.</param>
	public bool CheckRequirements(Dictionary<string, object> ExtraData) {
		if (this.Requirements != null) {
			for (int i = 0; i < this.Requirements.Length; ++i) {
				if (!this.Requirements[i].Check(ExtraData)) {
					return false;
				}
			}
		}
		return true;
	}
}
