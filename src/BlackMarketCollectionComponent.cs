/// <summary>
/// Marks the entity template that holds a black market's offer collection; the offers
/// themselves come from the server (GetBlackMarketOffersTransaction).
/// </summary>
public class BlackMarketCollectionComponent : BaseComponent
{
}
