/*
 * Shows one recipe row in the cauldron popup and starts its production. Init loads the title and
 * description by template id and, if the template has a ShopComponent, loads the icon, records the
 * Locked requirement and shows the first purchase cost and the process time. OnClick looks the
 * template up again. If the row is unlocked and affordable, it pays, writes the start time and
 * product into the owner's map fixture, queues a start transaction, reschedules notifications and
 * closes the popup; otherwise it opens the out-of-resource flow.
 */
using System.Collections.Generic;
using UnityEngine;

public class CauldronItemEntry : MonoBehaviour
{
	public GameObject IconContainer;
	public UILabel ItemName;
	public UILabel ItemDescription;
	
	public GameObject LineItem1IconContainer;
	public UILabel LineItem1Text;
	public GameObject LineItem2IconContainer;
	public UILabel LineItem2Text;
  
  protected string entityTemplateId;
  protected CauldronPopup cauldron;
  protected string entityId;
  protected InteractionController owner;
	/// <summary>
	/// Set in Init when the Locked check fails; clicks on a locked entry do nothing.
	/// </summary>
	protected bool isLocked = false;
  
	public void Init(string entityTemplateId, InteractionController owner, CauldronPopup caller)
	{
		this.entityTemplateId = entityTemplateId;
		this.cauldron = caller;
    this.owner = owner;
		
		// The text keys are built by suffix, so id "x" reads "x_title" and "x_desc".
		ItemName.text = JB.Loc(entityTemplateId+"_title");
		ItemDescription.text = JB.Loc(entityTemplateId+"_desc");
    
		GameObject etGO = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
    if (etGO != null && etGO.HasComponent<ShopComponent>()) {
			ShopComponent shopComp = etGO.GetComponent<ShopComponent>();
			AssetComponent assetComp = etGO.GetComponent<AssetComponent>();

			if (assetComp != null) {
				ServiceLocator.ResourceCache.Create(assetComp.Icon, IconContainer, (go) =>
				{
					IconContainer.AddChild(go);
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;
					// Icons take the depth of LineItem1Text, so they share its draw layer.
					go.GetComponent<UIWidget>().depth = LineItem1Text.depth;
				});
			}
			
			if(!shopComp.ShopRequirements.Check("Locked").Success)
			{
				isLocked = true;
			}
			
			var shopRequirements = shopComp.ShopRequirements.GetResourcesRequired("Purchase");
			// Only the first required resource of "Purchase" is shown, with its amount and icon.
			LineItem1Text.text = shopRequirements[0].Value.ToString("N0");
			GameObject reqEtGO = ServiceLocator.EntityTemplates.getEntityTemplateByName(shopRequirements[0].CounterName);
			if (reqEtGO != null) {
				AssetComponent reqAssetComp = reqEtGO.GetComponent<AssetComponent>();
				if (reqAssetComp != null) {
					ServiceLocator.ResourceCache.Create(reqAssetComp.Icon, LineItem1IconContainer, (go) =>
					{
						LineItem1IconContainer.AddChild(go);
						go.transform.localPosition = Vector3.zero;
						go.transform.localScale = Vector3.one;
						go.GetComponent<UIWidget>().depth = LineItem1Text.depth;
					});
				} else {
					GameLog.warn("AssetComponent not found for " + shopRequirements[0].CounterName);
				}
			} else {
				GameLog.warn("Invalid cost resource " + shopRequirements[0].CounterName);
			}
			
			// The process time is formatted without seconds.
			LineItem2Text.text = Util.FormatTime(shopComp.ProcessTime, includeSecondNums: false);
		}
	}

  
	public void OnClick()
  {
    GameObject etGO = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
    if (etGO != null && etGO.HasComponent<ShopComponent>()) {
      ShopComponent shopComp = etGO.GetComponent<ShopComponent>();
			
			if(!isLocked)
			{
				// Checked before Process, so resources are deducted only when the player has
				// enough.
				if (shopComp.ShopRequirements.Check("Purchase").Success)
				{
					shopComp.ShopRequirements.Process("Purchase");

					// The projected server time is converted to seconds, e.g. 90500 ms becomes
					// 90.5.
					GameState.Map.Fixtures[owner.EntityId].Cauldron.ProductionStart = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0;
					GameState.Map.Fixtures[owner.EntityId].Cauldron.CurrentlyProducing = this.entityTemplateId;
				
					// Local fixture state is updated first, and the transaction is then queued
					// with the same entity id and product.
					CauldronStartTransaction cauldronTransaction = new CauldronStartTransaction(owner.EntityId, GameState.Map.Fixtures[owner.EntityId].Cauldron.CurrentlyProducing);
					cauldronTransaction.queue();

          // Notifications are rescheduled after the production state has changed.
          ServiceLocator.LocalNotifManager.ScheduleAllNotifs();
					cauldron.Close();
				}
				else
				{
					// not enough resources!
					Dictionary<string,int> deltas = shopComp.ShopRequirements.GetConsumeDeltas("Purchase");
					// Passes this entry and the method name "OnClick" as the callback to the
					// out-of-resource flow.
					ServiceLocator.UIManager.ShowOutOfResource(deltas, "cauldron", entityTemplateId, this, "OnClick", null);
				}
			}
    }
    
  }
}
