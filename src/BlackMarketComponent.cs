/// <summary>
/// Marks a building that opens the black market when tapped (BlackMarketInteraction).
/// </summary>
public class BlackMarketComponent : BaseComponent
{
}
