// Stand-in for the 2D Toolkit plug-in: tk2dTileMap (a grid of tiles in layers, kept in memory: set and clear
// tiles, map world positions to tiles of a rectangular map, and build) with its tk2dTileMapData (tile size,
// origin, layers) and the layers (tk2dRuntime.TileMap.Layer). No mesh is built.
using System.Collections.Generic;
using UnityEngine;

namespace tk2dRuntime.TileMap
{
	/// <summary>One layer of a tile map: tile ids by (x, y); an empty cell is not stored.</summary>
	public class Layer
	{
		readonly Dictionary<long, int> mTiles = new Dictionary<long, int>();

		static long Key(int x, int y) { return ((long)x << 32) | (uint)y; }

		public void SetTile(int x, int y, int tile)
		{
			if (tile < 0) { ClearTile(x, y); return; }
			mTiles[Key(x, y)] = tile;
		}

		public void ClearTile(int x, int y) { mTiles.Remove(Key(x, y)); }

		/// <summary>Compacts the layer's storage after edits. Only set cells are stored (a cleared cell is removed at
		/// once), so the layer is always compact and there is nothing left to do.</summary>
		public void OptimizeIncremental() { }
	}
}

public class tk2dTileMapData : ScriptableObject
{
	public Vector3 tileSize = new Vector3(1f, 1f, 1f);
	public Vector3 tileOrigin = Vector3.zero;
	public int numLayers = 1;

	public int NumLayers { get { return Mathf.Max(1, numLayers); } }
}

public class tk2dTileMap : MonoBehaviour
{
	public tk2dTileMapData data;
	public GameObject renderData;

	[SerializeField] tk2dSpriteCollectionData spriteCollection;
	[SerializeField] tk2dRuntime.TileMap.Layer[] layers;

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
				l[i] = (layers != null && i < layers.Length && layers[i] != null) ? layers[i] : new tk2dRuntime.TileMap.Layer();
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

	/// <summary>The map's size is unbounded (the map asset that would give it is absent): any cell from (0, 0) up.</summary>
	bool InBounds(int x, int y) { return x >= 0 && y >= 0; }

	bool ValidLayer(int layer) { return layer >= 0 && layer < Layers.Length; }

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
		x = local.x / w;
		y = local.y / h;
		return InBounds(Mathf.FloorToInt(x), Mathf.FloorToInt(y));
	}

	/// <summary>Builds the map from its layers (no mesh is built: it makes sure the layers and render data exist).</summary>
	public void Build() { EnsureSetup(); }
}
