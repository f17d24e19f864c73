// Stand-in for the Unity engine: AssetBundle. No bundle content exists here: a bundle opens blank and holds no assets.
using System.IO;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		internal AssetBundle(string source)
		{
			name = source;
		}

		/// <summary>A bundle file there opens as a blank bundle; no file, no bundle.</summary>
		public static AssetBundle LoadFromFile(string path)
		{
			return File.Exists(path) ? new AssetBundle(path) : null;
		}

		public Object mainAsset
		{
			get { return null; }
		}

		public Object LoadAsset(string name)
		{
			return null;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return null;
		}

		/// <summary>An unloaded bundle reads as null afterwards, as in Unity.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			destroyed = true;
		}
	}
}
