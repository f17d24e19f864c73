// Stand-in for the Unity engine: Resources, loading from the Resources folder (EngineHost.ResourcesRoot).
// A file under the path, with any extension or none, is a TextAsset; its name is the file name less a
// ".txt" or ".bytes" ending (so "Hero.json" keeps its name, as "Hero.json.txt" had in Unity).
// A prefab the folder does not hold is a blank placeholder (PrefabPlaceholder); art types come blank.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		internal static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			string key = type.FullName + "|" + path;
			if (loaded.TryGetValue(key, out Object cached) && cached != null)
				return cached;
			Object asset = Build(path, type);
			if (asset != null)
				loaded[key] = asset;
			return asset;
		}

		static Object Build(string path, Type type)
		{
			string leaf = path.Substring(path.LastIndexOf('/') + 1);
			if (type == typeof(Object) || type == typeof(TextAsset))
			{
				string file = FindFile(path);
				if (file != null)
					return ReadText(file);
				if (type == typeof(TextAsset))
					return null;
			}
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = HeldPrefab.Load(root, path) ?? PrefabPlaceholder.Build(leaf, path);
				if (type == typeof(Object) || type == typeof(GameObject))
					return prefab;
				return prefab.GetComponent(type) ?? PrefabPlaceholder.AddFilled(prefab, type);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				Object instance = ScriptableObject.CreateInstance(type);
				instance.name = leaf;
				return instance;
			}
			Object blank = PrefabPlaceholder.Blank(type);
			if (blank != null)
				blank.name = leaf;
			return blank;
		}

		static TextAsset ReadText(string file)
		{
			string name = Path.GetFileName(file);
			string ext = Path.GetExtension(name);
			if (ext == ".txt" || ext == ".bytes")
				name = Path.GetFileNameWithoutExtension(name);
			return new TextAsset(name, File.ReadAllBytes(file));
		}

		/// <summary>The file the path names: exactly, or with one extension added.</summary>
		static string FindFile(string path)
		{
			string full = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
			if (File.Exists(full))
				return full;
			string folder = Path.GetDirectoryName(full);
			if (!Directory.Exists(folder))
				return null;
			string leaf = Path.GetFileName(full);
			foreach (string file in Directory.GetFiles(folder, leaf + ".*"))
				if (Path.GetFileNameWithoutExtension(file) == leaf)
					return file;
			return null;
		}

		/// <summary>Every file in the folder and its subfolders, as TextAssets (or the one file the path names).</summary>
		public static Object[] LoadAll(string path)
		{
			string folder = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
			List<Object> found = new List<Object>();
			if (Directory.Exists(folder))
			{
				string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
					found.Add(ReadText(file));
			}
			else if (FindFile(path) != null)
				found.Add(Load(path));
			return found.ToArray();
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return new ResourceRequest(Load(path));
		}

		/// <summary>Forgets a loaded asset: the next Load of its path builds it anew.</summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> entry in new List<KeyValuePair<string, Object>>(loaded))
				if (ReferenceEquals(entry.Value, assetToUnload))
					loaded.Remove(entry.Key);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			loaded.Clear();
			return AsyncOperation.Completed();
		}

		internal static void Reset()
		{
			loaded.Clear();
			PrefabPlaceholder.Forget();
		}
	}
}
