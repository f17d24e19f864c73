// The content of the game's "GameData" asset bundle, as the game's build step makes it from the entity templates
// (the step EntityTemplateManager's error names, "Generate Entities"): the game's own ContentCatalog reads
// Resources/Data/Templates and builds one template object per entity and the tag index, put to sleep for saving.
// The bundle holds each template under its entity name and the index as "EntityIndex" (what
// EntityTemplateManager.onBundleLoaded and createEntityByName ask of it). Built once, when first asked.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class GameDataBundle
{
	public const string BundleName = "GameData";

	Dictionary<string, Object> assets;

	/// <summary>For EngineHost.BundleAssets: the asset of that name in the GameData bundle; null for other bundles.</summary>
	public Object Asset(string bundle, string name)
	{
		if (bundle != BundleName)
			return null;
		if (assets == null)
			assets = Build();
		Object asset;
		return assets.TryGetValue(name, out asset) ? asset : null;
	}

	static Dictionary<string, Object> Build()
	{
		System.Type catalogType = System.Type.GetType("ContentCatalog, Assembly-CSharp");
		object catalog = catalogType.GetMethod("Load", BindingFlags.Public | BindingFlags.Static, null, System.Type.EmptyTypes, null).Invoke(null, null);
		Dictionary<string, Object> assets = new Dictionary<string, Object>();
		// Bundle assets are saved objects, not scene objects: kept inactive and out of sight.
		foreach (KeyValuePair<string, GameObject> template in (Dictionary<string, GameObject>)catalogType.GetField("EntityTemplates").GetValue(catalog))
			assets[template.Key] = Saved(template.Value, template.Key);
		Component index = (Component)catalogType.GetField("Index").GetValue(catalog);
		assets["EntityIndex"] = Saved(index.gameObject, "EntityIndex");
		return assets;
	}

	static GameObject Saved(GameObject go, string name)
	{
		go.name = name;
		go.SetActive(false);
		go.hideFlags = HideFlags.HideInHierarchy;
		// An asset outlives the scenes: a restart's scene load keeps it.
		Object.DontDestroyOnLoad(go);
		return go;
	}
}
