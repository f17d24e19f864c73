/// <summary>
/// Which labels a hero chiclet shows.
/// </summary>
public enum HeroLabelMode
{
	All,
	LevelAndBanner,
	LevelOnly
}
