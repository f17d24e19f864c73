/*
 * Gives a fixture a single Info context-menu button that queues a hero popup for it. Read-only
 * controllers get a preview keyed by template id; others get the details popup for this entity id
 * with a one-entry list.
 */
using System.Collections.Generic ;

#region UnityEngineImports
using UnityEngine ;
#endregion

public class RigInteraction : BaseInteraction
{
    public override List<ContextMenuButton> GetContextMenuButtons()
    {
        List<ContextMenuButton> buttons = new List<ContextMenuButton>() ;

        GameObject ConBtn = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ContextMenuButton" ) ;
        ConBtn.GetComponent<ContextMenuButton>().Init( this, "Info", JB.Loc( "context_menu_info" ), true ) ;
        GameObject icon = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ContextMenuIconInfo" ) ;
        ConBtn.AddChild( icon ) ;
        icon.transform.localPosition = new Vector3( 0, 0, 0 ) ;
        icon.transform.localScale = Vector3.one ;
        icon.GetComponent<UIWidget>().depth = 2 ;
        buttons.Add( ConBtn.GetComponent<ContextMenuButton>() ) ;

        return buttons ;
    }

    public void Info()
    {
        // Read-only controllers get the preview by template id instead of the details popup.
        if ( Controller.isReadOnly )
        {
            HeroPreviewPopup heroPopup = ServiceLocator.UIManager.QueuePopup<HeroPreviewPopup>( "HeroPreviewPopup", true, false, -1 ) ;
            heroPopup.Init( Controller.EntityTemplateId ) ;
        }
        else
        {
            HeroDetailsPopup heroPopup = ServiceLocator.UIManager.QueuePopup<HeroDetailsPopup>( "HeroDetailsPopup", true, false, -1 ) ;
            heroPopup.Init( Controller.EntityId, new List<string>() {Controller.EntityId}, true ) ;
        }
    }
}
