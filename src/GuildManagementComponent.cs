/// <summary>
/// The guild building (embassy): how many rental hero slots it gives.
/// </summary>
public class GuildManagementComponent : BaseComponent
{
	public int HeroRentalSlots;
}
