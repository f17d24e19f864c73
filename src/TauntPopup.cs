/*
 * Taunt picker. Setup stores the selection callback and adds a leading "no taunt" item. It then
 * adds one item per taunt-tagged template whose Visible shop requirement passes, repositions the
 * grid and plays the slide-out sound. Items call OnTauntClicked, which passes the chosen id, null
 * for no taunt, to the callback. Close plays the slide-in sound, and Cleanup destroys the items.
 */
using System.Collections.Generic;
using UnityEngine;

public class TauntPopup : PopupBehavior
{
    public UILabel Title;
    public UIGrid ScrollPanel;
    protected OnTauntSelected SelectCallback;
        
    public void Setup(OnTauntSelected callback)
    {
        SelectCallback = callback;
            
        Title.text = JB.Loc("taunt_choose_message");
        // A null id makes TauntItem render the no-taunt option, and adding it first puts it at the
        // start of the list.
        AddTaunt(null);
        List<GameObject> taunts = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("taunt");
            
        foreach(GameObject taunt in taunts)
        {
            ShopComponent sc = taunt.GetComponent<ShopComponent>();
            if (sc.ShopRequirements.Check("Visible").Success)
            {
                AddTaunt(taunt.GetEntityTemplateId());
            }
        }

        ScrollPanel.Reposition();
        ServiceLocator.UIManager.OnPopupReady(this);
        ServiceLocator.SoundManager.SlideOut();
    }

    public void AddTaunt(string tauntId)
    {
        GameObject tauntItem = ServiceLocator.ResourceCache.FetchPrefabFromDisk("TauntItem");
        tauntItem.GetComponent<UIDragScrollView>().scrollView = ScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>(); // we need set its mask for horizontal sliding
        TauntItem ti = tauntItem.GetComponent<TauntItem>();
        ti.Setup(tauntId, this);
        ScrollPanel.gameObject.AddChild(tauntItem);
        tauntItem.transform.localScale = Vector3.one;
        tauntItem.transform.localPosition = Vector3.zero;
    }

    public void OnTauntClicked(string tauntId)
    {
        // Selecting a taunt does not close the popup; closing is left to the callback's owner.
        SelectCallback(tauntId);
    }

    public override void Close()
    {
        ServiceLocator.SoundManager.SlideIn();
        base.Close();
    }

    public override void Cleanup()
    {
        ScrollPanel.gameObject.DestroyAllChildren();
        base.Cleanup();
    }
}
