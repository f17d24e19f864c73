/*
 * Popup listing a building's jobs, grouped into up to five tabs. Init reads the building's fixture
 * data and template, shows the forge-material bar, and builds tabs from JobManager's visible and
 * active groups. It then opens the tab holding TargetJob, or the last active one, and finally
 * reports the popup ready. Switching tabs destroys and recreates the JobPanel children.
 * HandleJobStart checks daily tries, then forge materials, before asking JobManager to start the
 * job. When either check fails, it opens a reset or purchase popup whose confirm path leads back
 * to HandleJobStart. Update refreshes the material count and the regeneration timer every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class JobsPopup : PopupBehavior 
{
	public UILabel TitleLabel;
	public UILabel MatsStatusLabel;
	public UILabel NextMatsInLabel;
	public UILabel DescriptionLabel;

	/// <summary>
	/// Tab arrays are indexed by position in visibleJobGroups; HideExtraTabs assumes five slots.
	/// </summary>
	public UILabel[] ActiveTabNames;
	public UILabel[] InactiveTabNames;

	public GameObject[] ActiveTabRoots;
	public GameObject[] InactiveTabRoots;

	public UIGrid ScrollPanel;
	public GameObject ScrollRoot;
	public UIProgressBar ProgressBar;

	protected List< JobPanel > Panels;
	protected List<string> visibleJobGroups;
	/// <summary>
	/// The code treats the first activeJobGroups.Count visible groups as unlocked and the rest as
	/// locked.
	/// </summary>
	protected List<string> activeJobGroups;
	protected int currentTab;
	public InteractionController Controller;
	protected EntityPersistentData persistentData;
	protected GameObject buildingEt;
	
	/// <summary>
	/// Job id or reward key to highlight; JobPanel compares it against its reward names to place an
	/// arrow.
	/// </summary>
	protected string targetJob;
	public string TargetJob {
		get { return targetJob; }
		protected set { targetJob = value; }
	}
	
	
	public void Init( InteractionController controller, string targetJob )
	{
		Controller = controller;
		TargetJob = targetJob;
		// The controller's entity must have an entry in the map fixtures; persistentData and
		// buildingEt feed every material readout.
		persistentData = GameState.Map.Fixtures[ controller.EntityId ];
		buildingEt = ServiceLocator.EntityTemplates.getEntityTemplateByName( persistentData.EntityTemplateId );

		TitleLabel.text = JB.Loc("jobs_title", "Jobs" );
		DescriptionLabel.text = JB.Loc("jobs_desc", "Jobs");

		UpdateCurrentMats();
		
		InitJobGroups();
		
		// Called last, once the labels and the first tab's panels exist.
		ServiceLocator.UIManager.OnPopupReady( this );
	}

	
	public override void OnOpen()
	{
		PanelAlphaTween();
	}


	protected void PanelAlphaTween()
	{
		TweenUtil.FadeIn( ScrollRoot, .45f );
	}

	
	protected void UpdateCurrentMats()
	{
		// The label reads "current/capacity" and turns red only at exactly zero.
		double val = buildingEt.GetComponent<BuildingEnergyComponent>().GetCurrentValue( persistentData );
		MatsStatusLabel.text = val + "/" + buildingEt.GetComponent<BuildingEnergyComponent>().Capacity;
		
		if ( val == 0 ) {
			MatsStatusLabel.color = new Color( 221 / 255f, 29 / 255f, 29 / 255f );
		} else {
			MatsStatusLabel.color = Color.white;
		}
		// Example: 3 of capacity 10 gives a bar value of 0.3; SyncDisplayValue applies it
		// immediately.
		ProgressBar.value = (float)val/(float)buildingEt.GetComponent<BuildingEnergyComponent>().Capacity;
		ProgressBar.SyncDisplayValue();
	}


	protected void UpdateTimeUntil()
	{
		double timeRemaining = buildingEt.GetComponent<BuildingEnergyComponent>().GetTimeUntilNext( persistentData );
		// The regeneration label is hidden when nothing more is pending.
		if ( timeRemaining > 0 ) {
			NextMatsInLabel.gameObject.SetActive(true);
			NextMatsInLabel.text = JB.LocWithParams( "more_in_regen", Hash.Create( "time", Util.FormatTime( timeRemaining, true ) ) );
		} else {
			NextMatsInLabel.gameObject.SetActive(false);
		}
	}

	
	public void Update()
	{
		UpdateCurrentMats();
		UpdateTimeUntil();
	}


	protected void InitJobGroups()
	{
		visibleJobGroups = ServiceLocator.JobManager.GetVisibleJobGroups();
		activeJobGroups = ServiceLocator.JobManager.GetActiveJobGroups();

		for (int i = 0; i < visibleJobGroups.Count; i++) {
			ActiveTabNames[i].text = JB.Loc(visibleJobGroups[i], "Jobs");
			InactiveTabNames[i].text = JB.Loc(visibleJobGroups[i], "Jobs");
		}

		// Locked groups keep a visible tab, but their toggle is disabled so they cannot become
		// selected.
		for( int i = activeJobGroups.Count; i < visibleJobGroups.Count; i++ )
		{
			InactiveTabRoots[i].GetComponent<UIToggle>().enabled = false;
		}
		
		HideExtraTabs();


		// Searches each visible group for TargetJob, either as one of its jobs or as a reward key
		// in a job's loot table; the first matching group wins.
		int targetJobIndex = -1;
		if ( !string.IsNullOrEmpty(TargetJob) ) {
			// Find out which job group holds the targetJob, if anything.
			for ( int jobGroupIndex=0; jobGroupIndex<visibleJobGroups.Count; ++jobGroupIndex ) {
				string et = visibleJobGroups[jobGroupIndex];
				GameObject etObj = ServiceLocator.EntityTemplates.getEntityTemplateByName( et );
				string[] jobs = etObj.GetComponent<JobGroupComponent>().Jobs;
				for ( int jobIndex = 0; jobIndex < jobs.Length; ++jobIndex ) {
					if ( jobs[jobIndex] == TargetJob ) {
						targetJobIndex = jobGroupIndex;
						break;
					} else {
						JobComponent subJob = ServiceLocator.EntityTemplates.getEntityTemplateByName( jobs[jobIndex] ).GetComponent<JobComponent>();
						GameObject lootTableEt = ServiceLocator.EntityTemplates.getEntityTemplateByName( subJob.LootTable );
						RollComponent rc = lootTableEt.GetComponent<RollComponent>();
						if (rc != null) {
							foreach ( RollReward reward in rc.PotentalRewards ) {
								if ( reward.Key == TargetJob ) {
									targetJobIndex = jobGroupIndex;
									break;
								}
							}
						}
					}
				}
				if ( targetJobIndex >= 0 ) {
					break;
				}
			}
		}

		// A target in a locked group gets an arrow on that locked tab instead, and the popup opens
		// on tab 0.
		if (targetJobIndex >= activeJobGroups.Count) {
			targetJobIndex = Math.Min(targetJobIndex, visibleJobGroups.Count - 1);
			GameObject arrow = InactiveTabRoots[targetJobIndex].GetComponent<UIButton>().AttachSpotlightArrow(1, false,4,0);
			arrow.transform.setLocalY(-40);
			targetJobIndex = 0;
		}

		// With no match, the last active group opens. Example: with 3 visible and 2 active groups,
		// no target opens tab 1, while a target in group 2 arrows tab 2 and opens tab 0.
		if ( targetJobIndex < 0 ) {
			targetJobIndex = activeJobGroups.Count-1;
		}
		
		SetCurrentTab( targetJobIndex );
	}


	protected void HideExtraTabs()
	{
		// Hides tab slots past the visible count, up to the fifth; it runs at setup and after
		// every tab click.
		for( int i = visibleJobGroups.Count; i < 5; i++ )
		{
			ActiveTabRoots[i].SetActive(false);
			InactiveTabRoots[i].SetActive(false);
		}
	}

	
	protected void SetCurrentTab( int tabSelected )
	{
		string et = visibleJobGroups[tabSelected];
		
		// Old panels are destroyed before the selected group's jobs are added.
		ClearScrollPanel();
		
		for (int i = 0; i < visibleJobGroups.Count; i++) 
		{
			if (i == tabSelected)
			{
				ActiveTabRoots[i].SetActive( true );
				InactiveTabRoots[i].SetActive( false );
			}
			else
			{
				ActiveTabRoots[i].SetActive( false );
				InactiveTabRoots[i].SetActive( true );
			}
		}
		
		GameObject etObj = ServiceLocator.EntityTemplates.getEntityTemplateByName( et );
		string[] jobs = etObj.GetComponent<JobGroupComponent>().Jobs;
		for (int i = 0; i < jobs.Length; i++)
		{
			AddJobPanel(jobs[i]);
		}
		
		currentTab = tabSelected;
		// Repositions the grid only after all panels are added, so the layout includes them all.
		RefreshScrollPanel();
	}


	protected void AddJobPanel( string etId )
	{
		GameObject jobPanelInstance = ServiceLocator.ResourceCache.FetchPrefabFromDisk( "JobItem" );
		// Points the item's drag handler at the scroll view on the grid's parent so dragging an
		// item scrolls the list.
		jobPanelInstance.GetComponent<UIDragScrollView>().scrollView = ScrollPanel.transform.parent.gameObject.GetComponent<UIScrollView>();
		jobPanelInstance.GetComponent<JobPanel>().Init( etId, this );
		jobPanelInstance.name = etId;
		ScrollPanel.AddChild(jobPanelInstance.transform);
		jobPanelInstance.transform.localScale = Vector3.one;
		jobPanelInstance.transform.localPosition = Vector3.zero;
		// Recorded so RefreshAllPanels can update every panel's indicators.
		Panels.Add(jobPanelInstance.GetComponent<JobPanel>());
	}

	
	public void RefreshAllPanels()
	{
		foreach(JobPanel panel in Panels)
		{
			panel.refreshNotifIcons();
		}
	}
	
	
	public void HandleJobStart( string jobId, bool isRepeat = false )
	{
		JobComponent jobC = ServiceLocator.EntityTemplates.getEntityTemplateByName( jobId ).GetComponent<JobComponent>();
		// Tries are checked before materials, so an exhausted job offers the premium reset even
		// when materials are short.
		if (!HasTriesLeft( jobC, jobId )) {
			HandleOutOfTries(jobId);
			return;
		} else if (GameState.Player.GetResourceValue("e_resource_forge_materials") < jobC.MaterialCost) {
			HandleOOR(jobId);
			return;
		}
		
		StartJob(jobId, isRepeat);
	}
	
	public void StartJob( string jobId, bool isRepeat = false ) {
		ServiceLocator.JobManager.StartJob( Controller.EntityId, jobId, this, isRepeat );
	}


	/// <summary>
	/// Asks the player to fill forge materials up to the building's capacity rather than just the
	/// job cost. Example: capacity 10 with 4 held requests 6. The popup's action button calls
	/// HandleJobStart again with the same job.
	/// </summary>
	public void HandleOOR( string jobId )
	{
		Dictionary<string, int> costs = new Dictionary<string, int>();

		GameObject buildingEt = ServiceLocator.EntityTemplates.getEntityTemplateByName( Controller.EntityTemplateId );
		int maxForge = (int)buildingEt.GetComponent<BuildingEnergyComponent>().Capacity;
		int missing = maxForge - (int)GameState.Player.GetResourceValue("e_resource_forge_materials");
		costs.Add( "e_resource_forge_materials", missing );

		EventDelegate onActionButton = new EventDelegate();
		onActionButton.target = this;
		onActionButton.methodName = "HandleJobStart";
		onActionButton.parameters[0] = new EventDelegate.Parameter(jobId);
		
		OutOfResourcePopupBehavior popup = ServiceLocator.UIManager.ShowOutOfResource( costs, "jobs", jobId, onActionButton );
		if ( popup != null ) {
			// Records the purchase for stats when the player pays through the popup.
			popup.SpendCallback = delegate(string requiredResource, string paidResource, int gemCost, int quantityPurchased) {
				ServiceLocator.Stats.Purchase( requiredResource, paidResource, gemCost, quantityPurchased, "job", "resources", jobId );
			};
		}
	}


	public bool HasTriesLeft( JobComponent jobC, string jobId ) {
		// Example: DailyCap 2 with 2 recorded runs gives 0, so the job is out of tries.
		int triesLeft = jobC.DailyCap - GameState.Player.CheckJobHistory(jobId);
		return triesLeft > 0;
	}


	public void HandleOutOfTries( string jobId )
	{
		EventDelegate resetJobFollow = new EventDelegate();
		resetJobFollow.target = this;
		resetJobFollow.methodName = "ResetJobTries";
		resetJobFollow.parameters[0] = new EventDelegate.Parameter(jobId);

		string timeUntilReset = GameState.Player.GetLocalTimeForNextJobReset();
		string timeZoneName = GameState.Player.GetTimeZoneName();
		string msg = JB.LocWithParams( "crypt_no_more_tries_body", Hash.Create( "time", timeUntilReset, "timeZoneCode", timeZoneName ) );
		// The popup shows JobManager's reset cost; its button calls ResetJobTries by name with
		// jobId.
		double cost = ServiceLocator.JobManager.CostToResetJob( jobId );
		OneButtonPopup popup = ServiceLocator.UIManager.OpenPopupImmediate<OneButtonPopup>( "DefaultPopup", true, false );
		popup.SetupBuy( JB.Loc("crypt_no_more_tries_title"), msg, cost.ToString(), resetJobFollow, "e_resource_premium" );
	}

	public void ResetJobTries( string jobId ) {
		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_master_tuning");
		// The gem amount passed on comes from the master tuning template's RefillJobCost.
		double gemCost = et.GetComponent<MasterTuningComponent>().RefillJobCost;
		
		EventDelegate onConfirmEvent = new EventDelegate();
		onConfirmEvent.target = this;
		onConfirmEvent.methodName = "OnResetPremiumSpendConfirm";
		// Parameters are filled by position to match OnResetPremiumSpendConfirm(eId, jobEtId,
		// gemCost), which JobManager invokes on confirmation.
		onConfirmEvent.parameters[0].value = Controller.EntityId;
		onConfirmEvent.parameters[1].value = jobId;
		onConfirmEvent.parameters[2].value = gemCost;
		ServiceLocator.JobManager.ResetJobTries( Controller.EntityId, jobId, gemCost, onConfirmEvent );
	}

	private void OnResetPremiumSpendConfirm( string eId, string jobEtId, double gemCost ) {
		ServiceLocator.Stats.Purchase( "jobs", "e_resource_premium", (int)gemCost, 1, "job", "rush" );
		ServiceLocator.SoundManager.Rush();
		// Deducts the gems and clears the job history locally, queues the matching transaction,
		// then retries the start, which still checks forge materials.
		GameState.Player.GrantResource("e_resource_premium", -1 * gemCost);
		GameState.Player.ResetJobHistory(jobEtId);
		ResetJobTriesTransaction phyTx = new ResetJobTriesTransaction( eId, jobEtId );
		phyTx.queue();
		HandleJobStart(jobEtId, false);
	}
	
	
	protected void RefreshScrollPanel()
	{
		ScrollPanel.transform.localPosition = Vector3.zero;
		ScrollPanel.Reposition();
	}


	protected void ClearScrollPanel()
	{
		foreach(Transform child in ScrollPanel.GetChildList())
		{
			ScrollPanel.RemoveChild(child);

			// Destroyed immediately so the following Reposition does not lay out stale children.
			DestroyImmediate(child.gameObject);
		}
		
		Panels = new List<JobPanel>();
		// The list stays invisible at alpha zero until PanelAlphaTween fades it in.
		ScrollRoot.GetComponent<UIPanel>().alpha = 0f;
		
		RefreshScrollPanel();
	}

	
	public void OnTabClicked( int tabNum )
	{
		// An unlocked, different tab switches and fades in; a locked tab shows its requirement
		// message as an error flyup; clicking the current tab does nothing.
		if (tabNum < activeJobGroups.Count && tabNum != currentTab) {
			SetCurrentTab(tabNum);
			PanelAlphaTween();
		} else if (tabNum != currentTab) {
			string et = visibleJobGroups[tabNum];
			GameObject etObj = ServiceLocator.EntityTemplates.getEntityTemplateByName( et );
			RequirementCollection requirements = etObj.GetComponent<JobGroupComponent>().Requirements;
			ServiceLocator.UIManager.ShowFlyupText( requirements.GetLocalizedMessage("Locked"), FlyupTextBehavior.ERROR, "FlyupText",  0f );
		}
		
		HideExtraTabs();
	}
	
	
	/// <summary>
	/// Fixed-index handlers for the five tab buttons.
	/// </summary>
	public void OnTab0Clicked() { OnTabClicked(0); }
	public void OnTab1Clicked() { OnTabClicked(1); }
	public void OnTab2Clicked() { OnTabClicked(2); }
	public void OnTab3Clicked() { OnTabClicked(3); }	
	public void OnTab4Clicked() { OnTabClicked(4); }
}
