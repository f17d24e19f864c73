/// <summary>
/// The icon asset an entity (a doober) shows by default.
/// </summary>
public class IconComponent : BaseComponent
{
	public string Default;
}
