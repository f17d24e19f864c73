/// <summary>
/// Marks a growth curve template; the curves themselves are read by GrowthCurveManager.
/// </summary>
public class GrowthCurveComponent : BaseComponent
{
}
