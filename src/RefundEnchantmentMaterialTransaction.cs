/// <summary>
/// Asks for a refund of enchantment material for the given hero.
/// </summary>
public class RefundEnchantmentMaterialTransaction : BaseTransaction {
    public RefundEnchantmentMaterialTransaction(string heroID) : base() {
        Service = "EnchantmentService";
        Method = "RefundEnchantmentMaterial";
        Args.Add("heroID", heroID);
    }
}
