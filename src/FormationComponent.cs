using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where the attack units of a formation stand when they enter the battle map. "Positions" maps
/// a unit template id to a list of [tileX, tileY] spots; units of the same template take the
/// spots in turn (and start over when all are taken). "DefaultPosition" ([tileX, tileY]) places
/// templates the list does not name.
/// </summary>
public class FormationComponent : BaseComponent
{
	public float[] DefaultPosition;

	protected Dictionary<string, List<Vector2>> positions = new Dictionary<string, List<Vector2>>();
	protected Dictionary<string, int> nextIndex = new Dictionary<string, int>();

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		positions = new Dictionary<string, List<Vector2>>();
		Dictionary<string, object> data = componentData.GetSubtree("Positions");
		if (data != null)
		{
			foreach (KeyValuePair<string, object> pair in data)
			{
				List<Vector2> spots = new List<Vector2>();
				List<object> list = pair.Value as List<object>;
				if (list != null)
				{
					foreach (object spot in list)
					{
						List<object> xy = spot as List<object>;
						if (xy != null && xy.Count >= 2)
						{
							spots.Add(new Vector2(Convert.ToSingle(xy[0]), Convert.ToSingle(xy[1])));
						}
					}
				}
				positions[pair.Key] = spots;
			}
		}
	}

	/// <summary>
	/// The world position of the next spot for a unit of this template.
	/// </summary>
	public Vector3 GetUnitPosition(string entityTemplateId)
	{
		Vector2 tile = Vector2.zero;
		List<Vector2> spots;
		if (positions.TryGetValue(entityTemplateId, out spots) && spots.Count > 0)
		{
			int index = nextIndex.ContainsKey(entityTemplateId) ? nextIndex[entityTemplateId] : 0;
			tile = spots[index % spots.Count];
			nextIndex[entityTemplateId] = index + 1;
		}
		else if (DefaultPosition != null && DefaultPosition.Length >= 2)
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
