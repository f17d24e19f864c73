using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds, among the buildings now upgrading on the current map, the one that is cheapest to
/// finish at once with premium currency (its "Rush" cost for the time it has left).
/// </summary>
public static class RushUtil
{
	/// <summary>
	/// The entity id of the cheapest upgrade to rush, or null when nothing is upgrading.
	/// </summary>
	public static string GetCheapestRushBuildingId()
	{
		string cheapestId = null;
		int cheapestCost = int.MaxValue;
		foreach (string entityId in GameState.Map.CurrentlyUpgradingIds)
		{
			int cost = GetRushCost(entityId);
			if (cost < cheapestCost)
			{
				cheapestCost = cost;
				cheapestId = entityId;
			}
		}
		return cheapestId;
	}

	/// <summary>
	/// Premium cost of rushing the cheapest upgrade; 0 when nothing is upgrading.
	/// </summary>
	public static int GetCheapestRushBuildingCost()
	{
		string entityId = GetCheapestRushBuildingId();
		return entityId != null ? GetRushCost(entityId) : 0;
	}

	/// <summary>
	/// Display name of the cheapest upgrade's building; empty when nothing is upgrading.
	/// </summary>
	public static string GetCheapestRushBuildingName()
	{
		string entityId = GetCheapestRushBuildingId();
		if (entityId == null)
		{
			return string.Empty;
		}
		return JB.Loc(GameState.Map.Fixtures[entityId].EntityTemplateId + "_title", "Buildings");
	}

	/// <summary>
	/// The premium part of the building's "Rush" requirement for the seconds its upgrade has left.
	/// </summary>
	public static int GetRushCost(string entityId)
	{
		EntityPersistentData data = GameState.Map.Fixtures[entityId];
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityTemplateId);
		UpgradeComponent upgrade = template.GetComponent<UpgradeComponent>();

		int remainingTime = (int)(data.Upgrade.UpgradeCompleteTime - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);
		if (remainingTime < 0)
		{
			remainingTime = 0;
		}

		Dictionary<string, object> context = new Dictionary<string, object>();
		context["timeRemaining"] = remainingTime;
		Dictionary<string, int> amounts = upgrade.UpgradeRequirements.GetConsumeAmounts("Rush", context);
		return amounts.GetOrDefault(Player.RESOURCE_PREMIUM, 0);
	}
}
