/// <summary>
/// The enchanting building: the highest enchantment level it allows.
/// </summary>
public class EnchantmentComponent : BaseComponent
{
	public int EnchantmentLevelCapacity;
}
