/*
 * Drives a research building's context menu and visual states from the list of research the
 * container component reports as active for this fixture. Only the first active entry feeds the
 * rush button, the progress bar and the gear icon, while collecting completes every entry marked
 * complete. UpdateInteraction tests for finished research before running research; the Collect
 * state completes the finished entries and then calls UpdateInteraction again so the building
 * moves on to Active or Default. Rushing goes from PromptRush, which rushes at once for a speed
 * rush and otherwise opens a confirmation popup, to RushUpgrade, which checks and processes the
 * Rush requirements, records stats and completes the research.
 */
using System ;
using System.Collections.Generic ;

#region UnityEngineImports
using UnityEngine ;
#endregion

public class ResearchContainerInteraction : BaseInteraction
{
    /// <summary>
    /// Icon of the item the first research relates to; its name is set to that template id so
    /// IsDirty can detect a change of research.
    /// </summary>
    public GameObject gearIcon = null ;

    public override List<ContextMenuButton> GetContextMenuButtons()
    {
        List<ContextMenuButton> buttons = new List<ContextMenuButton>() ;

        // The rush button needs active research whose requirements define Rush; otherwise a
        // research button opens the lab popup.
        if ( isResearching() && FirstResearchInProgress.Research.Requirements.HasRequirements( "Rush" ) )
        {
            GameObject ConBtn = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ContextMenuButton" ) ;
            ConBtn.GetComponent<ContextMenuButton>().InitRush( this, "PromptRush", JB.Loc( "context_menu_rush" ), true ) ;
            GameObject rushIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ContextMenuIconRush" ) ;
            ConBtn.AddChild( rushIcon ) ;
            rushIcon.transform.localPosition = Vector3.zero ;
            rushIcon.transform.localScale = Vector3.one ;
            rushIcon.GetComponent<UIWidget>().depth = 2 ;

            RushDisplay display = rushIcon.GetComponent<RushDisplay>() ;

            display.OnFreeCallback = delegate()
            {
                Controller.SetupFreeRushIcon( rushIcon ) ;
            } ;

            // Remaining seconds are start plus duration minus server time; with start 1000,
            // duration 300 and server 1,100,000 ms, the display gets 200.
            double resTime = FirstResearchInProgress.StartedAt + FirstResearchInProgress.Research.DurationSeconds ;
            double totalResTime = resTime - ( ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0 ) ;

            display.Init(
                totalResTime,
                FirstResearchInProgress.Research.Requirements ) ;

            buttons.Add( ConBtn.GetComponent<ContextMenuButton>() ) ;
        }
        else
        {
            GameObject ConBtn = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ContextMenuButton" ) ;
            ConBtn.GetComponent<ContextMenuButton>().Init( this, "OnResearchPopClicked", "Cauldron", true ) ;
            GameObject icon = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ContextMenuIconResearch" ) ;
            ConBtn.AddChild( icon ) ;
            icon.transform.localPosition = new Vector3( 0, 0, 0 ) ;
            icon.transform.localScale = Vector3.one ;
            icon.GetComponent<UIWidget>().depth = 2 ;
            buttons.Add( ConBtn.GetComponent<ContextMenuButton>() ) ;
        }

        return buttons ;
    }

    protected void PromptRush()
    {
        // Truncated to whole seconds; IsSpeedRush uses that value to decide whether to skip the
        // popup.
        int resTime = FirstResearchInProgress.StartedAt + FirstResearchInProgress.Research.DurationSeconds ;
        int totalResTime = ( int )( resTime - ( ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0 ) ) ;

        if ( FirstResearchInProgress.Research.Requirements.IsSpeedRush( totalResTime ) )
        {
            RushUpgrade() ;
            return ;
        }

        Dictionary<string,object> vars = new Dictionary<string,object>() ;
        vars[ "timeRemaining" ] = ( int )( resTime - ( ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0 ) ) ;

        // The premium cost is read by key for the popup text, so the Rush consumption must contain
        // e_resource_premium.
        Dictionary<string,int> consumption = FirstResearchInProgress.Research.Requirements.GetConsumeAmounts( "Rush", vars ) ;
        int premium = consumption[ "e_resource_premium" ] ;

        ServiceLocator.Stats.Count( "ui", "rush_prompt", "research", FirstResearchInProgress.EntityTemplateId ) ;

        RushPopup rp = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>( "RushPopup" ) ;

        // The displayed level is one above InferLevel, and the title falls back to Research.
        int researchLevel = FirstResearchInProgress.Research.InferLevel() + 1 ;
        string researchTitle = JB.Loc( FirstResearchInProgress.Research.GetEntityTemplateId() + "_title", "Research" ) + " " + researchLevel ;

        // The N0 format adds group separators, so 1500 becomes 1,500 in an invariant-like culture.
        string bodyMessage = JB.LocWithParams(
            "rush_research_body",
            Hash.Create(
                "researchName", researchTitle,
                "amount", premium.ToString( "N0" ) ) ) ;

        rp.Setup(
            JB.Loc( "rush_research_title" ),
            bodyMessage,
            "OK",
            this,
            "RushUpgrade",
            totalResTime,
            FirstResearchInProgress.Research.Requirements ) ;
    }

    /// <summary>
    /// Time remaining is recomputed here, so the cost checked is the one at the moment of
    /// confirming.
    /// </summary>
    public void RushUpgrade()
    {
        int resTime = FirstResearchInProgress.StartedAt + FirstResearchInProgress.Research.DurationSeconds ;

        Dictionary<string,object> vars = new Dictionary<string,object>() ;
        vars[ "timeRemaining" ] = ( int )( resTime - ( ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0 ) ) ;

        // Check and Process get the same vars, and the research is completed only after the check
        // succeeds.
        RequirementCheckResult result = FirstResearchInProgress.Research.Requirements.Check( "Rush", null, vars ) ;

        if ( result.Success )
        {
            ServiceLocator.Stats.Count( "ui", "rush_complete", "research", FirstResearchInProgress.EntityTemplateId ) ;

            FirstResearchInProgress.Research.Requirements.Process( "Rush", null, vars ) ;

            EntityPersistentData data = GameState.Map.Fixtures[ Controller.EntityId ] ;

            Dictionary<string,int> consumption = FirstResearchInProgress.Research.Requirements.GetConsumeAmounts( "Rush", vars ) ;

            // Stats tag a paid premium cost as rush and a zero cost as free_rush; the purchase
            // record uses that amount and the seconds rushed.
            if ( consumption.ContainsKey( "e_resource_premium" ) )
            {
                if ( consumption[ "e_resource_premium" ] > 0 )
                {
                    ServiceLocator.Stats.Count( "building", "research_complete", Controller.EntityTemplateId, FirstResearchInProgress.EntityTemplateId, "", "rush" ) ;
                }
                else
                {
                    ServiceLocator.Stats.Count( "building", "research_complete", Controller.EntityTemplateId, FirstResearchInProgress.EntityTemplateId, "", "free_rush" ) ;
                }

                ServiceLocator.Stats.Purchase(
                    "e_resource_time_seconds",
                    "e_resource_premium",
                    consumption[ "e_resource_premium" ],
                    ( int )vars[ "timeRemaining" ],
                    "research",
                    "rush",
                    FirstResearchInProgress.Research.GetEntityTemplateId() ) ;
            }

            // Completes with true here, while setCollectState passes false for research that ran
            // out its time.
            ResearchContainer.CompleteResearch( FirstResearchInProgress, true ) ;
            ServiceLocator.UIManager.TownHUD.SyncHUD() ;
            Map.DeselectActiveFixture() ;
        }
        else
        {
            ServiceLocator.Stats.Count( "ui", "rush_fail", "research", FirstResearchInProgress.EntityTemplateId ) ;

            // On failure the missing deltas go to the out-of-resource UI, with RushUpgrade named
            // for a retry.
            Dictionary<string,int> deltas = FirstResearchInProgress.Research.Requirements.GetConsumeDeltas( "Rush", vars ) ;
            ServiceLocator.UIManager.ShowOutOfResource( deltas, "research", FirstResearchInProgress.EntityTemplateId, this, "RushUpgrade" ) ;
        }
    }

    protected ResearchContainerData ResearchData
    {
        get
        {
            // Creates and stores the research data on the fixture when it is absent, so this
            // getter never returns null.
            if ( Controller.FixtureData.Research == null )
                Controller.FixtureData.Research = new ResearchContainerData() ;

            return Controller.FixtureData.Research ;
        }
    }

    protected ResearchInProgress FirstResearchInProgress
    {
        get
        {
            List<ResearchInProgress> all = ResearchInProgress ;
            // Null when the active list is empty.
            return ( all.Count > 0 ? all[ 0 ] : null ) ;
        }
    }

    protected ResearchContainerComponent ResearchContainer
    {
        get
        {
            return Controller.EntityTemplate.GetComponent<ResearchContainerComponent>() ;
        }
    }

    protected List<ResearchInProgress> ResearchInProgress
    {
        get
        {
            // Each access asks the component for the active research of this fixture's data.
            return ResearchContainer.GetActiveResearch( ResearchData ) ;
        }
    }

    public override void UpdateInteraction()
    {
        // Done is tested first because a finished entry is still in the active list, which would
        // also make isResearching true.
        if ( isResearchDone() )
        {
            SetVisualState( "Collect" ) ;
        }
        else if ( isResearching() )
        {
            SetVisualState( "Active" ) ;
        }
        else
        {
            SetVisualState( "Default" ) ;
        }
    }

    protected override void HandleVisualState( string newState )
    {
        switch ( newState )
        {
            case "Active":
                setActiveState() ;
                break ;

            case "Collect":
                setCollectState() ;
                break ;

            case "Default":
                setDefaultState() ;
                break ;
        }
    }

    protected void setActiveState()
    {
        // Uses the first active entry; Active is set only when that list is non-empty.
        SetProgressBar( ResearchInProgress[ 0 ].StartedAt, ResearchInProgress[ 0 ].Research.DurationSeconds ) ;
        showGearIcon() ;
    }

    protected void setCollectState()
    {
        // Completes each finished entry with the time tag, then re-runs UpdateInteraction to pick
        // the next state.
        foreach ( ResearchInProgress inProgress in ResearchInProgress )
        {
            if ( inProgress.IsComplete )
            {
                ServiceLocator.Stats.Count( "building", "research_complete", Controller.EntityTemplateId, inProgress.EntityTemplateId, "", "time" ) ;
                ResearchContainer.CompleteResearch( inProgress, false ) ;
            }
        }

        UpdateInteraction() ;
    }

    protected void setDefaultState()
    {
        // The action text and small pick show only when unlocked research exists; the gear icon is
        // removed either way.
        if ( hasAvailableResearch() )
        {
            SetActionText( "ContextMenuIconWarCollege", "Default" ) ;

            ChicletGuitarPick cgp = ChicGuitarPick.GetComponent<ChicletGuitarPick>() ;
            cgp.SetAsSmallPick( cgp.DarkBackgroundColor ) ;
            cgp.EnableIcon( false ) ;
        }

        destroyGearIcon() ;
    }

    public bool hasAvailableResearch()
    {
        return ( ResearchContainer.UnlockedResearch.Count > 0 ) ;
    }

    public bool isResearching()
    {
        return ( ResearchInProgress.Count > 0 ) ;
    }

    public bool isResearchDone()
    {
        foreach ( ResearchInProgress ip in ResearchInProgress )
        {
            if ( ip.IsComplete )
                return true ;
        }

        return false ;
    }

    protected void showGearIcon()
    {
        // Removes any old icon before starting the new load.
        destroyGearIcon() ;

        string itemName = ResearchInProgress[ 0 ].Research.RelatedEntityTemplateId ;
        GameObject g = ServiceLocator.EntityTemplates.getEntityTemplateByName( itemName ) ;
        ServiceLocator.ResourceCache.Create( g.GetComponent<AssetComponent>().Icon, gameObject,
            delegate ( GameObject go )
            {
                // When the callback runs, the icon is attached only if the controller is still
                // Active; otherwise the loaded object is destroyed.
                if (Controller.VisualState == "Active")
            {
                // Clears an icon attached by an earlier load, so only one remains.
                destroyGearIcon() ;

                gearIcon = go ;
                gearIcon.name = itemName ;
                ChicGuitarPick.AddChild( gearIcon ) ;
                gearIcon.transform.localPosition = new Vector3( -57f, -32.0f, 0.0f ) ;
                gearIcon.transform.localScale = Vector3.one / 3 ;
            }
            else
            {
                UnityEngine.Object.Destroy( go ) ;
            }
        },
            false ) ;
    }

    protected void destroyGearIcon()
    {
        if ( gearIcon != null )
        {
            UnityEngine.Object.Destroy( gearIcon ) ;
            gearIcon = null ;
        }
    }

    public override void ClearGuitarPick()
    {
        base.ClearGuitarPick() ;
        destroyGearIcon() ;
    }

    public override bool IsEmptyState( string state )
    {
        // Every state but Active is empty while the fixture is selected.
        return ( state != "Active" && Controller.IsFixtureSelected() ) ;
    }

    public override bool IsDirty( string newState )
    {
        ResearchInProgress inProgress = FirstResearchInProgress ;
        // Dirty when the base says so, when there is no gear icon, or when its name no longer
        // matches the first research's related template.
        return ( base.IsDirty( newState ) || gearIcon == null || ( inProgress != null && gearIcon.name != inProgress.Research.RelatedEntityTemplateId ) ) ;
    }

    public void OnResearchPopClicked()
    {
        // Opens the lab popup only when none is registered in the static Instance, then registers
        // the new one.
        if ( PVPResearchPopup.Instance == null )
        {
            PVPResearchPopup lab = ServiceLocator.UIManager.OpenPopupImmediate<PVPResearchPopup>( "LabPopup", true, true ) ;
            PVPResearchPopup.Instance = lab ;
            lab.Setup( Controller ) ;
        }
    }
}
