/// <summary>
/// Plain inventory entry holding quantity and template id; the subclass adds enchantment fields.
/// </summary>
public class InventoryViewItem
{
    public int Quantity;
    public string EntityTemplateId;
}

public class EnchantmentInventoryViewItem : InventoryViewItem
{
    public int DustQuantity;
    public string Rarity;
    public string LocalizedText;
}
