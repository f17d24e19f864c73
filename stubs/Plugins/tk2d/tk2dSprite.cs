// Stand-in for the 2D Toolkit plug-in: sprite collections (tk2dSpriteCollectionData, tk2dSpriteDefinition),
// sprites (tk2dBaseSprite, tk2dSprite, tk2dSpriteFromTexture), tk2dTextMesh, tk2dResource and tk2dSystem.
// No art is drawn. The collections' art is not part of the project, so a collection learns a sprite name the
// first time it is asked for it and gives it the next id; sprites keep their collection, id, colour and scale.
using System.Collections.Generic;
using UnityEngine;

public static class tk2dSystem
{
	/// <summary>The asset platform in use ("1x", "2x", ...), as the game picks it for the screen.</summary>
	public static string CurrentPlatform = "";
}

public class tk2dResource : ScriptableObject
{
}

[System.Serializable]
public class tk2dSpriteDefinition
{
	public string name = "";
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

	Dictionary<string, int> mNameLookup;
	static tk2dSpriteCollectionData sBlank;

	public bool IsValidSpriteId(int id) { return id >= 0 && id < spriteDefinitions.Length; }

	/// <summary>A shared empty collection for sprites made without one.</summary>
	public static tk2dSpriteCollectionData Blank
	{
		get
		{
			if (sBlank == null)
			{
				GameObject go = new GameObject("tk2dSpriteCollection (blank)");
				go.hideFlags = HideFlags.HideAndDontSave;
				Object.DontDestroyOnLoad(go);
				sBlank = go.AddComponent<tk2dSpriteCollectionData>();
			}
			return sBlank;
		}
	}

	void BuildLookup()
	{
		mNameLookup = new Dictionary<string, int>();
		for (int i = 0; i < spriteDefinitions.Length; i++)
		{
			tk2dSpriteDefinition d = spriteDefinitions[i];
			if (d != null && d.name != null && !mNameLookup.ContainsKey(d.name)) mNameLookup[d.name] = i;
		}
	}

	/// <summary>The id of the named sprite; a name the collection has not seen is added (its art is absent).</summary>
	public int GetSpriteIdByName(string name) { return GetSpriteIdByName(name, 0); }

	public int GetSpriteIdByName(string name, int defaultValue)
	{
		if (string.IsNullOrEmpty(name)) return defaultValue;
		if (mNameLookup == null || mNameLookup.Count != spriteDefinitions.Length) BuildLookup();
		int id;
		if (mNameLookup.TryGetValue(name, out id)) return id;
		id = spriteDefinitions.Length;
		tk2dSpriteDefinition[] defs = new tk2dSpriteDefinition[id + 1];
		System.Array.Copy(spriteDefinitions, defs, id);
		defs[id] = new tk2dSpriteDefinition { name = name };
		spriteDefinitions = defs;
		mNameLookup[name] = id;
		return id;
	}
}

[RequireComponent(typeof(MeshRenderer))]
public abstract class tk2dBaseSprite : MonoBehaviour
{
	[SerializeField] protected tk2dSpriteCollectionData collection;
	[SerializeField] protected Color _color = Color.white;
	[SerializeField] protected Vector3 _scale = Vector3.one;
	[SerializeField] protected int _spriteId;

	public tk2dSpriteCollectionData Collection
	{
		get
		{
			if (collection == null) collection = tk2dSpriteCollectionData.Blank;
			return collection;
		}
		set { collection = value; }
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; }
	}

	public int spriteId
	{
		get { return _spriteId; }
		set
		{
			_spriteId = Collection.IsValidSpriteId(value) ? value : 0;
		}
	}

	/// <summary>The definition of the sprite shown (an empty one when the collection has none).</summary>
	public tk2dSpriteDefinition CurrentSprite
	{
		get
		{
			tk2dSpriteCollectionData c = Collection;
			if (c.IsValidSpriteId(_spriteId)) return c.spriteDefinitions[_spriteId];
			return new tk2dSpriteDefinition();
		}
	}

	public int GetSpriteIdByName(string name) { return Collection.GetSpriteIdByName(name); }

	public void SetSprite(int newSpriteId) { spriteId = newSpriteId; }

	public bool SetSprite(string spriteName)
	{
		spriteId = Collection.GetSpriteIdByName(spriteName);
		return true;
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		if (newCollection != null) collection = newCollection;
		spriteId = newSpriteId;
	}

	/// <summary>Scales the sprite to draw one texel a pixel; with no art the scale is reset to one.</summary>
	public void MakePixelPerfect() { _scale = new Vector3(Mathf.Sign(_scale.x), Mathf.Sign(_scale.y), Mathf.Sign(_scale.z)); }
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSpriteFromTexture : MonoBehaviour
{
	public Texture texture;

	tk2dBaseSprite mSprite;

	public tk2dBaseSprite Sprite
	{
		get
		{
			if (mSprite == null)
			{
				mSprite = GetComponent<tk2dBaseSprite>();
				if (mSprite == null) mSprite = gameObject.AddComponent<tk2dSprite>();
			}
			return mSprite;
		}
	}

	/// <summary>Makes the sprite show the texture: a one-sprite collection named after it.</summary>
	public void ForceBuild()
	{
		tk2dSpriteCollectionData data = GetComponent<tk2dSpriteCollectionData>();
		if (data == null) data = gameObject.AddComponent<tk2dSpriteCollectionData>();
		string name = texture != null ? texture.name : "texture";
		data.spriteDefinitions = new tk2dSpriteDefinition[] { new tk2dSpriteDefinition { name = name } };
		Sprite.SetSprite(data, 0);
	}
}

public class tk2dTextMesh : MonoBehaviour
{
	[SerializeField] string _text = "";

	public string text
	{
		get { return _text; }
		set { _text = value ?? ""; }
	}

	// Nothing is drawn, so committing has no mesh to rebuild.
	public void Commit() { }
}
