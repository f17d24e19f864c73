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

	// The unit template ids and their tiles, as parallel lists (a prefab keeps lists, not dictionaries).
	[SerializeField]
	protected List<string> positionIds = new List<string>();
	[SerializeField]
	protected List<Vector2> positionTiles = new List<Vector2>();

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		positionIds = new List<string>();
		positionTiles = new List<Vector2>();
		Dictionary<string, object> data = componentData.GetSubtree("Positions");
		if (data != null)
		{
			foreach (KeyValuePair<string, object> pair in data)
			{
				List<object> xy = pair.Value as List<object>;
				positionIds.Add(pair.Key);
				positionTiles.Add(new Vector2(Convert.ToSingle(xy[0]), Convert.ToSingle(xy[1])));
			}
		}
	}

	/// <summary>
	/// The world position of the spot for a unit of this template.
	/// </summary>
	public Vector3 GetUnitPosition(string entityTemplateId)
	{
		Vector2 tile = Vector2.zero;
		int index = positionIds.IndexOf(entityTemplateId);
		if (index >= 0)
		{
			tile = positionTiles[index];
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
