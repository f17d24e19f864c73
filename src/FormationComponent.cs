using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where the attack units of a formation stand when they enter the battle map. "Positions" maps
/// a unit template id to its [tileX, tileY] spot; "DefaultPosition" ([tileX, tileY]) places
/// templates the map does not name.
/// </summary>
public class FormationComponent : BaseComponent
{
	public float[] DefaultPosition;

	protected Dictionary<string, Vector2> positions = new Dictionary<string, Vector2>();

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		positions = new Dictionary<string, Vector2>();
		Dictionary<string, object> data = componentData.GetSubtree("Positions");
		if (data != null)
		{
			foreach (KeyValuePair<string, object> pair in data)
			{
				List<object> xy = pair.Value as List<object>;
				positions[pair.Key] = new Vector2(Convert.ToSingle(xy[0]), Convert.ToSingle(xy[1]));
			}
		}
	}

	/// <summary>
	/// The world position of the spot for a unit of this template.
	/// </summary>
	public Vector3 GetUnitPosition(string entityTemplateId)
	{
		Vector2 tile = Vector2.zero;
		if (positions.ContainsKey(entityTemplateId))
		{
			tile = positions[entityTemplateId];
		}
		else if (DefaultPosition != null)
		{
			tile = new Vector2(DefaultPosition[0], DefaultPosition[1]);
		}
		else
		{
			GameLog.warn("FormationComponent: no position for " + entityTemplateId);
		}

		MapScene map = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
		if (map == null)
		{
			return new Vector3(tile.x, tile.y, 0f);
		}
		return map.GetTilePosition(tile.x, tile.y);
	}
}
