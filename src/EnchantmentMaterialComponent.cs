/// <summary>
/// Marks a resource that is used as enchantment material (ItemComponent names how much of it an
/// item needs).
/// </summary>
public class EnchantmentMaterialComponent : BaseComponent
{
}
