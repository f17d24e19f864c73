// Stand-in for the Unity engine: AssetBundle. No bundle content is written here (missing art is blank): an asset
// asked of a bundle is the one the host's build put in it (EngineHost.BundleAssets), else the one the Resources
// folder holds for it under the bundle's name ("<bundle>/<name>", a prefab or a ScriptableObject asset, see
// HeldPrefab), else the prefab Resources gives for that name: held ("<name>.prefab.json") or a placeholder when
// the name names a MonoBehaviour class or a prefabs.txt entry.
// Other names are not in the bundle (null).
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		internal AssetBundle(string source)
		{
			name = source;
		}

		/// <summary>A bundle file there opens as a blank bundle; no file, no bundle.</summary>
		public static AssetBundle LoadFromFile(string path)
		{
			return File.Exists(path) ? new AssetBundle(path) : null;
		}

		/// <summary>The bundle's name: its file name up to the first dot ("Gameboard.prefab.1x.bundle": "Gameboard").</summary>
		string BundleName
		{
			get
			{
				string file = Path.GetFileName(name);
				int dot = file.IndexOf('.');
				return dot > 0 ? file.Substring(0, dot) : file;
			}
		}

		public Object mainAsset
		{
			get { return null; }
		}

		public Object LoadAsset(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			if (!assets.TryGetValue(name, out Object asset))
			{
				string held = BundleName + "/" + name;
				asset = (EngineHost.BundleAssets != null ? EngineHost.BundleAssets(BundleName, name) : null)
					?? (Object)HeldPrefab.LoadAsset(Resources.root, held) ?? HeldPrefab.Load(Resources.root, held)
					?? HeldPrefab.Load(Resources.root, name) ?? PrefabPlaceholder.BuildNamed(name);
				assets[name] = asset;
			}
			return asset;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return LoadAsset(name) as T;
		}

		/// <summary>An unloaded bundle reads as null afterwards, as in Unity.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			destroyed = true;
		}
	}
}
