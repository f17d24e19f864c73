/// <summary>
/// A training building (quarters): the attribute it trains and the highest hero level it trains
/// to.
/// </summary>
public class HeroTrainComponent : BaseComponent
{
	public string PrimaryAttribute;
	public int MaxLevel;
}
