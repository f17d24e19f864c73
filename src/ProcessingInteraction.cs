/*
 * Drives a processing building that holds one resident hero. The hero's recruitment ends at a
 * start time plus the hero template's OathTime, in seconds, and every check compares that with
 * server time in milliseconds divided by 1000. Init caches the fixture's processing data, then
 * UpdateInteraction picks a visual state, which HandleVisualState turns into guitar-pick and
 * progress-bar changes. While processing, the context menu offers recruit and rush buttons. A rush
 * goes through OnRush, which either runs the confirm callback at once or opens a rush popup;
 * RushProcessingConfirmed then charges resources, queues the rush transaction and claims the hero.
 * The rush-mode flag lives in the recruitment manager rather than in this instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProcessingInteraction : BaseInteraction
{
	/// <summary>
	/// The getter and setter go straight to RecruitmentManager.IsProcessingRushMode, so this
	/// property holds no state of its own.
	/// </summary>
	public bool isProcessingRushed { 
		get {
			return ServiceLocator.RecruitmentManager.IsProcessingRushMode;
		} 
		set {
			ServiceLocator.RecruitmentManager.IsProcessingRushMode = value;
		} 
	}
	
	/// <summary>
	/// UpdateInteraction sets this state name, HandleVisualState handles it, and IsEmptyState
	/// excludes it.
	/// </summary>
	public const string FREE_HERO_COLLECT_STATE = "FreeHeroCollectState";
	/// <summary>
	/// Holds the last button built by GetContextMenuButtons, which is the rush button;
	/// ShowRecruitInContextMenu adds the collect icon to it.
	/// </summary>
	public GameObject ConBtn;
	/// <summary>
	/// Stays null until a context menu is built while processing; ShowRecruitInContextMenu does
	/// nothing until then.
	/// </summary>
	public GameObject RushIcon;
    /// <summary>
    /// Set and cleared by OnClaimRecruitOpen and OnClaimRecruitClose; while true, IsEmptyState
    /// returns true for every state.
    /// </summary>
    protected bool isPopupShowing;
	protected ProcessingData processingData;
	
	public ProcessingInteraction()
	{
	}

	public override void Init(InteractionController controller)
	{
		base.Init(controller);
		// Looked up once by entity id; every later check reads this cached object.
		processingData = GameState.Map.Fixtures[Controller.EntityId].Processing;

		if (processingData.Residents.Count > 0)
		{
			// Only the first resident is read anywhere in this class, so only its reveal assets
			// are prefetched.
			Util.PrefetchHeroRevealAssets(processingData.Residents[0]);
		}

		// Runs after processingData is set, because every state check reads it.
		UpdateInteraction();
	}

	public override List<ContextMenuButton> GetContextMenuButtons()
	{
		List<ContextMenuButton> buttons = new List<ContextMenuButton>();
		GameObject building = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
		
	    // Buttons appear only while the oath timer is running, so a finished or empty building
	    // gets an empty list.
	    if (isProcessing())
	    {
                EntityPersistentData entityPersistentData = processingData.Residents[0];
                GameObject heroTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId);
                StatisticsComponent heroStats = heroTemplate.GetComponent<StatisticsComponent>();

                // The recruit button needs a hero that CanSell accepts and remaining time outside
                // the free zone, so it is hidden during counted free rushes.
                if(heroStats.CanSell(entityPersistentData) && !isInFreeZone()) { 
                    ConBtn = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton") as GameObject;
                    ConBtn.GetComponent<ContextMenuButton>().Init(this, "ShowPopup", JB.Loc("context_menu_recruit"), true);

                    // Create the icon to display on this menu
                    GameObject icon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconRecruit") as GameObject;
                    ConBtn.AddChild(icon);
                    icon.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                    icon.transform.localScale = Vector3.one;
                    icon.GetComponent<UIWidget>().depth = 2;
                    buttons.Add(ConBtn.GetComponent<ContextMenuButton>());
                }

                // ConBtn is overwritten here, so after this method it refers to the rush button.
                ConBtn = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuButton") as GameObject;
	            ConBtn.GetComponent<ContextMenuButton>().InitRush(this, "ClaimHero", JB.Loc("context_menu_rush"), true);
	            
	            // Create the icon to display on this menu
	            RushIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconRush") as GameObject;
	            ConBtn.AddChild(RushIcon);
	            RushIcon.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
	            RushIcon.transform.localScale = Vector3.one;

                RushIcon.GetComponent<UIWidget>().depth = 2;

                RushDisplay display = RushIcon.GetComponent<RushDisplay>();

                // When the display fires its free callback, the rush icon is swapped for the
                // collect icon.
                display.OnFreeCallback = ShowRecruitInContextMenu;

                // During the counted free rushes the icon shows the controller's free-rush timer
                // in place of a cost.
                if (IsFirstFreeRush())
                {
                    // show global timer for Free Hero Rush
                    Controller.SetupFreeRushIcon(RushIcon);
                }
                else
                {
                    // show as oathstone rush
                    GameObject heroTemplateRush = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityPersistentData.EntityTemplateId);
                    StatisticsComponent heroStatsRush = heroTemplateRush.GetComponent<StatisticsComponent>();

                    // This holds the absolute completion time; the next line subtracts now.
                    // Example: start 1000, OathTime 600 and server time 1,450,000 ms give 1600 -
                    // 1450 = 150 seconds left.
                    double timeRemainingRush = heroStatsRush.OathTime + processingData.ProcessingStartTime[0];
                    double timeRemainingSeconds = timeRemainingRush - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;

                    display.Init(timeRemainingSeconds, building.GetComponent<ProcessingComponent>().ProcessingRequirements, -1);
                }

                buttons.Add(ConBtn.GetComponent<ContextMenuButton>());
	    }
		
		return buttons;
	}

	public void ShowRecruitInContextMenu()
	{
		// Each call hides the rush icon and adds another collect icon as a child of ConBtn.
		if(RushIcon != null)
		{
			RushIcon.SetActive(false);
			GameObject CollectIcon = ServiceLocator.ResourceCache.FetchPrefabFromDisk("ContextMenuIconCollectRecruit") as GameObject;
			ConBtn.AddChild(CollectIcon);
			CollectIcon.transform.localPosition = Vector3.zero;
			CollectIcon.transform.localScale = Vector3.one;
		}
	}
	
	public void ShowPopup()
	{
		RecruitSuccessPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<RecruitSuccessPopup>("ProcessingPopup", true, true);
        // The interaction refreshes when the recruit popup closes, so the visual state follows any
        // data the popup changed.
        popup.OnClose = RefreshInteraction;
		popup.Setup(Controller, Controller.EntityId);
	}
	
	public void ClaimHero()
	{
	    // Routing through OnRush lets free rushes skip the prompt while paid rushes ask first.
	    OnRush(this, "OnRushProcessingConfirmed");
	}

    public void OnClaimRecruitOpen()
	{
        isPopupShowing = true;
		RefreshInteraction();
	}

    public void OnClaimRecruitClose()
	{
        isPopupShowing = false;
		RefreshInteraction();
	}

	public override void UpdateInteraction ()
	{
		// The free-rush check must come first: IsFirstFreeRush also requires isProcessing, so
		// testing isProcessing first would always choose Active.
		if (IsFirstFreeRush())
        {
            SetVisualState(FREE_HERO_COLLECT_STATE);
		} 
        else if (isProcessing())
		{
			SetVisualState("Active");
		}
		else if (isFinishedProcessing())
		{
			SetVisualState ("Collect");
		}
		else
		{
			SetVisualState ("Default");
		}
	}
	
	
	protected override void HandleVisualState(string newState)
	{
		// Any state name not listed is ignored.
		switch(newState)
		{
			case "Default":
				setDefaultState();
				break;
			case "Active":
				setActiveState();
				break;
			case "Collect":
				setCollectState();
				break;
	        case FREE_HERO_COLLECT_STATE:
	            setFreeRushState();
	            break;
		}
	}
	
	protected void setDefaultState()
	{
		ChicletGuitarPick pick = ChicGuitarPick.GetComponent<ChicletGuitarPick>();
		pick.SetDefault();
		pick.HeroChiclet.gameObject.SetActive(false);
	}
	
	protected void setActiveState()
	{
		// In process, show hero on guitar pick
		ChicletGuitarPick pick = ChicGuitarPick.GetComponent<ChicletGuitarPick>();
		
		// No count check is needed here, because the Active state is only chosen when isProcessing
		// has confirmed a resident.
		EntityPersistentData residentHero = processingData.Residents[0];
		GameObject heroTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(residentHero.EntityTemplateId);

        pick.ShowSmallHeroChiclet(residentHero);

        // The bar runs from the resident's start time for the hero template's OathTime.
        SetProgressBar(processingData.ProcessingStartTime[0], heroTemplate.GetComponent<StatisticsComponent>().OathTime, false);
	}
	
	protected void setCollectState()
	{
		// Fetch hero in processing, but complete, display on guitar pick
		ChicletGuitarPick pick = ChicGuitarPick.GetComponent<ChicletGuitarPick>();
		EntityPersistentData residentHero = processingData.Residents[0];
	    pick.SetHeroChiclet(residentHero, true);

		pick.SetCollectState();
        pick.SetButtonCallback(this, "OnGuitarPickClick");
	}

	protected void setFreeRushState()
	{
		// Nothing changes unless rush mode is set. When it is, the controller shows the Active
		// visual with the progress bar and the pick timer is marked as rushed.
		if (isProcessingRushed) 
		{
			Controller.SetVisualState("Active", true);
			
			GameObject heroTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(processingData.Residents[0].EntityTemplateId);
			SetProgressBar(processingData.ProcessingStartTime[0], heroTemplate.GetComponent<StatisticsComponent>().OathTime, false);

			var pick = ChicGuitarPick.GetComponent<ChicletGuitarPick>();
			pick.IsTimerRushed = IsFirstFreeRush();
		}
	}

	public bool isProcessing()
	{
		// All three guards must pass before indexing. A start time of zero or less counts as not
		// started.
		if(processingData.Residents.Count > 0 && processingData.Residents[0] != null && processingData.ProcessingStartTime.Count > 0)
		{
		    if (processingData.ProcessingStartTime[0] <= 0) return false;

			EntityPersistentData residentHero = processingData.Residents[0];
			GameObject heroTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(residentHero.EntityTemplateId);

			double completionTime = heroTemplate.GetComponent<StatisticsComponent>().OathTime + processingData.ProcessingStartTime[0];
            // Example: start 1000 and OathTime 600 complete at 1600. At 1,599,999 ms (1599.999 s)
            // this is true; from 1,600,000 ms on, isFinishedProcessing is true instead.
            return ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d < completionTime;
		}
		return false;
	}

	/// <summary>
	/// Reads Residents[0] and ProcessingStartTime[0] without checking counts, so it must only run
	/// while isProcessing is true, as GetContextMenuButtons does.
	/// </summary>
	public bool isInFreeZone()
	{
		GameObject building = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
		GameObject heroTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(processingData.Residents[0].EntityTemplateId);
		double completionTime = heroTemplate.GetComponent<StatisticsComponent>().OathTime + processingData.ProcessingStartTime[0];

	    // Remaining seconds are truncated to an int and go negative once the timer has passed.
	    int timeRemaining = (int)(completionTime - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);
	    bool freeRush = building.GetComponent<ProcessingComponent>().ProcessingRequirements.IsFreeRush(timeRemaining);
        // Returns true whenever the requirements call the remaining time a free rush, and during
        // any counted free rush whatever the time.
        if (freeRush || IsFirstFreeRush())
        {
            return true;
        }

        return false;
    }
	
	public bool isFinishedProcessing()
	{
	    if (processingData.Residents.Count > 0 && processingData.ProcessingStartTime.Count > 0)
	    {
	        if (processingData.ProcessingStartTime[0] <= 0) return false;

	        EntityPersistentData residentHero = processingData.Residents[0];
	        GameObject heroTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(residentHero.EntityTemplateId);

	        double completionTime = heroTemplate.GetComponent<StatisticsComponent>().OathTime + processingData.ProcessingStartTime[0];
	        // Uses >= where isProcessing uses <, so when the guards pass and the time is the same,
	        // exactly one of the two is true.
	        return ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d >= completionTime;
	    }
	    return false;
	}

    public bool IsFirstFreeRush()
    {
        // Requires processing and a RecruitFinished count minus one strictly between 0 and
        // FreeHeroRushes. With FreeHeroRushes 3: counts 2 and 3 give 1 and 2, which is true; count
        // 1 gives 0 and count 4 gives 3, both false.
        if (isProcessing() && GameState.Player.GetCounterValue("RecruitFinished") - 1 < MasterTuningComponent.Instance.FreeHeroRushes
            && GameState.Player.GetCounterValue("RecruitFinished") - 1 > 0)
        {
            return true;
        }
        return false;
    }

    protected override void OnProgressBarComplete()
    {
        // The shared rush-mode flag is cleared before the rush goes through OnRush with the
        // confirm callback.
        if(IsFirstFreeRush() && isProcessingRushed)
        {
            isProcessingRushed = false;
            OnRush(this, "OnRushProcessingConfirmed");
        }
        base.OnProgressBarComplete();
        // After the base handling, the rush icon is replaced by the collect icon.
        ShowRecruitInContextMenu();
    }

	public override bool IsEmptyState(string state)
	{
		// A showing popup makes every state empty. Otherwise the state is empty only when the
		// fixture is selected and the state is neither Active nor the free-hero state.
		return ((state != "Active") && (state != FREE_HERO_COLLECT_STATE) && Controller.IsFixtureSelected()) || isPopupShowing;
	}
	
	public void OnRush(UnityEngine.MonoBehaviour target, string callback)
	{
		// The current interaction is cancelled before either branch runs.
		Controller.CancelInteraction();

		// Grab these two things so we can build our rushrequirements dictionary
		GameObject building = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
		GameObject heroTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(processingData.Residents[0].EntityTemplateId);
		double completionTime = heroTemplate.GetComponent<StatisticsComponent>().OathTime + processingData.ProcessingStartTime[0];
	    int timeRemaining = (int) (completionTime - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d);

        // Uses IsSpeedRush on the truncated remaining seconds. When that or a counted free rush
        // holds, the callback is invoked by name on the target at once, with no prompt.
        bool freeRush = building.GetComponent<ProcessingComponent>().ProcessingRequirements.IsSpeedRush(timeRemaining);
        if (freeRush || IsFirstFreeRush())
		{
		    if (target != null)
		    {
		        EventDelegate eventDelegate = new EventDelegate();
		        eventDelegate.target = target;
		        eventDelegate.methodName = callback;
		        eventDelegate.Execute();
		    }
		}
		else
		{
			// Otherwise the prompt is counted and a RushPopup gets the target, callback, remaining
			// seconds and requirements, so the callback runs only when the player confirms.
			ServiceLocator.Stats.Count("ui", "rush_prompt", "oathstone", Controller.EntityTemplateId);
			RushPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<RushPopup>("RushPopup", true, false);
			string rushText = string.Format("Finish processing now?");
			popup.Setup(
				"Rush Processing?",
				rushText,
				"OK",
				target,
				callback,
				timeRemaining,
				building.GetComponent<ProcessingComponent>().ProcessingRequirements,
			    -1);
		}

		
	}
	
	public void OnRushProcessingConfirmed()
	{
		// The null target makes RushProcessingConfirmed claim the hero and deselect, rather than
		// invoke a callback.
		RushProcessingConfirmed(null, null);
	}
	
	public void RushProcessingConfirmed(MonoBehaviour target, string callback)
	{
		GameObject building = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId);
		
		// With no resident nothing is rushed, but a given target callback still runs below.
		if (processingData != null && processingData.Residents.Count > 0)
		{
           var residentHero  = processingData.Residents[0];
            GameObject heroTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(residentHero.EntityTemplateId);
		    double completionTime = heroTemplate.GetComponent<StatisticsComponent>().OathTime + processingData.ProcessingStartTime[0];

		    // The single timeRemaining entry, in truncated seconds, is what Check,
		    // GetConsumeAmounts, Process and the stats call all read.
		    var map = new Dictionary<string, object>()
		    {
		        {"timeRemaining", (int) (completionTime - ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d)}
		    };

		    // A counted free rush skips the requirement check entirely.
		    if (IsFirstFreeRush() || building.GetComponent<ProcessingComponent>().ProcessingRequirements.Check("Rush", null, map).Success)
		    {
		        bool isFreeRush = IsFirstFreeRush();

		        Dictionary<string, int> amounts = building.GetComponent<ProcessingComponent>().ProcessingRequirements.GetConsumeAmounts("Rush", map);

				ServiceLocator.Stats.Count("ui", "rush_complete", "oathstone", Controller.EntityTemplateId);
				
		        // Only non-free rushes are charged, and only through the premium resource. If the
		        // amounts lack that key, an error is logged and the rush still goes ahead
		        // uncharged.
		        if (!isFreeRush)
		        {
		            if (amounts.ContainsKey("e_resource_premium"))
		            {
		                building.GetComponent<ProcessingComponent>().ProcessingRequirements.Process("Rush", null, map);
		                ServiceLocator.Stats.Purchase("e_resource_time_seconds", "e_resource_premium", amounts["e_resource_premium"], (int)map["timeRemaining"], "portal", "rush", residentHero.EntityTemplateId);
		            }
		            else
		            {
		                GameLog.error("Oathstone rushed for a non gem value");
		            }
		        }

				// The server transaction is queued and the local processing data is updated by
				// RushProcessing.
				RushProcessingTransaction rushProcessing = new RushProcessingTransaction(Controller.EntityId);
				rushProcessing.queue();
				processingData.RushProcessing();

				// A null target means a direct confirm: the hero is claimed and the fixture
				// deselected. With a target, the caller's callback runs instead.
				if (target == null)
				{
					ServiceLocator.RecruitmentManager.ClaimProcessedHero(Controller, Controller.EntityId, true);
					this.Map.DeselectActiveFixture(true);
				}
		    }
		    else
		    {
		        ServiceLocator.Stats.Count("ui", "rush_fail", "oathstone", Controller.EntityTemplateId);
		        // show insufficient
                Dictionary<string, int> deltas = building.GetComponent<ProcessingComponent>().ProcessingRequirements.GetConsumeDeltas("Rush", map);
                ServiceLocator.UIManager.ShowOutOfResource(deltas, "oathstone", Controller.EntityTemplateId, this, "RushProcessing");
		        Controller.CancelInteraction();
		    }
		}

		// This runs whether the rush succeeded or failed.
		if (target != null)
		{
		    EventDelegate eventDelegate = new EventDelegate();
		    eventDelegate.target = target;
		    eventDelegate.methodName = callback;
		    eventDelegate.Execute();
		}
	}
}
