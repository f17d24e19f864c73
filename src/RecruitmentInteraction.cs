/*
 * Drives a recruitment fixture's map visuals and context menu from the fixture's persisted
 * RecruitmentData, which Init caches and every state check reads. UpdateInteraction picks one
 * visual state from the player's initial hero, the recruitment start time, whether a recruit
 * exists and the projected server time against the template's end time, and HandleVisualState
 * routes that state to one of the set*State methods. The menu offers a rush button while
 * recruiting or in limbo, and otherwise a recruit button that opens the recruitment popup. Rushing
 * runs PromptRush, then RushRecruit, then ShowSuccess, and a free rush needs isRecruitingRushed
 * plus a RecruitFinished count above zero and below the tuned FreeHeroRushes limit.
 */
using System ;
using System.Collections.Generic ;
using System.Linq ;

#region UnityEngineImports
using UnityEngine ;
#endregion

public class RecruitmentInteraction : BaseInteraction
{
    /// <summary>
    /// Visual state name shared by UpdateInteraction, HandleVisualState and IsEmptyState, so all
    /// three must use the same value.
    /// </summary>
    public const string FREE_HERO_COLLECT_STATE = "FreeHeroCollectState" ;

    /// <summary>
    /// Cached in Init; every recruitment check reads it, so none of them work before Init has run.
    /// </summary>
    protected RecruitmentData recruitData = null ;
    /// <summary>
    /// Container for the two hero chiclets shown while recruiting; null means not built, which
    /// showRecruitingHeroes, IsDirty and GetDescriptionPosition all rely on.
    /// </summary>
    protected GameObject heroGrid = null ;
    /// <summary>
    /// Last context-menu button built; ShowRecruitInContextMenu adds the collect icon to it.
    /// </summary>
    protected GameObject ConBtn = null ;
    /// <summary>
    /// Set only when the rush variant of the menu is built; UpdateInteraction and
    /// ShowRecruitInContextMenu skip their work while it is null.
    /// </summary>
    protected GameObject RushIcon = null ;
    /// <summary>
    /// True between OnClaimRecruitOpen and OnClaimRecruitClose; while it is set, IsEmptyState
    /// reports every state as empty.
    /// </summary>
    protected bool isPopupShowing = false ;

    /// <summary>
    /// IsFreeRush returns false unless this is true, and ShowSuccess clears it.
    /// </summary>
    public bool isRecruitingRushed = false ;

    public override void Init( InteractionController controller )
    {
        base.Init( controller ) ;
        // The fixture is looked up by this controller's entity id, and its recruitment data is
        // then prefetched for the hero reveal.
        recruitData = GameState.Map.Fixtures[ Controller.EntityId ].Recruitment ;
        Util.PrefetchHeroRevealAssets( recruitData.HeroResult ) ;
    }

    public override List<ContextMenuButton> GetContextMenuButtons()
    {
        // No menu while the building upgrades, once the recruit is ready to collect, or during a
        // free rush.
        if ( Controller.IsUpgrading() || Controller.IsFinishedRecruiting() || IsFreeRush() )
            return null ;

        List<ContextMenuButton> buttons = new List<ContextMenuButton>() ;

        ConBtn = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ContextMenuButton" ) ;
        GameObject e = ServiceLocator.EntityTemplates.getEntityTemplateByName( Controller.EntityTemplateId ) ;

        // Limbo (started, but with no recruit yet) also gets the rush button.
        if ( isRecruiting() || IsLimboState() )
        {
            ConBtn.GetComponent<ContextMenuButton>().InitRush( this, "PromptRush",  JB.Loc( "context_menu_rush" ), true ) ;
            RushIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ContextMenuIconRush" ) ;
            ConBtn.AddChild( RushIcon ) ;
            RushIcon.transform.localPosition = new Vector3( 0, 0, 0 ) ;
            RushIcon.transform.localScale = Vector3.one ;
            RushIcon.GetComponent<UIWidget>().depth = 2 ;
            RushDisplay rushDisplay = RushIcon.GetComponent<RushDisplay>() ;
            // Placeholder text until UpdateInteraction calls rushDisplay.Init once the display is
            // not running.
            rushDisplay.Text.text = "..." ;

            // When the display reports a free rush, the controller sets up the free rush icon on
            // this same RushIcon.
            rushDisplay.OnFreeCallback = delegate()
            {
                Controller.SetupFreeRushIcon( RushIcon ) ;
            };
        }
        else
        {
            // Outside recruiting and limbo, the button calls ShowPopup by name.
            ConBtn.GetComponent<ContextMenuButton>().Init( this, "ShowPopup", JB.Loc( "context_menu_recruit" ), true ) ;
            GameObject spriteRecruit = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ContextMenuIconRecruit" ) ;
            ConBtn.AddChild( spriteRecruit ) ;
            spriteRecruit.transform.localPosition = new Vector3( 0, 0, 0 ) ;
            spriteRecruit.transform.localScale = Vector3.one ;
            spriteRecruit.GetComponent<UIWidget>().depth = 2 ;
        }

        buttons.Add( ConBtn.GetComponent<ContextMenuButton>() ) ;

        return buttons ;
    }

    public override void UpdateInteraction()
    {
        // Order matters: an empty initial hero wins over everything, and limbo is tested before
        // IsFreeRush and isRecruiting, so a started recruitment without a recruit never reaches
        // the timer branch.
        if ( string.IsNullOrEmpty( GameState.Player.InitialHero ) )
        {
            SetVisualState( "FTUE" ) ;
        }
        else if ( IsLimboState() )
        {
            SetVisualState( "Active" ) ;
        }
        else if ( IsFreeRush() )
        {
            SetVisualState( FREE_HERO_COLLECT_STATE ) ;
        }
        else if ( isRecruiting() )
        {
            SetVisualState( "Active" ) ;

            // The rush display is re-initialised only once it has stopped running.
            if ( RushIcon != null && !RushIcon.GetComponent<RushDisplay>().IsRunning )
            {
                GameObject e = ServiceLocator.EntityTemplates.getEntityTemplateByName( Controller.EntityTemplateId ) ;
                RecruitmentComponent c = e.GetComponent<RecruitmentComponent>() ;

                RushDisplay rushDisplay = RushIcon.GetComponent<RushDisplay>() ;

                // Below the free rush limit the rush shows with zero time, so it is free;
                // otherwise it uses the pick's own timer. With FreeHeroRushes 3 and
                // RecruitFinished 2, Init gets 0.
                if ( GameState.Player.GetCounterValue( "RecruitFinished" ) < MasterTuningComponent.Instance.FreeHeroRushes )
                {
                    rushDisplay.Init( 0, c.RecruitRequirements, -1 ) ;
                }
                else if ( ChicGuitarPick != null )
                    rushDisplay.Init( ChicGuitarPick.GetComponent<ChicletGuitarPick>().GetTimeRemaining(), c.RecruitRequirements, -1 ) ;
            }
        }
        else if ( isFinishedRecruiting() )
        {
            SetVisualState( "Collect" ) ;
        }
        else
        {
            SetVisualState( "Default" ) ;
        }
    }

    /// <summary>
    /// Unknown state names fall through and change nothing.
    /// </summary>
    protected override void HandleVisualState( string newState )
    {
        switch ( newState )
        {
            case "Active":
                setActiveState() ;
                break ;

            case "FTUE":
                setFTUEState() ;
                break ;

            case "Collect":
                setCollectState() ;
                break ;

            case "Default":
                setDefaultState() ;
                break ;

            case FREE_HERO_COLLECT_STATE:
                setFreeRushState() ;
                break ;
        }
    }

    /// <summary>
    /// Limbo: a start time has been recorded but no recruit exists yet.
    /// </summary>
    public override bool IsLimboState()
    {
        return recruitData.RecruitmentStartTime > 0 && !recruitData.HasRecruit() ;
    }

    /// <summary>
    /// True only while a recruit exists, its start time is positive, and the server time in seconds
    /// is before the template's end time for this fixture.
    /// </summary>
    public bool isRecruiting()
    {
        if ( !recruitData.HasRecruit() )
            return false ;

        if ( recruitData.RecruitmentStartTime <= 0 )
            return false ;

        // determine length of recruitment
        GameObject e = ServiceLocator.EntityTemplates.getEntityTemplateByName( Controller.EntityTemplateId ) ;
        double endTime = e.GetComponent<RecruitmentComponent>().GetEndTime( GameState.Map.Fixtures[ Controller.EntityId ] ) ;

        // Milliseconds are divided by 1000.0 so they compare in seconds with endTime.
        return ( ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0 ) < endTime ;
    }

    /// <summary>
    /// Same preconditions as isRecruiting but with &gt;= against the end time, so the two are never
    /// both true; at exactly endTime the recruit counts as finished.
    /// </summary>
    public bool isFinishedRecruiting()
    {
        if ( !recruitData.HasRecruit() )
            return false ;

        if ( recruitData.RecruitmentStartTime <= 0 )
            return false ;

        // determine length of recruitment
        GameObject e = ServiceLocator.EntityTemplates.getEntityTemplateByName( Controller.EntityTemplateId ) ;
        double endTime = e.GetComponent<RecruitmentComponent>().GetEndTime( GameState.Map.Fixtures[ Controller.EntityId ] ) ;

        return ( ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0 ) >= endTime ;
    }

    public bool IsFreeRush()
    {
        // Needs the rushed flag, an ongoing recruitment and 0 < RecruitFinished < FreeHeroRushes;
        // with a limit of 3, counts 1 and 2 qualify, but 0 and 3 do not.
        if ( isRecruitingRushed && isRecruiting() && ( GameState.Player.GetCounterValue( "RecruitFinished" ) < MasterTuningComponent.Instance.FreeHeroRushes ) && GameState.Player.GetCounterValue( "RecruitFinished" ) > 0 )
        {
            return true ;
        }

        return false ;
    }

    protected void setActiveState()
    {
        // In limbo there is no recruit to time, so the bar starts with a duration of
        // double.MaxValue and its bar and timer text are then hidden.
        if ( IsLimboState() )
        {
            SetProgressBar( 1, double.MaxValue ) ;

            ChicGuitarPick.GetComponent<ChicletGuitarPick>().ProgressBar.gameObject.SetActive( false ) ;
            ChicGuitarPick.GetComponent<ChicletGuitarPick>().TimerText.gameObject.SetActive( false ) ;
        }
        else
        {
            GameObject e = ServiceLocator.EntityTemplates.getEntityTemplateByName( recruitData.HeroResult.EntityTemplateId ) ;
            // Bar duration is the result hero's RecruitmentTime, measured from the recruitment
            // start.
            SetProgressBar( recruitData.RecruitmentStartTime, e.GetComponent<StatisticsComponent>().RecruitmentTime ) ;

            // The OnRecruitStart trigger fires only while under the free rush limit and after the
            // named completions counter reaches 1.
            if ( GameState.Player.GetCounterValue( "RecruitFinished" ) < MasterTuningComponent.Instance.FreeHeroRushes && GameState.Player.GetCounterValue( "e_uxscript_info_02_completions" ) >= 1 )
            {
                ShowFreeRushPopup() ;
            }
        }

        // The hero grid is shown only while the fixture is selected and is torn down otherwise.
        if ( Controller.IsFixtureSelected() )
        {
            showRecruitingHeroes() ;
        }
        else
        {
            destroyHeroGrid() ;
        }
    }

    protected void setCollectState()
    {
        destroyHeroGrid() ;

        // Shows an enlarged pick with a ready effect and its icon, marking the recruit as
        // collectable.
        ChicletGuitarPick cgp = ChicGuitarPick.GetComponent<ChicletGuitarPick>() ;
        cgp.gameObject.SetActive( true ) ;
        cgp.SetAsXLargePick( "GuitarPickGreenBGStroke@sprite.png" ) ;
        ShowReadyEffect( cgp.Border, new Vector3( -2, 5, 10 ) ) ;
        cgp.EnableIcon( true ) ;
        SetActionText( "ContextMenuIconRecruit", "Collect" ) ;
    }

    protected void setFTUEState()
    {
        destroyHeroGrid() ;

        ChicletGuitarPick cgp = ChicGuitarPick.GetComponent<ChicletGuitarPick>() ;
        // The pick is hidden, but the ready effect is still placed on its border.
        cgp.gameObject.SetActive( false ) ;
        ShowReadyEffect( cgp.Border, new Vector3( -2, 5, 10 ) ) ;
    }

    protected void setDefaultState()
    {
        ChicletGuitarPick cgp = ChicGuitarPick.GetComponent<ChicletGuitarPick>() ;

        // The small pick shows only when the player can see guitar picks and this object is not
        // the spotlighted UI.
        if ( GameState.Player.CanSeeGuitarPicks && ServiceLocator.UIHookManager.SpotlightedUI != this.gameObject )
        {
            SetActionText( "ContextMenuIconRecruit", "Default" ) ;
            cgp.gameObject.SetActive( true ) ;
            cgp.SetAsSmallPick( cgp.DarkBackgroundColor ) ;
            cgp.EnableIcon( false ) ;
        }
        else
        {
            cgp.gameObject.SetActive( false ) ;
        }
    }

    protected void setFreeRushState()
    {
        // Requires the active scene to be a MapScene.
        var currentScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene ;
        currentScene.FocusOnFixture( Controller.EntityId ) ;

        // The progress bar is set only when the hero result and its template resolve.
        if ( recruitData != null && recruitData.HeroResult != null )
        {
            GameObject e = ServiceLocator.EntityTemplates.getEntityTemplateByName( recruitData.HeroResult.EntityTemplateId ) ;

            if ( e != null )
                SetProgressBar( recruitData.RecruitmentStartTime, e.GetComponent<StatisticsComponent>().RecruitmentTime ) ;
        }

        ChicletGuitarPick cgp = ChicGuitarPick.GetComponent<ChicletGuitarPick>() ;
        // The pick's timer is flagged as rushed only when the free-rush condition holds.
        cgp.IsTimerRushed = IsFreeRush() ;

        Map.DeselectActiveFixture() ;
    }

    public override bool IsDirty( string newState )
    {
        // Forces a redraw whenever there is no hero grid, the fixture is not selected, or the
        // Active state's progress bar is hidden, as limbo leaves it.
        return base.IsDirty(newState) ||
               heroGrid == null ||
               !Controller.IsFixtureSelected() ||
               ( newState == "Active" && !ChicGuitarPick.GetComponent<ChicletGuitarPick>().ProgressBar.gameObject.activeSelf ) ;
    }

    public override bool IsEmptyState( string state )
    {
        // Empty while the claim popup is open, or for any state other than Active and free collect
        // while the fixture is selected.
        return ( state != "Active" && state != FREE_HERO_COLLECT_STATE && Controller.IsFixtureSelected() ) || isPopupShowing ;
    }

    /// <summary>
    /// Both claim callbacks set the flag before refreshing, so IsEmptyState sees the new value.
    /// </summary>
    public void OnClaimRecruitOpen()
    {
        isPopupShowing = true ;
        RefreshInteraction() ;
    }

    public void OnClaimRecruitClose()
    {
        isPopupShowing = false ;
        RefreshInteraction() ;
    }


    public void OnRecruitmentPopupClose()
    {
        RefreshInteraction() ;
    }

    protected override void OnProgressBarComplete()
    {
        // Deselects first; during a free rush the claim then goes through PromptRush before the
        // base completion runs, and the menu's rush icon is swapped for the collect icon
        // afterwards.
        Map.DeselectActiveFixture() ;

        if ( IsFreeRush() )
        {
            PromptRush() ;
        }

        base.OnProgressBarComplete() ;
        ShowRecruitInContextMenu() ;
    }

    public void ShowRecruitInContextMenu()
    {
        // Only the rush variant of the menu has a RushIcon, so the recruit variant is left
        // unchanged.
        if ( RushIcon != null )
        {
            RushIcon.SetActive( false ) ;

            GameObject spriteCollectRecruit = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ContextMenuIconCollectRecruit" ) ;
            ConBtn.AddChild( spriteCollectRecruit ) ;


            spriteCollectRecruit.transform.localPosition = Vector3.zero ;
            spriteCollectRecruit.transform.localScale = Vector3.one ;
        }
    }

    protected void showRecruitingHeroes()
    {
        // Built once; later calls return early until destroyHeroGrid clears the field.
        if ( heroGrid != null )
            return ;

        heroGrid = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ContextMenuRoot" ) ;
        ChicGuitarPick.AddChild( heroGrid ) ;

        // Two chiclets, Hero0 then Hero1, each looked up by id in the player's heroes.
        for ( int i = 0 ; i < 2 ; ++i )
        {
            string heroId = ( ( i == 0 ) ? recruitData.Hero0 : recruitData.Hero1 ) ;
            GameObject chic = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "ChicGuitarPick" ) ;
            chic.GetComponent<ChicletGuitarPick>().SetHeroChiclet( GameState.Player.Heroes[ heroId ] ) ;
            heroGrid.AddChild( chic ) ;
            chic.transform.localScale = new Vector3( 1, 1, 1 ) ;
            chic.transform.localPosition = new Vector3( 0, 45, 0 ) ;
        }

        // Two 60-unit cells in one row; Reposition lays them out before the grid is raised 34
        // units.
        heroGrid.GetComponent<UIGrid>().cellWidth = 60 ;
        heroGrid.GetComponent<UIGrid>().cellHeight = 60 ;
        heroGrid.GetComponent<UIGrid>().maxPerLine = 2 ;
        heroGrid.GetComponent<UIGrid>().Reposition() ;
        heroGrid.transform.localPosition = new Vector3( 0, 34, 0 ) ;
    }

    protected void destroyHeroGrid()
    {
        // Children are destroyed first, then the grid, and the field is nulled so
        // showRecruitingHeroes will build a new one.
        if ( heroGrid != null )
        {
            heroGrid.DestroyAllChildren() ;
            UnityEngine.Object.Destroy( heroGrid ) ;
            heroGrid = null ;
        }
    }

    public void ShowFreeRushPopup()
    {
        // Logs three progress counters, then fires OnRecruitStart for this template, passing the
        // controller under the key controller.
        Debug.Log( "RecruitStarted " + GameState.Player.GetCounterValue( "RecruitStarted" ) ) ;
        Debug.Log( "RecruitFinished " + GameState.Player.GetCounterValue( "RecruitFinished" ) ) ;
        Debug.Log( "ProcessingFinished " + GameState.Player.GetCounterValue( "ProcessingFinished" ) ) ;

        Dictionary<string, object> vars = new Dictionary<string,object>() ;
        vars.Add( "controller", Controller ) ;

        ServiceLocator.TriggerManager.HandleTrigger( Controller.EntityTemplate, "OnRecruitStart", vars ) ;
    }

    public void ShowPopup()
    {
        // No popup while a recruitment is running.
        if ( isRecruiting() )
            return ;

        RecruitmentPopup p = ServiceLocator.UIManager.OpenPopupImmediate<RecruitmentPopup>( "BuildingRecruitPopup" ) ;
        // The popup gets the last hero pair and calls OnRecruitmentPopupClose when it closes,
        // which refreshes this interaction.
        p.LastHero0 = recruitData.LastHero0 ;
        p.LastHero1 = recruitData.LastHero1 ;

        p.OnClose = OnRecruitmentPopupClose ;

        p.Setup( Controller ) ;
    }

    public void ShowSuccess()
    {
        // Clears the rushed flag before claiming, so IsFreeRush turns false.
        isRecruitingRushed = false ;
        ServiceLocator.RecruitmentManager.ClaimRecruit( Controller, Controller.EntityId ) ;
    }

    public void PromptRush()
    {
        // Limbo does nothing; a finished recruit that is not a free rush is claimed directly;
        // otherwise the remaining time decides.
        if ( IsLimboState() )
            return ;

        if ( isFinishedRecruiting() && !IsFreeRush() )
        {
            ShowSuccess() ;
            return ;
        }

        GameObject g = ServiceLocator.EntityTemplates.getEntityTemplateByName( Controller.EntityTemplateId ) ;
        GameObject e = ServiceLocator.EntityTemplates.getEntityTemplateByName( recruitData.HeroResult.EntityTemplateId ) ;

        // With RecruitmentTime 600 and start 1000, endTime is 1600; at server time 1,250,000 ms,
        // timeRemaining is 350, truncated to int.
        double endTime = ( e.GetComponent<StatisticsComponent>().RecruitmentTime + recruitData.RecruitmentStartTime ) ;
        int timeRemaining = ( int )( endTime - ( ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0 ) ) ;
        // A speed rush for that time, or being under the free rush limit (including zero
        // finished), rushes at once with no popup.
        if ( g.GetComponent<RecruitmentComponent>().RecruitRequirements.IsSpeedRush( timeRemaining ) || GameState.Player.GetCounterValue( "RecruitFinished" ) < MasterTuningComponent.Instance.FreeHeroRushes )
        {
            RushRecruit() ;
            return ;
        }

        RushPopup rp = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>( "RushPopup" ) ;

        ServiceLocator.Stats.Count( "ui", "rush_prompt", "portal", Controller.EntityTemplateId ) ;

        // Confirming the popup calls RushRecruit by name.
        rp.Setup(
            JB.Loc( "rush_recruitment_title" ),
            JB.Loc( "rush_recruitment_body" ),
            "OK",
            this,
            "RushRecruit",
            timeRemaining,
            g.GetComponent<RecruitmentComponent>().RecruitRequirements ) ;
    }

    public void RushRecruit()
    {
        // On failure the Rush cost deltas for the fixture's time remaining go to the
        // out-of-resource UI, with RushRecruit named for a retry.
        if ( !ServiceLocator.RecruitmentManager.RushRecruit( Controller.EntityId ) )
        {
            ServiceLocator.Stats.Count( "ui", "rush_fail", "oathstone", Controller.EntityTemplateId ) ;

            EntityPersistentData data = GameState.Map.Fixtures[ Controller.EntityId ] ;
            GameObject g = ServiceLocator.EntityTemplates.getEntityTemplateByName( Controller.EntityTemplateId ) ;

            RecruitmentComponent recruitmentComponent = g.GetComponent<RecruitmentComponent>() ;

            Dictionary<string,object> vars = new Dictionary<string,object>() ;
            vars[ "timeRemaining" ] = recruitmentComponent.GetTimeRemaining( data ) ;

            Dictionary<string,int> deltas = recruitmentComponent.RecruitRequirements.GetConsumeDeltas( "Rush", vars ) ;

            ServiceLocator.UIManager.ShowOutOfResource( deltas, "portal", Controller.EntityTemplateId, this, "RushRecruit" ) ;
        }
        else
        {
            ServiceLocator.Stats.Count( "ui", "rush_complete", "portal", Controller.EntityTemplateId ) ;

            // For a free rush the claim is left to the free-rush path in OnProgressBarComplete.
            if ( !IsFreeRush() )
            {
                ShowSuccess() ;
                Map.DeselectActiveFixture() ;
            }
        }
    }

    public override void ClearGuitarPick()
    {
        base.ClearGuitarPick() ;
        // Also removes the hero grid, which hangs off the pick.
        destroyHeroGrid() ;
    }

    public override Vector3 GetDescriptionPosition()
    {
        Vector3 p = base.GetDescriptionPosition() ;

        if ( heroGrid != null )
        {
            // Raises the description 70 units above the base position while the hero grid exists.
            p.y += 70 ;
        }

        return p ;
    }
}
