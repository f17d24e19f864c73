/*
 * Counts the map fixtures that can be upgraded into the template named by CounterName, adds any
 * Progress from ExtraData, and compares the total with req.Value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UpgradeBuildingRequirement : Requirement
{
	public UpgradeBuildingRequirement()
	{
	}

	public static bool Check( Requirement req, Dictionary<string,object> ExtraData )
	{
		// With no fixtures the loop never runs, and only Progress counts.
		double totalMatches = 0;

		// for each existing building, see if there is a match in entity template id or inherits value
		foreach( string fixtureId in GameState.Map.Fixtures.Keys )
		{
			string oldTemplateId = GameState.Map.Fixtures[ fixtureId ].EntityTemplateId;

			// Both templates need a JuiceboxGameObjectComponent, and the target needs an
			// UpgradeComponent, or this throws.
			GameObject oldBaseTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName( oldTemplateId, false );
			GameObject newBaseTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName( req.CounterName, false );

			JuiceboxGameObjectComponent jboc_old = oldBaseTemplate.GetComponent< JuiceboxGameObjectComponent >();
			JuiceboxGameObjectComponent jboc_new = newBaseTemplate.GetComponent< JuiceboxGameObjectComponent >();
			UpgradeComponent uc = newBaseTemplate.GetComponent< UpgradeComponent >();

			// A fixture matches when both templates share the same Inherits value and the target's
			// UpgradeEntityTemplateId is exactly the fixture's template id.
			if ( jboc_old.Inherits == jboc_new.Inherits
			  && uc.UpgradeEntityTemplateId == oldTemplateId )
			{
				totalMatches++;
			}
		}

		if (ExtraData != null && ExtraData.ContainsKey ("Progress"))
		{
			// Progress is converted to double and added on top: two matching fixtures plus
			// Progress 1 give 3, which passes ">= 3".
			totalMatches += Convert.ToDouble(ExtraData["Progress"]);
		}

		bool result = false;

		double requiredValue = req.Value;

		// Other check types give false.
		switch ( req.CheckType )
		{
			case ">":
				result = (totalMatches > requiredValue);
				break;
			case "<":
				result = (totalMatches < requiredValue);
				break;
			case Requirement.CHECK_TYPE_EQ:
				result = (totalMatches == requiredValue);
				break;
			case Requirement.CHECK_TYPE_GTE:
				result = (totalMatches >= requiredValue);
				break;
			case Requirement.CHECK_TYPE_LTE:
				result = (totalMatches <= requiredValue);
				break;
		}

		return result;
	}

	public static string GetLocalizedString( Requirement req )
	{
		return JB.Loc( "requirement_undefined" );
	}
}
