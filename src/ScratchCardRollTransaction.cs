/*
 * Rolls the reward behind one scratch index and stores the result. The template id is kept only to
 * build PurchaseResults from the reply. The rolledRewards list then replaces the card's whole
 * RolledRewards array.
 */
using System.Collections.Generic;

public class ScratchCardRollTransaction : BaseTransaction
{
    protected string EntityTemplateId;
    public ShopPurchaseResults PurchaseResults;

    public ScratchCardRollTransaction(string entityTemplateId, int scratchIndex) : base()
    {
		EntityTemplateId = entityTemplateId;
        Service = "ScratchCardService";
        Method = "RollReward";
        Args.Add("scratchIndex", scratchIndex);
    }

    public override void onComplete()
	{
		PurchaseResults = ServiceLocator.ShopManager.GeneratePurchaseResults(EntityTemplateId, ResultsRaw);

        List<object> loRolls = ResultsRaw["rolledRewards"] as List<object>;
        // The array takes the length of the reply's list, and null entries stay null so each
        // reward keeps its index.
        GameState.Player.ScratchCard.RolledRewards = new InboxItem[loRolls.Count];
        for (int i=0; i < loRolls.Count; i++) {
            if (loRolls[i] == null) {
                GameState.Player.ScratchCard.RolledRewards[i] = null;
            } else {
                GameState.Player.ScratchCard.RolledRewards[i] =
                    InboxItem.LoadFromServerData(loRolls[i] as System.Collections.Generic.Dictionary<string, object>);
            }
        }

        base.onComplete();
    }
}
