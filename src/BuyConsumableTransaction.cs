/// <summary>
/// Buys a quantity of a consumable template from the shop and flushes immediately, with no local
/// handling on success.
/// </summary>
public class BuyConsumableTransaction : BaseTransaction
{
    public BuyConsumableTransaction(string consumableEntityTemplateId, int quantityPurchased)
        : base()
    {
        this.Service = "ShopService";
        this.Method = "buyConsumable";
        this.Args["consumableEntityTemplateId"] = consumableEntityTemplateId;
        this.Args["quantityPurchased"] = quantityPurchased;
        FlushImmediately = true;
    }
}
