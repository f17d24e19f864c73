/// <summary>
/// Wraps two tk2d tile maps: Init optimizes and builds the first layer of whichever maps are
/// assigned, then hides the guide layer, and ToggleGuideLayer shows or hides that layer by
/// activating its render data.
/// </summary>
public class TerrainLayer : UnityEngine.MonoBehaviour
{
	public tk2dTileMap GuideLayerTileMap;

	public tk2dTileMap DecoLayerTileMap;

	public void Init()
	{
		if (this.GuideLayerTileMap != null)
		{
			this.GuideLayerTileMap.Layers[0].OptimizeIncremental();
			this.GuideLayerTileMap.Build();
		}
		if (this.DecoLayerTileMap != null)
		{
			this.DecoLayerTileMap.Layers[0].OptimizeIncremental();
			this.DecoLayerTileMap.Build();
		}
		this.ToggleGuideLayer(false);
	}

	public void ToggleGuideLayer(bool on)
	{
		this.GuideLayerTileMap.renderData.SetActive(on);
	}
}
