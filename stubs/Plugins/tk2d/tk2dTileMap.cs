// Stand-in for the 2D Toolkit plug-in: tk2dTileMap (a grid of tiles in layers, kept in memory: set, clear and read
// tiles, map world positions to tiles for rectangular or staggered isometric maps, and build) with its
// tk2dTileMapData (tile size, origin, layout) and the layers (tk2dRuntime.TileMap.Layer). No mesh is built.
using System.Collections.Generic;
using UnityEngine;

namespace tk2dRuntime.TileMap
{
	/// <summary>One layer of a tile map: tile ids by (x, y); -1 is an empty cell.</summary>
	public class Layer
	{
		public int hash;
		public GameObject gameObject;

		readonly Dictionary<long, int> mTiles = new Dictionary<long, int>();
		bool mDirty;

		public Layer(int hash) { this.hash = hash; }

		static long Key(int x, int y) { return ((long)x << 32) | (uint)y; }

		public int GetTile(int x, int y)
		{
			int tile;
			return mTiles.TryGetValue(Key(x, y), out tile) ? tile : -1;
		}

		public void SetTile(int x, int y, int tile)
		{
			if (tile < 0) { ClearTile(x, y); return; }
			mTiles[Key(x, y)] = tile;
			mDirty = true;
		}

		public void ClearTile(int x, int y)
		{
			if (mTiles.Remove(Key(x, y))) mDirty = true;
		}

		public bool IsDirty { get { return mDirty; } }

		/// <summary>Compacts the layer's storage after edits. Only set cells are stored (a cleared cell is removed at
		/// once), so the layer is always compact and there is nothing left to do.</summary>
		public void OptimizeIncremental() { }

		public void ClearDirtyFlag() { mDirty = false; }
	}
}

public class tk2dTileMapData : ScriptableObject
{
	public enum TileType { Rectangular, Isometric }
	public enum SortMethod { BottomLeft, TopLeft, BottomRight, TopRight }

	public Vector3 tileSize = new Vector3(1f, 1f, 1f);
	public Vector3 tileOrigin = Vector3.zero;
	public TileType tileType = TileType.Rectangular;
	public SortMethod sortMethod = SortMethod.TopLeft;
	public int numLayers = 1;

	public int NumLayers { get { return Mathf.Max(1, numLayers); } }
}

public class tk2dTileMap : MonoBehaviour
{
	public tk2dTileMapData data;
	public GameObject renderData;

	/// <summary>Size in tiles; 0 leaves that direction unbounded (the map asset that would give it is absent).</summary>
	public int width;
	public int height;

	[SerializeField] tk2dSpriteCollectionData spriteCollection;
	[SerializeField] tk2dRuntime.TileMap.Layer[] layers;

	int mBuildCount;

	/// <summary>How many times the map has been built.</summary>
	public int BuildCount { get { return mBuildCount; } }

	public tk2dSpriteCollectionData SpriteCollectionInst
	{
		get
		{
			if (spriteCollection == null) spriteCollection = tk2dSpriteCollectionData.Blank;
			return spriteCollection;
		}
	}

	public tk2dRuntime.TileMap.Layer[] Layers
	{
		get
		{
			EnsureSetup();
			return layers;
		}
	}

	void EnsureSetup()
	{
		if (data == null) data = ScriptableObject.CreateInstance<tk2dTileMapData>();
		int n = data.NumLayers;
		if (layers == null || layers.Length < n)
		{
			tk2dRuntime.TileMap.Layer[] l = new tk2dRuntime.TileMap.Layer[n];
			for (int i = 0; i < n; i++)
				l[i] = (layers != null && i < layers.Length && layers[i] != null) ? layers[i] : new tk2dRuntime.TileMap.Layer(i);
			layers = l;
		}
		if (renderData == null)
		{
			renderData = new GameObject(name + " Render Data");
			renderData.transform.parent = transform;
			renderData.transform.localPosition = Vector3.zero;
		}
	}

	void Awake() { EnsureSetup(); }

	bool InBounds(int x, int y)
	{
		if (x < 0 || y < 0) return false;
		if (width > 0 && x >= width) return false;
		if (height > 0 && y >= height) return false;
		return true;
	}

	bool ValidLayer(int layer) { return layer >= 0 && layer < Layers.Length; }

	public int GetTile(int x, int y, int layer)
	{
		if (!ValidLayer(layer) || !InBounds(x, y)) return -1;
		return layers[layer].GetTile(x, y);
	}

	public void SetTile(int x, int y, int layer, int tile)
	{
		if (!ValidLayer(layer) || !InBounds(x, y)) return;
		layers[layer].SetTile(x, y, tile);
	}

	public void ClearTile(int x, int y, int layer)
	{
		if (!ValidLayer(layer) || !InBounds(x, y)) return;
		layers[layer].ClearTile(x, y);
	}

	/// <summary>The fractional tile coordinates of a world position (the integer part is the tile); false when outside the map.</summary>
	public bool GetTileFracAtPosition(Vector3 position, out float x, out float y)
	{
		EnsureSetup();
		Vector3 local = transform.InverseTransformPoint(position) - data.tileOrigin;
		float w = data.tileSize.x != 0f ? data.tileSize.x : 1f;
		float h = data.tileSize.y != 0f ? data.tileSize.y : 1f;
		if (data.tileType == tk2dTileMapData.TileType.Isometric)
		{
			// Staggered rows half a tile high, odd rows shifted half a tile right. In the axes a = x/w + y/h and
			// b = x/w - y/h every diamond is a unit square centred on whole numbers, with row = a - b - 1.
			float a = local.x / w + local.y / h;
			float b = local.x / w - local.y / h;
			int ai = Mathf.FloorToInt(a + 0.5f);
			int bi = Mathf.FloorToInt(b + 0.5f);
			int row = ai - bi - 1;
			int col = (ai + bi - 1 - (row & 1)) / 2;
			float da = a - ai + 0.5f;
			float db = b - bi + 0.5f;
			x = col + (da + db) * 0.5f;
			y = row + (da - db + 1f) * 0.5f;
		}
		else
		{
			x = local.x / w;
			y = local.y / h;
		}
		return InBounds(Mathf.FloorToInt(x), Mathf.FloorToInt(y));
	}

	/// <summary>Builds the map from its layers: the layers' changes are taken in.</summary>
	public void Build()
	{
		EnsureSetup();
		foreach (tk2dRuntime.TileMap.Layer l in layers) l.ClearDirtyFlag();
		mBuildCount++;
	}
}
