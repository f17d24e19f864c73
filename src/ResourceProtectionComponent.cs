/// <summary>
/// The share (0 to 1) of coin and of upgrade materials a building keeps safe from raids.
/// </summary>
public class ResourceProtectionComponent : BaseComponent
{
	public double CoinProtected;
	public double MaterialsProtected;
}
