/*
 * Builds the cauldron's recipe list: for each template id in cauldron.Shop whose ShopComponent
 * passes its Visible check, it creates and initialises a CauldronItemEntry under the grid, then
 * lays out the grid and reports the popup ready.
 */
using UnityEngine;

public class CauldronPopup : PopupBehavior
{
  public UIGrid ScrollPanel;

  public void Setup(CauldronComponent cauldron, InteractionController owner)
	{
    // Turns off the standard popup animations for this popup.
    UseStandardAnimations = false;
    foreach(string templateId in cauldron.Shop)
    {
      GameObject etGO = ServiceLocator.EntityTemplates.getEntityTemplateByName(templateId);
      // Templates without a ShopComponent, or that fail Visible, get no row.
      if (etGO != null && etGO.HasComponent<ShopComponent>()) {
        ShopComponent shopComp = etGO.GetComponent<ShopComponent>();
        if(shopComp.ShopRequirements.Check("Visible").Success)
        {
          
          GameObject itemPrefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("CauldronItem");
          itemPrefab.GetComponent<CauldronItemEntry>().Init(templateId, owner, this);
          
          itemPrefab.name = "Cauldron_" + templateId;
          ScrollPanel.gameObject.AddChild(itemPrefab);
          itemPrefab.transform.localScale = Vector3.one;
        }
      }
      
    }

    // Repositioned once after all rows are added, so the layout includes each of them.
    ScrollPanel.Reposition();
		ServiceLocator.UIManager.OnPopupReady(this);
  }
}
