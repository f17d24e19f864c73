/// <summary>
/// What the hero select list shows on each hero: the attribute icon or the status labels.
/// </summary>
public enum HeroSelectIconType
{
	Attribute,
	Labels
}
