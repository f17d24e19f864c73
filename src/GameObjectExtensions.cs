using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// GameObject helpers: building and clearing UI hierarchies, and reading an entity's identity and
/// state from the JuiceboxGameObjectComponent every entity (template or instance) carries.
/// </summary>
public static class GameObjectExtensions
{
	private const string CLONE_SUFFIX = "(Clone)";

	#region Hierarchy

	/// <summary>
	/// Puts child under parent. The caller places it (localPosition, localScale) afterwards.
	/// </summary>
	public static void AddChild(this GameObject parent, GameObject child)
	{
		child.transform.parent = parent.transform;
	}

	/// <summary>
	/// Destroys every child at the end of the frame; until then they are still in the hierarchy.
	/// </summary>
	public static void DestroyAllChildren(this GameObject parent)
	{
		foreach (Transform child in GetChildren(parent.transform))
		{
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Destroys every child at once, so a grid repositioned right after sees only what is added
	/// next.
	/// </summary>
	public static void DestroyAllChildrenRIGHTNOW(this GameObject parent)
	{
		foreach (Transform child in GetChildren(parent.transform))
		{
			UnityEngine.Object.DestroyImmediate(child.gameObject);
		}
	}

	/// <summary>
	/// Every object below go, depth first (children, then their children), not go itself.
	/// </summary>
	public static List<GameObject> GetAllChildren(this GameObject go)
	{
		List<GameObject> result = new List<GameObject>();
		AddDescendants(go.transform, result);
		return result;
	}

	/// <summary>
	/// The objects at the top of the scene hierarchy (those without a parent).
	/// </summary>
	public static List<GameObject> GetRootSceneGameObjects(this GameObject go)
	{
		List<GameObject> roots = new List<GameObject>();
		foreach (UnityEngine.Object found in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
		{
			GameObject candidate = found as GameObject;
			if (candidate != null && candidate.transform.parent == null)
			{
				roots.Add(candidate);
			}
		}
		return roots;
	}

	/// <summary>
	/// Puts go and everything below it on the layer.
	/// </summary>
	public static void SetLayerRecursively(this GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in GetChildren(go.transform))
		{
			child.gameObject.SetLayerRecursively(layer);
		}
	}

	public static bool HasComponent<T>(this GameObject go)
	{
		// Compared as an engine object, so a destroyed component counts as missing.
		return (go.GetComponent<T>() as UnityEngine.Object) != null;
	}

	/// <summary>
	/// The name of the prefab go was made from: its name without the "(Clone)" instantiation adds.
	/// </summary>
	public static string PrefabName(this GameObject go)
	{
		string name = go.name;
		while (name.EndsWith(CLONE_SUFFIX))
		{
			name = name.Substring(0, name.Length - CLONE_SUFFIX.Length).TrimEnd();
		}
		return name;
	}

	/// <summary>
	/// Sets the NGUI alpha of go: its panel's when it has one, else its widget's.
	/// </summary>
	public static void SetAlpha(this GameObject go, float alpha)
	{
		UIPanel panel = go.GetComponent<UIPanel>();
		if (panel != null)
		{
			panel.alpha = alpha;
			return;
		}
		UIWidget widget = go.GetComponent<UIWidget>();
		if (widget != null)
		{
			widget.alpha = alpha;
		}
	}

	/// <summary>
	/// Gives an object checked out of a pool back to the pool it came from, to be handed out
	/// again; an object no pool knows is destroyed.
	/// </summary>
	public static void ReturnToPool(this GameObject go)
	{
		foreach (MultiObjectPool pool in ServiceLocator.MultiObjectPoolManager.MultiObjectPools.Values)
		{
			if (pool != null && pool.Checkin(go))
			{
				return;
			}
		}
		UnityEngine.Object.Destroy(go);
	}

	/// <summary>
	/// Where a sound made by go is heard from: its position in the world.
	/// </summary>
	public static Vector3 GetAudioPosition(this GameObject go)
	{
		return go.transform.position;
	}

	private static List<Transform> GetChildren(Transform parent)
	{
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++)
		{
			children.Add(parent.GetChild(i));
		}
		return children;
	}

	private static void AddDescendants(Transform parent, List<GameObject> result)
	{
		foreach (Transform child in GetChildren(parent))
		{
			result.Add(child.gameObject);
			AddDescendants(child, result);
		}
	}

	#endregion

	#region Entities

	/// <summary>
	/// The instance state of an entity; null on a template.
	/// </summary>
	public static EntityPersistentData GetData(this GameObject entity)
	{
		JuiceboxGameObjectComponent identity = entity.GetComponent<JuiceboxGameObjectComponent>();
		return identity == null ? null : identity.Data;
	}

	public static string GetEntityId(this GameObject entity)
	{
		EntityPersistentData data = entity.GetData();
		return data == null ? null : data.EntityId;
	}

	public static string GetEntityTemplateId(this GameObject entity)
	{
		JuiceboxGameObjectComponent identity = entity.GetComponent<JuiceboxGameObjectComponent>();
		return identity == null ? null : identity.EntityTemplateId;
	}

	/// <summary>
	/// The id of the template this one directly inherits from.
	/// </summary>
	public static string Inherits(this GameObject entity)
	{
		JuiceboxGameObjectComponent identity = entity.GetComponent<JuiceboxGameObjectComponent>();
		return identity == null ? null : identity.Inherits;
	}

	/// <summary>
	/// True when the entity's template is ancestorId or inherits from it, directly or further up.
	/// </summary>
	public static bool Inherits(this GameObject entity, string ancestorId)
	{
		GameObject current = entity;
		while (current != null)
		{
			JuiceboxGameObjectComponent identity = current.GetComponent<JuiceboxGameObjectComponent>();
			if (identity == null)
			{
				return false;
			}
			if (identity.EntityTemplateId == ancestorId || identity.Inherits == ancestorId)
			{
				return true;
			}
			if (string.IsNullOrEmpty(identity.Inherits))
			{
				return false;
			}
			current = ServiceLocator.EntityTemplates.getEntityTemplateByName(identity.Inherits, true);
		}
		return false;
	}

	public static StatisticsComponent GetStats(this GameObject entity)
	{
		return entity.GetComponent<StatisticsComponent>();
	}

	/// <summary>
	/// The components that make up the entity (its BaseComponents).
	/// </summary>
	public static List<Component> GameComponents(this GameObject entity)
	{
		List<Component> result = new List<Component>();
		foreach (BaseComponent component in entity.GetComponents<BaseComponent>())
		{
			result.Add(component);
		}
		return result;
	}

	/// <summary>
	/// The player-facing name of the entity's template.
	/// </summary>
	public static string GetFriendlyName(this GameObject entity)
	{
		return JB.GetEntityFriendlyName(entity.GetEntityTemplateId());
	}

	/// <summary>
	/// The template id without its level number, e.g. "e_building_coinvault" for
	/// "e_building_coinvault_3"; empty when the id has no level.
	/// </summary>
	public static string GetSeriesId(this GameObject entity)
	{
		return Series.GetSeriesId(entity.GetEntityTemplateId());
	}

	/// <summary>
	/// Every template of the entity's series (non-abstract ones), lowest level first; just the
	/// entity when it belongs to no series.
	/// </summary>
	public static List<GameObject> GetAllEntityTemplatesInSeries(this GameObject entity)
	{
		string seriesId = entity.GetSeriesId();
		if (string.IsNullOrEmpty(seriesId))
		{
			return new List<GameObject> { entity };
		}
		List<GameObject> series = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag(seriesId, false);
		series.Sort(delegate(GameObject left, GameObject right)
		{
			return GetSeriesLevel(left).CompareTo(GetSeriesLevel(right));
		});
		return series;
	}

	private static int GetSeriesLevel(GameObject template)
	{
		string id = template.GetEntityTemplateId();
		int level;
		int.TryParse(id.Substring(id.LastIndexOf('_') + 1), out level);
		return level;
	}

	#endregion

	#region Resources

	/// <summary>
	/// "1,000 Coins": the amount with thousands separators and the resource's player-facing name.
	/// </summary>
	public static string FormatResourceAmount(this string resourceName, int amount)
	{
		return amount.ToString("N0") + " " + JB.GetEntityFriendlyName(resourceName);
	}

	/// <summary>
	/// Loads the icon of a resource (its AssetComponent icon) into parent, drawn just above the
	/// parent's widget. A size above 0 makes the icon that many pixels square.
	/// </summary>
	public static void LoadResourceIcon(this GameObject parent, string resourceName, int size = 0)
	{
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(resourceName);
		AssetComponent assets = template == null ? null : template.GetComponent<AssetComponent>();
		if (assets == null || string.IsNullOrEmpty(assets.Icon))
		{
			GameLog.warn("No icon for resource " + resourceName);
			return;
		}
		ServiceLocator.ResourceCache.Create(assets.Icon, parent, delegate(GameObject icon)
		{
			if (icon == null)
			{
				return;
			}
			parent.AddChild(icon);
			icon.transform.localPosition = Vector3.zero;
			icon.transform.localScale = Vector3.one;
			UIWidget iconWidget = icon.GetComponent<UIWidget>();
			UIWidget parentWidget = parent.GetComponent<UIWidget>();
			if (iconWidget != null)
			{
				if (parentWidget != null)
				{
					iconWidget.depth = parentWidget.depth + 1;
				}
				if (size > 0)
				{
					iconWidget.width = size;
					iconWidget.height = size;
				}
			}
		});
	}

	#endregion
}
