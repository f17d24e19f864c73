/*
 * Shows the heroes stored in a fixture as a row of chiclets in its context menu, built from the
 * Residents list of the fixture's StorageData cached in Init. The visual state is always Default,
 * moving clears the pick, and the menu counts as empty whenever the fixture is not selected.
 * RefreshInteraction rebuilds the menu when a shown hero no longer matches the residents.
 */
using System ;
using System.Collections.Generic ;

#region UnityEngineImports
using UnityEngine ;
#endregion

public class StorageInteraction : BaseInteraction
{
    protected StorageData storageData = null ;

    public override void Init( InteractionController controller )
    {
        base.Init( controller ) ;
        storageData = GameState.Map.Fixtures[ Controller.EntityId ].Storage ;
    }

    public override void UpdateInteraction()
    {
        SetVisualState( "Default" ) ;
    }

    protected override void SetupContextMenu()
    {
        // One chiclet per resident, in list order, each looked up by id in the player's heroes.
        for ( int i = 0 ; i < storageData.Residents.Count ; ++i )
        {
            GameObject chic = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ChicGuitarPick" ) ;
            chic.GetComponent<ChicletGuitarPick>().SetHeroChiclet( GameState.Player.Heroes[ storageData.Residents[ i ] ] ) ;
            ContextMenuRoot.AddChild( chic ) ;
            chic.transform.localScale = new Vector3( 1, 1, 1 ) ;
            chic.transform.localPosition = new Vector3( 0, 45, 0 ) ;
        }

        ContextMenuRoot.GetComponent<UIGrid>().cellWidth = 60 ;
    }

    public override void UpdateMoveState()
    {
        ClearGuitarPick() ;
    }

    public override bool IsEmptyState( string state )
    {
        return !Controller.IsFixtureSelected() ;
    }

    public override void RefreshInteraction()
    {
        // Nothing refreshes while the game is restarting.
        if ( GameState.IsRestarting )
            return ;

        // this is an optimization in the rare case a hero was removed to refresh the context menu
        if ( ContextMenuRoot != null )
        {
            List<Transform> heroList = ContextMenuRoot.GetComponent<UIGrid>().GetChildList() ;
            for ( int i = 0 ; i < heroList.Count ; ++i )
            {
                string id = heroList[ i ].gameObject.GetComponent<ChicletGuitarPick>().HeroData.EntityId ;
                // A shown hero who is no longer a resident, or more chiclets than residents, makes
                // the menu be destroyed and shown again, and the base refresh is skipped.
                if ( !storageData.Residents.Contains( id ) || i >= storageData.Residents.Count )
                {
                    DestroyContextMenuRoot() ;
                    ShowContextMenu( false ) ;
                    return ;
                }
            }
        }

        base.RefreshInteraction() ;
    }
}
