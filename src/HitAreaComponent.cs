/// <summary>
/// Marks an entity whose tap area is set by the template rather than by its art.
/// </summary>
public class HitAreaComponent : BaseComponent
{
}
